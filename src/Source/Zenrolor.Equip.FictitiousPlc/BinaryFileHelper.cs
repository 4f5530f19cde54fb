/*
 * Resolves, once per process, the full path of the data file used by the binary-file simulated
 * device. The constructor builds the path from the folder that holds the running executable, and a
 * lazily created singleton exposes it read-only. If resolving the executable path throws, the
 * error is logged and the bare relative file name is kept.
 */
using System;
using System.IO;
using System.Diagnostics;

namespace Zenrolor.Equip.FictitiousPlc
{
    public class BinaryFileHelper
    {
        private static BinaryFileHelper _instance;

        private string filePath = "PlcData.dat";

        private BinaryFileHelper()
        {
            try
            {
                string curPath = Process.GetCurrentProcess().MainModule.FileName;
                curPath = new FileInfo(curPath).Directory.FullName;

                // For an executable in C:\App the result is C:\App\Data\PlcData\PlcData.dat.
                filePath = Path.Combine(curPath, "Data", "PlcData", "PlcData.dat");
            }
            catch (Exception ex)
            {
                ICSharpCode.Core.LoggingService.Error(ex.Message);
            }
        }

        public static BinaryFileHelper Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BinaryFileHelper();
                }
                return _instance;
            }
        }

        public string FilePath
        {
            get
            {
                return filePath;
            }
        }
    }
}
