using System;
using System.Net;
using System.Net.Sockets;
using System.IO;
using Newtonsoft.Json;
using System.Runtime.InteropServices;
using System.Text;
using System.Security.Cryptography.X509Certificates;

namespace Priratro.Packages.CaptureCore
{
    public class Helper
    {
        [DllImport("shell32.dll", EntryPoint = "SHGetSpecialFolderPath")]
        public static extern bool SHGetSpecialFolderPath
        (
            IntPtr hwndOwner,
            [Out] StringBuilder lpszPath,
            int nFolder,
            bool fCreate
        );
        public void CheckPortAvailability(string hostname, int portno)
        {
            IPAddress ipAddress = Dns.GetHostAddresses(hostname)[0];

            try
            {
                Socket newclientSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);

                newclientSocket.Connect(ipAddress, portno);

                if (newclientSocket.Connected)
                {
                    this.Log("port is in use");
                }

                newclientSocket.Close();
            }
            catch (SocketException ex)
            {
                const int CONNECTION_REFUSED = 10061;
                if (ex.ErrorCode == CONNECTION_REFUSED)
                {
                    this.Log("port is available to use");
                }
            }
        }

        public static void AddToDNS()
        {
            string text = File.ReadAllText(Environment.SystemDirectory + "\\drivers\\etc\\hosts");
            StreamWriter sw = new StreamWriter(Environment.SystemDirectory + "\\drivers\\etc\\hosts");
            sw.WriteLine(text);
            sw.WriteLine("127.0.0.1 priratro.services");
            sw.Flush();
            sw.Close();
        }
        public static string GetProgramFilesx86Directory()
        {
            if (8 == IntPtr.Size || (!String.IsNullOrEmpty(Environment.GetEnvironmentVariable("PROCESSOR_ARCHITEW6432"))))
            {
                return Environment.GetEnvironmentVariable("ProgramFiles(x86)");
            }
            return Environment.GetEnvironmentVariable("ProgramFiles");
        }
        public static string GetSystemDirectory()
        {
            StringBuilder path = new StringBuilder(260);
            SHGetSpecialFolderPath(IntPtr.Zero, path, 0x0029, false);
            return path.ToString();
        }
        public static string GetCertificatePath()
        {
            string certPath = GetCertificatePathFromAppData();
            if (string.IsNullOrEmpty(certPath))
            {
                if (File.Exists(GetProgramFilesx86Directory() + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect\\priratro-services.pfx"))
                {
                    certPath = GetProgramFilesx86Directory() + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect\\priratro-services.pfx";
                }
                else
                {
                    certPath = "priratro-services.pfx";
                }
            }
            return certPath;
        }
        public static void InstallCertificate(string cerFileName)
        {
            X509Certificate2 cert = new X509Certificate2(cerFileName, "<certificate-password>");

            X509Store store = new X509Store(StoreName.AuthRoot, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(cert);
            store.Close();
            X509Store store2 = new X509Store(StoreName.My, StoreLocation.LocalMachine);
            store2.Open(OpenFlags.ReadWrite);
            store2.Add(cert);
            store2.Close();

            AddToDNS();
        }
        /// <summary>
        /// Get Certificate Path From AppData.dat file
        /// </summary>
        private static string GetCertificatePathFromAppData()
        {
            try
            {
                string sCommonAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect\\AppData.dat";

                string sLocalAppData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect\\AppData.dat";
                if (File.Exists(sLocalAppData))
                {
                    dynamic objAppdata = JsonConvert.DeserializeObject(new StreamReader(sLocalAppData).ReadToEnd());
                    return Path.Combine((string)(objAppdata.AppPath), "priratro-services.pfx");
                }
                else
                {
                    dynamic objAppdata = JsonConvert.DeserializeObject(new StreamReader(sCommonAppData).ReadToEnd());
                    return Path.Combine((string)(objAppdata.AppPath), "priratro-services.pfx");
                }
            }
            catch (Exception ex)
            {
                WriteInformationMessage("********Helper.GetCertificatePathFromAppData****" + Environment.NewLine + ex.ToString());
                return null;
            }
        }
        private static void WriteInformationMessage(string message)
        {
            try
            {
                StreamWriter sw = new StreamWriter(new FileStream(Path.GetTempPath() + "\\PriratroCaptureLog_ActiveX_ScanTool.txt", FileMode.OpenOrCreate, FileAccess.Write));
                sw.BaseStream.Seek(0, SeekOrigin.End);
                message = "\n----" + DateTime.Now.ToString() + "----" + "\n" +
                                            message + "\n------------\n";
                sw.WriteLine(message);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

    }
}
