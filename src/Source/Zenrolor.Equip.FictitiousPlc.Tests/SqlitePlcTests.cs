/*
 * Checks both SQLite PLC equips, with block 1 kept as row N1 of NDATA and its words separated by
 * commas. Execute runs raw SQL through a helper of its own, so a test can set rows before an equip
 * reads them. NewSqliteEquip gives a Sqlite equip its database path the way the host does, through
 * EquipMain's ConnType. One test runs itself again in a child process.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;
using Zenrolor.Codd.Session;
using Zenrolor.Equips;
using Zenrolor.Equips.Connection.Sqlite;

namespace Zenrolor.Equip.FictitiousPlc.Tests
{
    public class SqlitePlcTests
    {
        private static void Execute(string fileName, string sql)
        {
            DbHelper db = DbHelperFactory.Instance.NewDbHelper(fileName);
            db.CommandText = sql;
            db.ExecuteNonQuery();
        }

        private static SqlitePlc.Sqlite.Equip NewSqliteEquip(string fileName)
        {
            SqlitePlc.Sqlite.Equip equip = new SqlitePlc.Sqlite.Equip();
            equip.Main = new EquipMain { ConnType = new ConnType { SQLiteFileFullPath = fileName } };
            return equip;
        }

        [Fact]
        public void DefaultKeepsWordsInTheShippedDatabase()
        {
            // Resets block 1 so the expected words don't depend on earlier runs.
            Execute(string.Empty, "UPDATE NDATA SET DataFile='0,1,2,3,4,5,6,7,8,9' WHERE DataFileName='N1'");
            SqlitePlc.Default.Equip equip = new SqlitePlc.Default.Equip();
            Assert.True(equip.Open());
            Assert.True(equip.Write(1, 2, new object[] { 7, 8, 9 }));
            object[] buff;
            Assert.True(equip.Read("1", 0, 6, out buff));
            // The write replaces only words 2 to 4, so 0 and 1 before them and 5 after them stay
            // as reset.
            Assert.Equal(new object[] { 0, 1, 7, 8, 9, 5 }, buff);

            Assert.False(equip.Read("7", 0, 1, out buff));
            Assert.False(equip.Write(7, 0, new object[] { 1 }));
            equip.Close();

            // A Sqlite equip with an empty path, never opened, is expected to read back the words
            // Default just wrote.
            SqlitePlc.Sqlite.Equip fallback = NewSqliteEquip(string.Empty);
            Assert.True(fallback.Read("1", 2, 3, out buff));
            Assert.Equal(new object[] { 7, 8, 9 }, buff);
        }

        [Fact]
        public void SqliteKeepsWordsInTheConfiguredDatabase()
        {
            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            string fileName = Path.Combine(folder, "Own.db");
            try
            {
                // Open on a path with no database yet is expected to fail, yet leave an empty file
                // there. FileInfo.Length would throw if no file existed.
                Assert.False(NewSqliteEquip(fileName).Open());
                Assert.Equal(0, new FileInfo(fileName).Length);

                Execute(fileName, "CREATE TABLE NDATA (DataFileName TEXT, DataFile TEXT)");
                Execute(fileName, "INSERT INTO NDATA VALUES ('N1', '0,0,0,0,0')");
                SqlitePlc.Sqlite.Equip equip = NewSqliteEquip(fileName);
                Assert.True(equip.Write(1, 2, new object[] { 7, 8, 9 }));
                object[] buff;
                Assert.True(equip.Read("1", 0, 5, out buff));
                Assert.Equal(new object[] { 0, 0, 7, 8, 9 }, buff);
                // Row N1 holds five words, 0 to 4, so two words at 4 would end at word 5 and are
                // refused.
                Assert.False(equip.Write(1, 4, new object[] { 1, 2 }));
                equip.Close();
            }
            finally
            {
                // Runs even when an assertion throws, removing the database with its folder.
                Directory.Delete(folder, true);
            }
        }

        [Fact]
        public void OpenWithoutTheProviderFails()
        {
            if (Environment.GetEnvironmentVariable("PLC_TEST_UNDER_DOTNET") != null)
            {
                // GetTempFileName creates an empty file, which is expected not to open.
                string fileName = Path.GetTempFileName();
                Assert.False(NewSqliteEquip(fileName).Open());
                File.Delete(fileName);
                return;
            }
            // A provider once loaded stays loaded, so the case runs again in a process of its own.
            // Started by dotnet, it looks for DynamicLib beside dotnet, where there is none.
            ProcessStartInfo start = new ProcessStartInfo("dotnet");
            start.ArgumentList.Add("exec");
            start.ArgumentList.Add(typeof(SqlitePlcTests).Assembly.Location);
            start.ArgumentList.Add("-method");
            start.ArgumentList.Add(typeof(SqlitePlcTests).FullName + "." + nameof(OpenWithoutTheProviderFails));
            // Makes the child take the branch above instead of starting another process.
            start.Environment["PLC_TEST_UNDER_DOTNET"] = "1";
            start.RedirectStandardOutput = true;
            using (Process child = Process.Start(start))
            {
                // Drains the redirected output before waiting, so the child cannot block on a full
                // pipe. Exit code 0 is taken as the test passing there.
                child.StandardOutput.ReadToEnd();
                child.WaitForExit();
                Assert.Equal(0, child.ExitCode);
            }
        }
    }
}
