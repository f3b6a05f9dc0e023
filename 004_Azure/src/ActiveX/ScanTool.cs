using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using LorneRex;
using LorneRex.Utility;
using PriratroActiveX;
using TwainDotNet;
using TwainDotNet.WinFroms;

namespace CyroRo
{
    public class ScanTool
    {
        public static AppDataWrapper appData;
        public static AppDataSerializer serializer;
        public static string currentSaveFileVersion = "0.1";

        public static int mPageCount;
        public static ScanPageCollection mOriginalPageCollection = new ScanPageCollection();
        public static RedactedPageCollection mRedactedPageCollection = new RedactedPageCollection();
        public static string mScanImagebyte;
        public static long mUpLoadingDocumentTotalSize;
        public static long mDocumentUploadedSize;
        public static bool mIsThreadStop;
        public static bool mShouldTransferAllPages = true;
        public static int TransferCount;
        public static string mPageSize = "A4";
        public static string mDpi = "DPI_300";

        public int PageCount
        {
            get { return mOriginalPageCollection.Count(); }
        }

        public bool IsPageLimitExceeded
        {
            get { return PageCount > TransferCount; }
        }

        public void ClearAllWebsocketImages()
        {
            mOriginalPageCollection.Clear();
            mRedactedPageCollection.Clear();
            mPageCount = 0;
            mScanImagebyte = null;
        }

        /// <summary>
        /// The page as the redacted page collection holds it, in the data URL type of the scanned page
        /// </summary>
        public string getRedactedImage(int pageNo)
        {
            string page = mOriginalPageCollection[pageNo - 1];
            Image redacted = mRedactedPageCollection[pageNo - 1];
            if (redacted == null)
                return page;
            string type = page.Substring(0, page.IndexOf(';'));
            MemoryStream ms = new MemoryStream();
            redacted.Save(ms, ImageCodecInfo.GetImageEncoders().First(encoder => "data:" + encoder.MimeType == type), null);
            return type + ";base64," + Convert.ToBase64String(ms.ToArray());
        }

        public string AvailableScannerListOutlook()
        {
            return E365Helper.JsonSerialize(Device().SourceNames);
        }

        public bool CheckDevice(string scannerName)
        {
            return Device().SourceNames.Contains(scannerName);
        }

        public bool PaperAvailable(string scannerName)
        {
            Twain twain = Device();
            if (!twain.SourceNames.Contains(scannerName))
                return false;
            twain.SelectSource(scannerName);
            return twain.FeederLoaded;
        }

        /// <summary>
        /// Scans from the scanner with these settings into mOriginalPageCollection; returns when the scan is complete
        /// </summary>
        public void ScanOutlook(string scanner, string colour, string imageFormat, string dpi, string size, int transferCount, bool transferAllPages)
        {
            mShouldTransferAllPages = transferAllPages;
            TransferCount = transferCount;
            mDpi = "DPI_" + dpi.TrimStart('_');
            mPageSize = size.Replace("_F", "");

            // the Scan form answers a missing source with Application.Exit(), which would end the program
            if (!CheckDevice(scanner))
                return;

            Thread thread = new Thread(() =>
            {
                ActiveScan.form = new Scan(scanner, colour == "Lineart" ? "Black and White" : colour, imageFormat);
                Application.Run(ActiveScan.form);
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            thread.Join();
        }

        private static Twain Device()
        {
            return new Twain(new WinFormsWindowMessageHook(new Form()));
        }
    }
}
