using System;
using System.IO;

namespace Priratro.Packages.CaptureCore
{
    public static class Extensions
    {
        private static readonly object _obj = new object();
        public static void Log(this object obj, object message)
        {
            lock (_obj)
            {
                string logDirectory = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect";
                if (!Directory.Exists(logDirectory))
                {
                    Directory.CreateDirectory(logDirectory);
                }
                StreamWriter sw = new StreamWriter(new FileStream(logDirectory + "\\log.log", FileMode.OpenOrCreate, FileAccess.Write));
                sw.BaseStream.Seek(0, SeekOrigin.End);
                sw.WriteLine("----" + DateTime.UtcNow.ToString() + "----" + Environment.NewLine + message);
                sw.Flush();
                sw.Close();
            }
        }
    }
}
