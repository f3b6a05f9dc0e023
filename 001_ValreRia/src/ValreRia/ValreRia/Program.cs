using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace ValreRia
{
    static class Program
    {

        [STAThread]
        static void Main()
        {
            Application.ThreadException += new System.Threading.ThreadExceptionEventHandler(UIThreadException);
            Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException);
            AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(CurrentDomain_UnhandledException);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            HiddenWindow dummy = new HiddenWindow();
            dummy.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            dummy.ShowInTaskbar = false;
            dummy.StartPosition = FormStartPosition.Manual;
            dummy.Location = new System.Drawing.Point(-2000, -2000);
            dummy.Size = new System.Drawing.Size(1, 1);
            try
            {
                AddToDNS();
            }
            catch(Exception ex)
            {
                Telemetry.Concrete.EventLogger.LogException(ex, new Dictionary<string, string> { { "From", "AddToDns@Prageam.Main" } });
            }
            Application.Run(dummy);

        }

        static void UIThreadException(object sender, System.Threading.ThreadExceptionEventArgs e)
        {
            try
            {
                Telemetry.Concrete.EventLogger.LogException(e.Exception, new Dictionary<string, string> { { "Type", "UnhandledThreadException" } });
            }
            catch (Exception)
            {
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

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                Telemetry.Concrete.EventLogger.LogException((Exception)e.ExceptionObject, new Dictionary<string, string> { { "Type", "UnhandledException" } });
            }
            catch (Exception)
            {
            }
        }
    }
}
