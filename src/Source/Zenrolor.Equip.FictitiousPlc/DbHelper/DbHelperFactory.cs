/*
 * Builds DbHelper instances bound to a SQLite database file. The SQLite provider assembly is
 * loaded from a folder chosen by the operating system's bitness, and its factory is read through
 * reflection. A DbSession then wraps that factory together with a "Data Source=" connection
 * string. A database file that does not exist is first created empty. If the provider factory
 * cannot be created, the failure is logged and null is returned.
 */
using System;
using System.Data.Common;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Security;

namespace Zenrolor.Equip.FictitiousPlc
{
    using Zenrolor.Codd.Session;

    public class DbHelperFactory
    {
        private static DbHelperFactory _instance;
        public static DbHelperFactory Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new DbHelperFactory();
                return _instance;
            }
        }

        private DbHelperFactory()
        {
        }

        /// <summary>
        /// Creates a zero-length file only when none exists, so an existing database file is left
        /// as it is.
        /// </summary>
        private void CreatNullFile(string fileName)
        {
            FileInfo fi = new FileInfo(fileName);
            if (fi.Exists)
                return;

            FileStream fs = File.Create(fileName);
            fs.Close();
        }

        /// <summary>
        /// ADO.NET provider factories expose a public static field named Instance, read here with a
        /// null target because it is static. Returns null when the field is absent or when any step
        /// throws, such as a missing assembly or type name.
        /// </summary>
        public DbProviderFactory CreateDbProviderFactory(string assemblyFile, string providerName)
        {
            try
            {
                DbProviderFactory factory = null;
                Assembly asm = Assembly.LoadFrom(assemblyFile);
                Type type = asm.GetType(providerName);
                FieldInfo fInfo = type.GetField("Instance");
                if (fInfo != null)
                {
                    factory = fInfo.GetValue(null) as DbProviderFactory;
                }
                return factory;
            }
            catch (Exception ex)
            {
                ICSharpCode.Core.LoggingService.Error("创建DbProviderFactory错误：" + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// The result names a subfolder in the SQLite library path built by NewDbHelper.
        /// </summary>
        public string GetWinVersion()
        {
            if (Environment.Is64BitOperatingSystem)
            {
                return "64";
            }
            return "32"; 
        
        }

        public DbHelper NewDbHelper(string fileName)
        {
            string curPath = Process.GetCurrentProcess().MainModule.FileName;
            curPath = new FileInfo(curPath).Directory.FullName;
            // A null, empty or whitespace-only name falls back to the default database next to the
            // executable.
            if (string.IsNullOrWhiteSpace(fileName))
            {
                fileName = Path.Combine(curPath, "Data", "PlcData", "Plc.db");
            }

            CreatNullFile(fileName);
            string connectionString = "Data Source=" + fileName;
            // On a 64-bit system this resolves to <exe
            // folder>\DynamicLib\DataBase\System.Data.SQLite\64\bin\System.Data.SQLite.dll.
            string dllPath = Path.Combine(curPath, "DynamicLib", "DataBase", "System.Data.SQLite", GetWinVersion(), "bin", "System.Data.SQLite.dll");
            string providerName = "System.Data.SQLite.SQLiteFactory";
            var dpf = CreateDbProviderFactory(dllPath, providerName);
            if (dpf == null)
            {
                ICSharpCode.Core.LoggingService.Error("创建SQLite DbHelper失败，DbProviderFactory创建失败。");
                return null;
            }
            var session = new DbSession(dpf, connectionString);
            return new DbHelper(session);
        }

        /// <summary>
        /// Overload that always uses the default database path.
        /// </summary>
        public DbHelper NewDbHelper()
        {
            return NewDbHelper(string.Empty);
        }
    }
}
