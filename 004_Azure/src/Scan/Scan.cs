/*
 * Runs an unattended TWAIN scan from a hidden, minimised form. Constructing Scan immediately
 * configures the scanner from the given colour setting, the image format and the static ScanTool
 * options, then selects the named source and starts scanning. Each transferred page is appended to
 * ScanTool's image collection and, encoded as a base64 data URI, to its original-page collection,
 * while ScanTool also keeps the running page count and byte total. When scanning completes, the
 * form is re-enabled and either ActiveScan.form is closed or the application exits; a failure
 * while starting also exits the application. ScanPageCollection is a string-valued page collection
 * that keeps its keys 0..n-1 when pages are removed or moved.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using TwainDotNet;
using TwainDotNet.WinFroms;


using System.Collections;

namespace CyroRo
{
    //=====================================================================

    public class Scan : System.Windows.Forms.Form
    {
        /// <summary>
        /// Passed to Twain.SelectSource as the source name.
        /// </summary>
        public string selectedScanner{ get; set; }

        /// <summary>
        /// Matched case-sensitively by SelectedImageFormat against JPEG, PNG, BMP, GIF and TIFF.
        /// </summary>
        private string imageFormat;

        //BW or Colour
        private string colourSetting;

        /// <summary>
        /// Scanning starts inside the constructor through InitializeScan, so the ScanTool settings
        /// must be in place before a Scan is created.
        /// </summary>
        public Scan( string scannerName, string colourSetting, string imageFormat)
        {
            InitializeComponent();

            // Keeps the form out of view; it is still needed because it is handed to
            // WinFormsWindowMessageHook below.
            this.ShowInTaskbar = false;
            this.Visible = false;
            WindowState = FormWindowState.Minimized;

            this.selectedScanner = scannerName;

            this.colourSetting = colourSetting;

            this.imageFormat = imageFormat;

            this.Text = "Priratro Scanning";

            InitializeScan();
        }

        public void InitializeScan() {

            try {
                WriteInformationMessage("Initialize Scan "+ System.DateTime.Now);

                // _twain is static, so each new Scan replaces the instance shared with any earlier
                // one, and the handlers below attach to this new instance.
                _twain = new Twain( new WinFormsWindowMessageHook(this));

                WriteInformationMessage("_twain object created " + System.DateTime.Now);

                _twain.TransferImage += delegate(Object sender2, TransferImageEventArgs args) {
                    // Counted before the null check, so a transfer without an image still advances
                    // mPageCount.
                    ScanTool.mPageCount++;
             
                    WriteInformationMessage("_twain.TransferImage " + System.DateTime.Now);

                    if (args.Image != null)                    {
                        System.Drawing.Image img = args.Image;
                        // The key is the collection's current count, so images land under 0, 1, 2
                        // and so on as long as nothing is removed in between.
                        ScanTool.mRedactedPageCollection.Add(ScanTool.mRedactedPageCollection.Count(), img);
                        MemoryStream ms = new MemoryStream();
                        // PNG and BMP are saved as chosen; every other selected format falls back
                        // to the colour-driven compressionMethod, where 0 gives TIFF and 1 gives
                        // JPEG, e.g. GIF with Colour is saved as JPEG.
                        if (this.SelectedImageFormat == System.Drawing.Imaging.ImageFormat.Png || this.SelectedImageFormat == System.Drawing.Imaging.ImageFormat.Bmp)
                        {
                            img.Save(ms, this.SelectedImageFormat);
                        }
                        else if (compressionMethod == 0)
                        {
                            img.Save(ms, System.Drawing.Imaging.ImageFormat.Tiff);
                        }
                        else if (compressionMethod == 1)
                        {
                            img.Save(ms, System.Drawing.Imaging.ImageFormat.Jpeg);
                        }

                        byte[] imageByte = ms.ToArray();
                        // Counts the encoded bytes, not the raw bitmap size.
                        ScanTool.mUpLoadingDocumentTotalSize += imageByte.Length;
                        string imgStr = Convert.ToBase64String(imageByte);
                        string str = "";
                        // The MIME prefix follows the same choice as the encoding above: it is set
                        // by compression first, then overwritten for PNG or BMP, so the prefix
                        // matches the saved bytes.
                        if (compressionMethod == 0)
                        {
                            str = string.Format("data:image/tiff;base64,{0}", imgStr);
                        }
                        else if (compressionMethod == 1)
                        {
                            str = string.Format("data:image/jpeg;base64,{0}", imgStr);
                        }

                        if (this.SelectedImageFormat == System.Drawing.Imaging.ImageFormat.Png)
                        {
                            str = string.Format("data:image/png;base64,{0}", imgStr);
                        }
                        else if (this.SelectedImageFormat == System.Drawing.Imaging.ImageFormat.Bmp)
                        {
                            str = string.Format("data:image/bmp;base64,{0}", imgStr);
                        }

                        // The first page's data URI is also kept separately in mScanImagebyte.
                        if (ScanTool.mOriginalPageCollection.Count() == 0)
                        {
                            ScanTool.mScanImagebyte = str;
                        }

                        // Keyed by that collection's own count; both collections gain an entry
                        // only for non-null images, so they get matching keys if they held the
                        // same number of pages beforehand.
                        ScanTool.mOriginalPageCollection.Add(ScanTool.mOriginalPageCollection.Count(), str);
                       
                    }
                };


				// ======================================
				// scanning complete
				// ======================================
				_twain.ScanningComplete += delegate(Object sender1, ScanningCompleteEventArgs e1)   {
                    this.WriteInformationMessage("_twain.ScanningComplete Delegate " + DateTime.Now);

                    // enable the form
                    this.Enabled = true;

					// With a hosting form set, only that form is closed; otherwise the whole
					// application exits.
					if (ActiveScan.form != null) {
						ActiveScan.form.Close();
					} else {
						Application.Exit();
					}
                    this.WriteInformationMessage("_twain.ScanningComplete Delegate 2" + DateTime.Now);
                    
                };

            }
            catch (Exception e2) {
                // A failure here is logged but not rethrown, so the configuration and SelectSource
                // below still run.
                WriteInformationMessage("exception - "+e2+"-"+DateTime.Now);
                Log.WriteErrorLog(e2, "1.3.2.1");
            }
  
            // The form stays disabled during the scan; ScanningComplete and the start-up catch
            // blocks re-enable it.
            this.Enabled = false;

            _settings = new ScanSettings();

            _settings.UseDocumentFeeder = true;

            _settings.ShowTwainUI = false;

            _settings.ShowProgressIndicatorUI = false;

			// hard coded value: disable duplex scanning.
            _settings.UseDuplex = false;

            // Reading this property also sets compressionMethod, so this line must stay before
            // StartScanning and therefore before any page is transferred.
            _settings.Resolution = SelectedColourSettingAndDPI;

            _settings.Area = null;

            _settings.ShouldTransferAllPages = ScanTool.mShouldTransferAllPages;

            if (!ScanTool.mShouldTransferAllPages)
            {
                // Used only when not transferring all pages; the count is narrowed to Int16, so it
                // must fit that range.
                _settings.TransferCount = (Int16)(ScanTool.TransferCount);
            }

            // A page size other than A4, A5 or A3 leaves Page untouched.
            if (ScanTool.mPageSize == "A4")
            {
                _settings.Page = PageSettings.Default;
            }
            else if (ScanTool.mPageSize == "A5")
            {
                _settings.Page = PageSettings.A5;
            }
            else if (ScanTool.mPageSize == "A3")
            {
                _settings.Page = PageSettings.A3;
            }

            _settings.Rotation = new RotationSettings() {
                AutomaticDeskew = true,
                AutomaticRotate = false,
                AutomaticBorderDetection = true
            };

            _settings.AbortWhenNoPaperDetectable = false;
 
            try {

                WriteInformationMessage( "_twain.SelectSource -" + this.selectedScanner  + DateTime.Now);
                _twain.SelectSource(this.selectedScanner);
                
                // ======================
                // start scanning
                // ======================                
                WriteInformationMessage("PageCount=" + ScanTool.mPageCount + " compression="+compressionMethod + " " + DateTime.Now);
                WriteInformationMessage("_twain.StartScanning before " + DateTime.Now);

                // Passes the current page count and compression code along with the settings;
                // pages then arrive through TransferImage, and the end of the scan arrives through
                // ScanningComplete.
                _twain.StartScanning(_settings, ScanTool.mPageCount, compressionMethod);
                WriteInformationMessage("_twain.StartScanning after " + DateTime.Now);

                // =================================================
                // scan by delegate, called  when complete
                // =================================================

            }
            catch (TwainException ex) {

                // A TwainException is written with Log.WriteErrorLog before the application exits;
                // other exceptions, handled below, skip that call.
                this.Enabled = true;
                WriteInformationMessage("exception 1.3.2.2 ex- " + ex+"-" + DateTime.Now);
                Log.WriteErrorLog(ex, "1.3.2.2");
                Application.Exit();
            }
            catch (Exception ex2) {

                this.Enabled = true;
                WriteInformationMessage("exception 1.3.2.2 ex2 - " + ex2 + "-" + DateTime.Now);
                Application.Exit();

            }

        }

        /// <summary>
        /// Case-sensitive exact match; any other value, e.g. "jpg", falls back to JPEG, and a null
        /// imageFormat throws on Equals.
        /// </summary>
        public System.Drawing.Imaging.ImageFormat SelectedImageFormat
        {
            get
            {
                if(imageFormat.Equals("JPEG")){
                    return System.Drawing.Imaging.ImageFormat.Jpeg;
                }

                if (imageFormat.Equals("PNG")){
                    return System.Drawing.Imaging.ImageFormat.Png;
                }

                if (imageFormat.Equals("BMP"))
                {
                    return System.Drawing.Imaging.ImageFormat.Bmp;
                } 
                
                if (imageFormat.Equals("GIF")){
                    return System.Drawing.Imaging.ImageFormat.Gif;
                } 

                else if(imageFormat.Equals("TIFF")){
                    return System.Drawing.Imaging.ImageFormat.Tiff;                   
                }                    

                return System.Drawing.Imaging.ImageFormat.Jpeg;             

            }
        }




        /// <summary>
        /// In the transfer handler, 0 selects TIFF and 1 selects JPEG; the value stays 0 until
        /// SelectedColourSettingAndDPI is read.
        /// </summary>
        private int compressionMethod;

        /// <summary>
        /// Maps colourSetting and ScanTool.mDpi to a resolution preset, accepting either "300 dpi"
        /// or "DPI_300" style values for 100, 150, 200 and 300. As a side effect it sets
        /// compressionMethod to 1 for Colour and Grayscale and to 0 for Black and White.
        /// </summary>
        public ResolutionSettings SelectedColourSettingAndDPI
        {
            get
            {
                if (colourSetting.Equals("Colour"))
                {
                    compressionMethod = 1;

                    if (ScanTool.mDpi.Equals("100 dpi") || ScanTool.mDpi.Equals("DPI_100"))
                    {

                        return ResolutionSettings.ColourPhotocopier_100dpi;
                    }
                    else if (ScanTool.mDpi.Equals("150 dpi") || ScanTool.mDpi.Equals("DPI_150"))
                    {
                        return ResolutionSettings.ColourPhotocopier_150dpi;
                    }

                    else if (ScanTool.mDpi.Equals("200 dpi") || ScanTool.mDpi.Equals("DPI_200"))
                    {
                        return ResolutionSettings.ColourPhotocopier_200dpi;
                    }

                    else if (ScanTool.mDpi.Equals("300 dpi") || ScanTool.mDpi.Equals("DPI_300"))
                    {
                        return ResolutionSettings.ColourPhotocopier_300dpi;
                    }

                }
                else if (colourSetting.Equals("Black and White"))
                {
                    compressionMethod = 0;

                    if (ScanTool.mDpi.Equals("100 dpi") || ScanTool.mDpi.Equals("DPI_100"))
                    {
                        return ResolutionSettings.Fax_100dpi;
                    }
                    
                    else if (ScanTool.mDpi.Equals("150 dpi") || ScanTool.mDpi.Equals("DPI_150"))
                    {
                        return ResolutionSettings.Fax_150dpi;
                    }

                    else if (ScanTool.mDpi.Equals("200 dpi") || ScanTool.mDpi.Equals("DPI_200"))
                    {
                        return ResolutionSettings.Fax_200dpi;
                    }

                    else if(ScanTool.mDpi.Equals("300 dpi") || ScanTool.mDpi.Equals("DPI_300"))
                    {
                        return ResolutionSettings.Fax_300dpi;
                    }

                }
                else if (colourSetting.Equals("Grayscale"))
                {
                    compressionMethod = 1;

                    if (ScanTool.mDpi.Equals("100 dpi") || ScanTool.mDpi.Equals("DPI_100"))
                    {
                        return ResolutionSettings.Photocopier_100dpi;
                    }
                    
                    else if (ScanTool.mDpi.Equals("150 dpi") || ScanTool.mDpi.Equals("DPI_150"))
                    {
                        return ResolutionSettings.Photocopier_150dpi;
                    }

                    else if (ScanTool.mDpi.Equals("200 dpi") || ScanTool.mDpi.Equals("DPI_200"))
                    {
                        return ResolutionSettings.Photocopier_200dpi;
                    }

                    else if(ScanTool.mDpi.Equals("300 dpi") || ScanTool.mDpi.Equals("DPI_300"))
                    {
                        return ResolutionSettings.Photocopier_300dpi;
                    }

                }             

                // Reached for an unknown colour setting or DPI; e.g. Colour with "600 dpi" returns
                // Fax yet leaves compressionMethod at 1, while an unknown colour setting leaves
                // compressionMethod unchanged.
                return ResolutionSettings.Fax;
            }
        }

        /// <summary>
        /// Static and public, so it is shared by all Scan instances.
        /// </summary>
        public static  Twain _twain;
        private ScanSettings _settings;
        public static int pageNo;

        private void InitializeComponent()
        {
            this.SuspendLayout();
            this.ClientSize = new System.Drawing.Size(124, 118);
            this.Name = "Priratro Scan Tool";
            this.ResumeLayout(false);
        }
		public void WriteInformationMessage( string message ){

		}

        static TwainDotNet.AreaSettings AreaSettings = new AreaSettings(TwainDotNet.TwainNative.Units.Centimeters, 0.1f, 5.7f, 2.6999998f, 8.299999f);


 

  }

	//=================================================================


    // collection class that maintains image as Dictionary
    //  was List <string>, but dictionary will allow specific deletion
    //  but also easier to drag and drop too
    // used by scanner

	// 3.1.1.11 created indexer functionality
	// Others - Change List of string -> changed to Dictionary<int, string>

    public class ScanPageCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// The indexer getter, Remove and DragAndDropPage all treat keys as positions 0..n-1.
        /// </summary>
        public Dictionary<int, string> mImageDictionary { get; set; }

        public ScanPageCollection() {
            mImageDictionary = new Dictionary<int, string>();
        }

        // indexer method for collection; pages are added with add(index, str)
        public string this[int key]
        {
            get {

                // Checks the key against Count instead of looking it up: a key at or above Count
                // gives null, while a negative key or a gap in the keys throws
                // KeyNotFoundException.
                if (key < mImageDictionary.Count) {
                    return mImageDictionary[key];
                } else {
                    return null;
                } 

            }
            set {
                // Adds or overwrites, so setting key 5 on an empty collection makes Count 1, and
                // reading key 5 then returns null.
                mImageDictionary[key] = value;
            }
        }

        public void Add(int key, string value)
        {
            // Throws ArgumentException for an existing key.
            this.mImageDictionary.Add(key, value);
        }

        public bool Remove(int key)
        {
            try
            {
                // 1.3.9.0 EBF-58 Getting exception at "mImageDictionary.Remove(key)" when the key was not found.
                // Dictionary.Remove() doesn't perform if the key was not found.
                
                mImageDictionary.Remove(key);

                // After the removal, the survivors are re-keyed by position, e.g. keys 0,1,2,3
                // minus 1 become 0,1,2; this also happens when the key was missing.
                Dictionary<int, string> newDictionary = new Dictionary<int, string>();

                for (int count = 0; count < mImageDictionary.Count; count++)
                {
                    var imageEntry = mImageDictionary.ElementAt(count);

                    newDictionary.Add(count, imageEntry.Value);

                }

                mImageDictionary.Clear();

                for (int count = 0; count < newDictionary.Count; count++)
                {
                    var imageEntry = newDictionary.ElementAt(count);

                    mImageDictionary.Add(count, imageEntry.Value);
                }

            }
            catch (Exception ex)
            {
                // Unlike RedactedPageCollection, a failure here shows a message box with the page
                // count before returning false.
                System.Windows.Forms.MessageBox.Show("exception at scan page collectino pagecount=" + mImageDictionary.Count(), "1");
                return false;
            }

            return true;
        }

        public string GetPage(int key)
        {
            // Throws KeyNotFoundException for a missing key, unlike the indexer.
            return this.mImageDictionary[key];
        }

        public void Clear()
        {
            // Keeps the same dictionary instance, unlike RedactedPageCollection.Clear.
            this.mImageDictionary.Clear();
        }

        public int Count()
        {
            return this.mImageDictionary.Count;
        }

        /// <summary>
        /// Moves the page at dragLocation to dropLocation, shifting the pages between them by one
        /// position, then re-keys all pages 0..n-1. It returns false on any exception and true
        /// otherwise, including when both locations are equal.
        /// </summary>
        public bool DragAndDropPage(int dragLocation, int dropLocation)
        {
            try
            {
                var dragPage = mImageDictionary.SingleOrDefault(p => p.Key == dragLocation);
                var dropPage = mImageDictionary.SingleOrDefault(p => p.Key == dropLocation);
                // Positions in the key array, or -1 if absent; the key arithmetic below assumes
                // keys equal positions.
                int dragIndex = Array.IndexOf(mImageDictionary.Keys.ToArray(), dragLocation);
                int dropIndex = Array.IndexOf(mImageDictionary.Keys.ToArray(), dropLocation);

                Dictionary<int, string> orderDict = new Dictionary<int, string>();
                // Forward move, e.g. pages A-E, drag 1 to 3: positions 1 and 2 pull C and D back
                // one key, and position 3 takes B, giving A C D B E.
                if (dragIndex < dropIndex)
                {
                    for (int i = 0; i < mImageDictionary.Count; i++)
                    {
                        if (i < dragIndex || i > dropIndex)
                        {
                            var page = mImageDictionary.ElementAt(i);
                            orderDict.Add(page.Key, page.Value);
                        }
                        else if (dropIndex > i && i >= dragIndex)
                        {
                            var page = mImageDictionary.ElementAt(i + 1);
                            orderDict.Add(page.Key - 1, page.Value);
                        }
                        else if (i == dropIndex) {
                            orderDict.Add(dropIndex, dragPage.Value);
                        }
                    }
                }
                else if (dragIndex > dropIndex)
                {
                    // Backward move, e.g. drag 3 to 1: position 1 takes D under its old key 3, and
                    // positions 2 and 3 take B and C, giving A D B C E once re-keyed below.
                    for (int i = 0; i < mImageDictionary.Count; i++)
                    {
                        if (i == dropIndex)
                        {
                            orderDict.Add(dragPage.Key, dragPage.Value);
                        } 
                        else if (i > dragIndex || i < dropIndex)
                        {
                            var page = mImageDictionary.ElementAt(i);
                            orderDict.Add(page.Key, page.Value);
                        }
                        else if (dropIndex < i && i <= dragIndex) {
                            var page = mImageDictionary.ElementAt(i - 1);
                            orderDict.Add(page.Key, page.Value);
                        }
                    }
                }

                if (dragIndex != dropIndex) {
                    mImageDictionary.Clear();
                    for (int count = 0; count < orderDict.Count; count++)
                    {
                        var imageEntry = orderDict.ElementAt(count);
                        // Re-keys 0..n-1 in orderDict's enumeration order, so the temporary keys
                        // only had to be distinct.
                        mImageDictionary.Add(count, imageEntry.Value);
                    }
                    orderDict.Clear();
                }
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;        
        }

        #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Yields KeyValuePair<int, string> entries.
            return this.mImageDictionary.GetEnumerator();
        }

        #endregion
    }
}
