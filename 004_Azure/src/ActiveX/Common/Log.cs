/*
 * Appends exception details to a per-day text file in a Logs folder under the application's base
 * directory, with one static lock serializing all writers. When the current day's file does not
 * exist yet, it first deletes every file in that folder older than ExpireDate days, so cleanup
 * runs only on the first write of each day. Each entry has a timestamp header, then the inner
 * exception if there is one, then the outer exception with the caller-supplied source.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyroRo
{
    class Log
    {
        private static object mylock = new object();
        /// <summary>
        /// Retention period in days; the default 0 means any file created before the current moment
        /// counts as expired during cleanup.
        /// </summary>
        private static int expireDate = 0;
        public static int ExpireDate
        {
            get
            {
                return expireDate;
            }
            set
            {
                expireDate = value;
            }
        }
        public static void WriteErrorLog(Exception exc, string source)
        {
            lock (mylock)
            {
                string log = AppDomain.CurrentDomain.BaseDirectory;
                // Built from unpadded year, month and day parts, which gives one file name per
                // calendar day.
                string CurrentDate = DateTime.Now.Year.ToString() + "-" + DateTime.Now.Month.ToString() + "-" + DateTime.Now.Day.ToString();

                log = log + "Logs";
                if (!Directory.Exists(log))
                {
                    Directory.CreateDirectory(log);

                }

                string Filepath = log + "\\" + CurrentDate + "_ErrorLog.txt";
            
                StreamWriter sw;
                if (!File.Exists(Filepath))
                {
                    // Days are converted to hours for the cutoff, e.g. ExpireDate 7 gives a
                    // 168-hour TimeSpan, and files whose creation time is older than that are
                    // selected.
                    List<string> fiExist = Directory.GetFiles(log, "*").OrderByDescending(d => new FileInfo(d).CreationTime).Where(d => DateTime.Now - new FileInfo(d).CreationTime > new TimeSpan(expireDate * 24, 0, 0)).ToList();


                    for (int i = 0; i < fiExist.Count(); i++)
                    {
                        try
                        {
                            // A file that cannot be deleted is skipped, so the new entry is still
                            // written.
                            File.Delete(fiExist[i]);
                        }
                        catch
                        { }
                    }


                }
                // Opens in append mode, creating the file if it is not there yet.
                sw = new StreamWriter(Filepath, true);

                sw.WriteLine("********** {0} **********", DateTime.Now);
                if (exc.InnerException != null)
                {
                    sw.Write("Inner Exception Type: ");
                    sw.WriteLine(exc.InnerException.GetType().ToString());
                    sw.Write("Inner Exception: ");
                    sw.WriteLine(exc.InnerException.Message);
                    sw.Write("Inner Source: ");
                    sw.WriteLine(exc.InnerException.Source);
                    if (exc.InnerException.StackTrace != null)
                    {
                        sw.WriteLine("Inner Stack Trace: ");
                        sw.WriteLine(exc.InnerException.StackTrace);
                    }
                }
                sw.Write("Exception Type: ");
                sw.WriteLine(exc.GetType().ToString());
                sw.WriteLine("Exception: " + exc.Message);
                sw.WriteLine("Source: " + source);
                sw.WriteLine("Stack Trace: ");
                if (exc.StackTrace != null)
                {
                    sw.WriteLine(exc.StackTrace);
                    sw.WriteLine();
                }
                sw.Close();
            }
        }
    }
}
