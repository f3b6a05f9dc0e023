using System;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace ValreRia
{
    [RunInstaller(true)]
    public class Installer : System.Configuration.Install.Installer
    {
        private IContainer components;

        public Installer()
        {
            InitializeComponent();
            BeforeInstall += Installer_BeforeInstall;
            AfterInstall += Installer_AfterInstall;
            BeforeUninstall += Installer_BeforeUninstall;
            AfterUninstall += Installer_AfterUninstall;
        }

        private void Installer_AfterUninstall(object sender, InstallEventArgs e)
        {
            WriteInformationMessage("App Uninstalled!");
        }

        private void Installer_BeforeInstall(object sender, InstallEventArgs e)
        {
            try
            {
                if (File.Exists(Path.GetTempPath() + @"\EnadocCaptureLog_ActiveX_ScanTool.txt"))
                {
                    File.Delete(Path.GetTempPath() + @"\EnadocCaptureLog_ActiveX_ScanTool.txt");
                }

                KillRunningProcess();
            }
            catch (Exception ex)
            {
                WriteInformationMessage(ex.ToString());
            }
        }

        private void Installer_AfterInstall(object sender, InstallEventArgs e)
        {
            try
            {
                WriteInformationMessage("AfterInstall");
                if (Context == null)
                {
                    // Mono's installutil hands on no context: give the installer what Windows' installutil passes
                    Context = new InstallContext();
                    Context.Parameters["assemblyPath"] = GetType().Assembly.Location;
                }
                var startInfo = new ProcessStartInfo();
                startInfo.FileName = Context.Parameters["assemblyPath"];
                WriteAppInstallPath(Path.GetDirectoryName(Context.Parameters["assemblyPath"]));
                StringBuilder builder = new StringBuilder();
                foreach (System.Collections.DictionaryEntry de in Context.Parameters)
                {
                    builder.AppendLine(de.Key + ":" + de.Value);
                }
                WriteInformationMessage("AppInstalled!" + Environment.NewLine + builder.ToString());
                startInfo.Arguments = "file";
                startInfo.UseShellExecute = true;
                startInfo.Verb = "runas";
                Process.Start(startInfo);
            }
            catch (Exception ex)
            {
                WriteInformationMessage(ex.ToString());
            }
        }

        private void Installer_BeforeUninstall(object sender, InstallEventArgs e)
        {
            try
            {
                WriteInformationMessage("BeforeUninstall");
                KillRunningProcess();
            }
            catch (Exception ex)
            {
                WriteInformationMessage(ex.ToString());
            }
        }
        void KillRunningProcess()
        {
            StringBuilder builder = new StringBuilder();
            foreach (var process in Process.GetProcessesByName("QUALENIA Scanner Connect"))
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    builder.Append(process.ToString() + " > Killed!" + Environment.NewLine);
                }
            }

            foreach (var process in Process.GetProcessesByName("QUALENIA Scanner Connect.exe"))
            {
                if (!process.HasExited)
                {
                    process.Kill();
                    builder.Append(process.ToString() + " > Killed!" + Environment.NewLine);
                }
            }
            WriteInformationMessage("Processes Killed!" + Environment.NewLine + builder.ToString());
        }
        public static void WriteInformationMessage(string message)
        {
            try
            {
                StreamWriter sw = new StreamWriter(Path.GetTempPath() + @"\EnadocCaptureLog_ActiveX_ScanTool.txt", true);
                sw.BaseStream.Seek(0, SeekOrigin.End);
                var msgPrefix = "\n" + "----" + DateTime.Now.ToString() + "----\n";
                var msgSuffix = "\n" + "------------\n";
                message = msgPrefix + message + msgSuffix;
                sw.WriteLine(message);
                sw.Flush();
                sw.Close();
            }
            catch (Exception)
            {
            }
        }

        public static void WriteAppInstallPath(string path)
        {
            try
            {
                var appDataFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect";
                var userFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Priratro Pte. Ltd\\Priratro 365 Scanner Connect";

                if(!Directory.Exists(appDataFile))
                {
                    Directory.CreateDirectory(appDataFile);
                }
                if (!Directory.Exists(userFile))
                {
                    Directory.CreateDirectory(userFile);
                }

                var storeData = new ActiveServer<string, string, string>(path, DateTime.UtcNow.ToString(), Environment.UserName);
                StreamWriter sw1 = new StreamWriter(appDataFile + "\\AppData.dat", false);
                sw1.BaseStream.Seek(0, SeekOrigin.End);
                sw1.Write(Newtonsoft.Json.JsonConvert.SerializeObject(storeData));
                sw1.Flush();
                sw1.Close();

                StreamWriter sw2 = new StreamWriter(userFile + "\\AppData.dat", false);
                sw2.BaseStream.Seek(0, SeekOrigin.End);
                sw2.Write(Newtonsoft.Json.JsonConvert.SerializeObject(storeData));
                sw2.Flush();
                sw2.Close();

                AddToDNS();
            }
            catch (Exception ex)
            {
                WriteInformationMessage(ex.ToString());
            }
        }

        private static void AddToDNS()
        {
            var existingText = File.ReadAllText(Environment.SystemDirectory + "\\drivers\\etc\\hosts");

            if (!existingText.Contains("127.0.0.1 priratro.services"))
            {
                var sw = new StreamWriter(Environment.SystemDirectory + "\\drivers\\etc\\hosts");
                sw.WriteLine(existingText);
                sw.WriteLine("127.0.0.1 priratro.services");
                sw.Flush();
                sw.Close();
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
    }
}
