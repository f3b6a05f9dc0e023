/*
 * Serves a scanner-connection host through string-in, string-out calls: it browses local folders,
 * drives a scanner, stores scanned pages in a session-based document store, turns pages into PDFs,
 * and manages scan presets. Scanned pages move as base64 data-URI strings: from ScanTool into
 * CyroRo.DocumentStore under a session id, and later back out by document ids that
 * GetPDFFromImages renders through the shared PDF library field. Presets, the default preset id
 * and the destination folder live in the static ScanTool.appData object, and every change to them
 * is persisted with ScanTool.serializer.Serialize. Finished PDFs are returned as base64, uploaded
 * to Azure blob storage for a SAS link, or written to the destination folder. Most results are
 * JSON strings or "true"/"false" text.
 */
using DebenuPDFLibraryDLL1211;
using LorneRex.Abstract;
using LorneRex.Model.Entity;
using LorneRex.Utility;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyroRo;

namespace LorneRex.Concrete
{
    public class E365Server : IE365Server
    {
        /// <summary>
        /// Stays null until CheckLicence runs; each CheckLicence call replaces it with a new
        /// instance, and GetPDFFromImages and GetAttachmentID both use whatever instance it holds.
        /// </summary>
        PDFLibrary m_pDFLibrary = null;

        /// <summary>
        /// Created once per server instance and used by GetPDFSASURI and RemoveTempBlob for
        /// temporary PDF uploads.
        /// </summary>
        AzureSASWrapper azureBlobWrapper;

        public E365Server()
        {
            // The connection string comes from the AzureStorageConnectionString app setting, and
            // uploads go to the "tempdocs" container.
            azureBlobWrapper = new AzureSASWrapper(System.Configuration.ConfigurationManager.AppSettings["AzureStorageConnectionString"], "tempdocs");
        }



        public string AccessDirectories(string path)
        {

            // Returns the child folder paths as a JSON array, or the logical drives when the path
            // is "root".
            return E365Helper.JsonSerialize(accessDirs(path));
        }

        /// <summary>
        /// Reports each child folder with its path, its last name segment and an accessible flag
        /// for a folder browser.
        /// </summary>
        public string AccessDirectoriesWithDetails(string path)
        {
            string[] dirs = accessDirs(path);

            List<object> dirsUpdated = new List<object>();

            foreach (string dir in dirs)
            {

                bool accessible;
                try
                {
                    // A folder counts as accessible only when it has at least one subfolder, so an
                    // empty but readable folder reports false; if the enumeration throws, such as
                    // on denied access, the catch below records false instead of failing the whole
                    // listing.
                    accessible = Directory.EnumerateDirectories(dir).Count() > 0;
                    dirsUpdated.Add(new { path = dir, name = new DirectoryInfo(dir).Name, accessible = accessible });
                }
                catch (Exception)
                {
                    dirsUpdated.Add(new { path = dir, name = new DirectoryInfo(dir).Name, accessible = false });
                }
            }

            return Json(dirsUpdated);
        }

        /// <summary>
        /// The special value "root" lists the drives; any other value must be an existing folder,
        /// otherwise Directory.GetDirectories throws to the caller.
        /// </summary>
        string[] accessDirs(string path)
        {
            string[] dirs = null;
            // Repeated backslashes are collapsed both in the input and in each returned path, so
            // "C:\\\\Data" is treated as "C:\Data".
            path = replaceRepeating('\\', path);

            if (path == "root")
                dirs = Environment.GetLogicalDrives();
            else
                dirs = Directory.GetDirectories(path);

            for (int i = 0; i < dirs.Length; i++)
                dirs[i] = replaceRepeating('\\', dirs[i]);

            return dirs;
        }
        /// <summary>
        /// For a drive root such as C:\ GetParent returns null, so the FullName access throws;
        /// callers stay at "root" by passing it again.
        /// </summary>
        public string AccessParentDirectory(string path)
        {
            if (path == "root")
                return AccessDirectories(path);
            else
                return AccessDirectories(Directory.GetParent(replaceRepeating('\\', path)).FullName);
        }

        /// <summary>
        /// Collapses every run of the given character into one; a leading pair also becomes a
        /// single character.
        /// </summary>
        string replaceRepeating(int ch, string str)
        {
            StringBuilder builder = new StringBuilder(str);
            bool prev = false;

            for (int i = 0; i < builder.Length; i++)
            {
                // After a removal i is stepped back, so the check below reads the kept copy and
                // leaves prev true. The loop's increment then lands on the character that moved
                // into the freed slot. Example with "a\\\b": the second and third backslashes are
                // removed in turn, giving "a\b".
                if (prev && builder[i] == ch)
                    builder.Remove(i--,1);
                if (builder[i] == ch)
                    prev = true;
                else
                    prev = false;
            }
            return builder.ToString();
        }


        /// <summary>
        /// Builds a PDF from "~~~"-separated data-URI images in the same way as GetPDFFromImages,
        /// writes it to a fixed file at the C: drive root, and returns only "save success" or
        /// "failed".
        /// </summary>
        public string GetAttachmentID(string setOfImages)
        {

            try
            {
                // An input without "~~~" yields a single image; an empty segment decodes to zero
                // bytes.
                string[] identifierdata = setOfImages.Split(new string[] { "~~~" }, StringSplitOptions.None);

                byte[] image = null;

                CheckLicence();

                m_pDFLibrary.NewDocument();
                for (int i = 0; i < identifierdata.Count(); i++)
                {
                    bool isTiff = false;

                    if (!identifierdata[i].Contains("data:image/tiff;base64,"))
                    {
                        isTiff = false;
                        image = Convert.FromBase64String(identifierdata[i].Substring(identifierdata[i].IndexOf(',') + 1));
                    }

                    else if (identifierdata[i].Contains("data:image/tiff;base64,"))
                    {
                        isTiff = true;
                        image = Convert.FromBase64String(identifierdata[i].Replace("data:image/tiff;base64,", ""));
                    }
                    if (isTiff)
                    {
                        m_pDFLibrary.AddImageFromString(image, -1);
                    }

                    else
                    {
                        m_pDFLibrary.AddImageFromString(image, 0);
                    }

                    // NewDocument already supplies the first page, so only the second and later
                    // images open a new page.
                    if (i != 0)
                        m_pDFLibrary.NewPage();

                    double imageWidth = m_pDFLibrary.ImageWidth();
                    double imageHeight = m_pDFLibrary.ImageHeight();

                    m_pDFLibrary.SetPageDimensions(imageWidth, imageHeight);
                    m_pDFLibrary.SetOrigin(1);
                    m_pDFLibrary.DrawImage(0, 0, imageWidth, imageHeight);
                }



                // Any exception here or above, such as bad base64 or a write error, is logged, and
                // the method returns "failed".
                m_pDFLibrary.SaveToFile(@"C:\test1.pdf");

                return "save success";

            }
            catch (Exception ex)
            {
                Telemetry.Concrete.EventLogger.LogException(ex);
                return "failed";
            }
        }

        public string GetDestinationFolder()
        {
            // Reads the persisted folder from the shared app data and collapses doubled
            // backslashes for display.
            return replaceRepeating('\\', CyroRo.ScanTool.appData.DestinationFolder);
        }


        /// <summary>
        /// Runs one full scan, records every page in a new document-store session, and returns JSON
        /// with status, session id and, for each page, its id, stored document, width and height.
        /// </summary>
        public string GetScannedImages(string scanner, string size, string color, string dpi, string docType)
        {
            var requestData = new Dictionary<string, string> {
                    { "Scanner", scanner},
                    { "Size", size},
                    { "Color", color},
                    { "DPI", dpi},
                    { "DocType", docType},
                };

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Reset();
            stopwatch.Start();


            // Enum.Parse is case-insensitive, but an unknown color, dpi or size name throws here
            // before any scanning starts.
            var sessionid = CyroRo.DocumentStore.CreateSession(new ScannerPreset()
            {
                Color = (Model.Entity.Color)Enum.Parse(typeof(Model.Entity.Color), color, true),
                Dpi = (Model.Entity.Dpi)Enum.Parse(typeof(Model.Entity.Dpi), dpi, true),
                scannerName = scanner,
                Size = (Model.Entity.Size)Enum.Parse(typeof(Model.Entity.Size), size, true)
            });


            int timeout = 50;
            string status = "succeeded";
            List<object> content = new List<object>();
            ScanTool s = new ScanTool();
            // Earlier pages are cleared so PageCount and getRedactedImage(n) refer only to this
            // scan.
            s.ClearAllWebsocketImages();

            s.ScanOutlook(scanner, color, docType, dpi, size, timeout, true);

            string rspns = "";
            string[] images = new string[s.PageCount];


            if (s.PageCount > 0)
            {
                for (int i = 0; i < s.PageCount; i++)
                {

                    // Pages are numbered from 1 in ScanTool, so index i reads page i + 1.
                    string page = s.getRedactedImage(i + 1);
                    images[i] = page;
                    var docid = CyroRo.DocumentStore.InsertDocumentForSession(page, sessionid);

                    // The text after the first comma is the base64 body of the data URI, for
                    // example "data:image/jpeg;base64,AAAA" gives "AAAA"; it is decoded only to
                    // read the pixel size.
                    System.Drawing.Bitmap myBitmap = new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(images[i].Substring(images[i].IndexOf(',') + 1))));
                    content.Add(new { docid = docid, d = CyroRo.DocumentStore.GetDocument(docid), w = myBitmap.Width, h = myBitmap.Height });
                }

                rspns = Newtonsoft.Json.JsonConvert.SerializeObject(new { status = status, sessionid = sessionid, data = content });

            }
            // The timing event is logged even when no pages came back, in which case the response
            // stays an empty string.
            stopwatch.Stop();

            requestData.Add("ElapsedTime", stopwatch.Elapsed.ToString(@"hh\:mm\:ss\:fff"));
            Telemetry.Concrete.EventLogger.LogEvent("GetScannedImages", requestData);
            return rspns;

        }

        /// <summary>
        /// Scans without creating a session and returns the pages as a JSON array of data-URI
        /// strings, or an empty string when nothing was scanned.
        /// </summary>
        public string GetScannedImages(string scanner, string size, string color, string dpi, string docType, string isNewDocument)
        {

            ScanTool s = new ScanTool();

            int timeout = 50;

            // Convert.ToBoolean accepts "true" or "false" in any case and throws on other text;
            // only true discards earlier pages, so false appends to the previous scan's pages.
            if (Convert.ToBoolean(isNewDocument))
                s.ClearAllWebsocketImages();

            s.ScanOutlook(scanner, color, docType, dpi, size, timeout, true);

            string rspns = "";
            string[] images = new string[s.PageCount];

            if (s.PageCount > 0)
            {
                for (int i = 0; i < s.PageCount; i++)
                    images[i] = s.getRedactedImage(i + 1);

                rspns = Newtonsoft.Json.JsonConvert.SerializeObject(images);

            }
            return rspns;
        }
        public string getSysInfo()
        {
            return Environment.OSVersion.VersionString;
        }

        public string IsPageCountLimitExceeded()
        {
            ScanTool s = new ScanTool();
            // Concatenating with "" turns the bool into "True" or "False".
            return s.IsPageLimitExceeded + "";
        }

        public string IsPaperAvailable(string scannerName)
        {
            ScanTool s = new ScanTool();
            return s.PaperAvailable(scannerName) + "";
        }

        public string IsScannerOnline(string scannerName)
        {
            ScanTool s = new ScanTool();
            return s.CheckDevice(scannerName) + "";
        }

        /// <summary>
        /// Returns the scanner list text from ScanTool, or an empty string after logging when
        /// listing throws.
        /// </summary>
        public string ListScanners()
        {
            string listOfScanners = "";
            try
            {
                ScanTool s = new ScanTool();
                listOfScanners = s.AvailableScannerListOutlook();
            }
            catch (Exception e)
            {
                Telemetry.Concrete.EventLogger.LogException(e);
                return listOfScanners;
            }


            return listOfScanners;
        }

        public string GetOnlineScanners()
        {
            return "NOT IMPLEMENTED";
        }

        /// <summary>
        /// The path is stored and persisted as given, without checking that it exists;
        /// SaveDocumentInPC checks it later.
        /// </summary>
        public string SetDestinationFolder(string path)
        {
            ScanTool.appData.DestinationFolder = path;
            ScanTool.serializer.Serialize(ScanTool.appData);
            return "true";
        }


        /// <summary>
        /// Loads the native PDF library for the current process bitness into a fresh instance and
        /// unlocks it. Failures are logged and give false. Callers here do not check the result and
        /// continue with whatever instance the field now holds.
        /// </summary>
        public bool CheckLicence()
        {
            try
            {
                m_pDFLibrary = new PDFLibrary(LoadDll());

                if (m_pDFLibrary.LibraryVersion() == "")
                {
                    throw new Exception("m_pDFLibrary Dll not loaded");
                }

                //unlock m_pDFLibrary

                m_pDFLibrary.LibraryLoaded();
                string key = "<pdf-library-unlock-key>";

                if (m_pDFLibrary.UnlockKey(key) == 0)
                {
                    throw new Exception("PDF Licence Error");
                }

                return true;

            }
            catch (Exception ex)
            {
                Telemetry.Concrete.EventLogger.LogException(ex);
                return false;
            }
        }

        /// <summary>
        /// Picks the 64-bit or 32-bit DLL file from the application base folder by pointer size and
        /// also stores the choice in dllName.
        /// </summary>
        public string LoadDll()
        {
            try
            {
                var path = AppDomain.CurrentDomain.BaseDirectory;

                // Pointer size is 8 bytes in a 64-bit process and 4 in a 32-bit one; any other
                // size leaves dllName at its previous value.
                if (IntPtr.Size == 8)
                {
                    //Dll installation path
                    dllName = Path.Combine(path, "DebenuPDFLibrary64DLL1211.dll");
                }

                else if (IntPtr.Size == 4)
                {
                    //Dll installation path
                    dllName = Path.Combine(path, "DebenuPDFLibraryDLL1211.dll");
                }

                return dllName;

            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Renders each data-URI image onto its own PDF page sized to the image and returns the PDF
        /// bytes, or null after logging any failure.
        /// </summary>
        private byte[] GetPDFFromImages(string[] imageList)
        {

            var requestData = new Dictionary<string, string> { { "NumberOfImages", imageList.Length.ToString() } };
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Reset();
            stopwatch.Start();

            try
            {
                byte[] image = null;

                CheckLicence();

                m_pDFLibrary.NewDocument();
                for (int i = 0; i < imageList.Count(); i++)
                {
                    bool isTiff = false;

                    // Non-TIFF strings are cut after the first comma, while TIFF strings have
                    // their exact prefix removed; TIFF images are added with option -1, all others
                    // with 0.
                    if (!imageList[i].Contains("data:image/tiff;base64,"))
                    {
                        isTiff = false;
                        image = Convert.FromBase64String(imageList[i].Substring(imageList[i].IndexOf(',') + 1));
                    }

                    else if (imageList[i].Contains("data:image/tiff;base64,"))
                    {
                        isTiff = true;
                        image = Convert.FromBase64String(imageList[i].Replace("data:image/tiff;base64,", ""));
                    }

                    if (isTiff)
                    {
                        m_pDFLibrary.AddImageFromString(image, -1);
                    }

                    else
                    {
                        m_pDFLibrary.AddImageFromString(image, 0);
                    }

                    // The first image is drawn on the page NewDocument created; each later image
                    // gets a new page, so n images make n pages.
                    if (i != 0)
                        m_pDFLibrary.NewPage();

                    double imageWidth = m_pDFLibrary.ImageWidth();
                    double imageHeight = m_pDFLibrary.ImageHeight();

                    // Page size is set to the image's own size and the image is drawn over it in
                    // full, so each page matches its scan with no margin.
                    m_pDFLibrary.SetPageDimensions(imageWidth, imageHeight);
                    m_pDFLibrary.SetOrigin(1);
                    m_pDFLibrary.DrawImage(0, 0, imageWidth, imageHeight);
                }

                byte[] pdfBytes = m_pDFLibrary.SaveToString();


                // The size is logged in kilobytes, for example 51200 bytes becomes "50 KB".
                requestData.Add("PdfSize", (pdfBytes.Length / 1024d).ToString() + " KB");
                stopwatch.Stop();
                requestData.Add("ElapsedTime", stopwatch.Elapsed.ToString(@"hh\:mm\:ss\:fff"));
                Telemetry.Concrete.EventLogger.LogEvent("GetPDFFromImages", requestData);

                return pdfBytes;
            }

            catch (Exception ex)
            {
                Telemetry.Concrete.EventLogger.LogException(ex);

                return null;
            }
        }

        /// <summary>
        /// Builds a PDF from dash-separated document ids, uploads it as a new blob and returns JSON
        /// with the SAS URL, blob name and byte size.
        /// </summary>
        public string GetPDFSASURI(string listOfDocs)
        {
            WriteInformationMessage("sas came 1");

            // "12-15-16" gives ids 12, 15 and 16; a non-numeric or empty segment makes int.Parse
            // throw. The lambda is lazy and runs, fetching each document from the store, only when
            // ToArray is called below.
            IEnumerable<Document> docs = listOfDocs.Split('-').Select(x =>
            {
                return new Document { ID = int.Parse(x), ScannedDocument = CyroRo.DocumentStore.GetDocument(int.Parse(x)).ScannedDocument };
            }
            );

            WriteInformationMessage("sas came 2");

            string[] imagesArray = docs.Select(x => x.ScannedDocument).ToArray();

            byte[] pdfbytes = GetPDFFromImages(imagesArray);
            // The name starts from the current blob count and moves up until an unused name is
            // found. For example, with 3 blobs and attachment_3.pdf taken, the loop tries
            // attachment_4.pdf next.
            var blobName = "attachment_" + azureBlobWrapper.GetBlobCount() + ".pdf";
            for (int n = azureBlobWrapper.GetBlobCount() + 1; azureBlobWrapper.Exists(blobName); n++)
                blobName = "attachment_" + n + ".pdf";

            string sasURI = azureBlobWrapper.GetSASURI(pdfbytes, blobName);
            WriteInformationMessage("sas came 3");
            WriteInformationMessage("E365Server listofDocs lenght=" + listOfDocs.Length);
            WriteInformationMessage("toazure lenght=" + pdfbytes.Length);
            WriteInformationMessage("sas came 4 " + blobName);

            return Json(new { storageUrl = sasURI, fileName = blobName, size = pdfbytes.Length });
        }

        /// <summary>
        /// Same id parsing and PDF building as GetPDFSASURI, but the PDF is returned as base64 text
        /// instead of being uploaded.
        /// </summary>
        public string GetPDFBase64String(string listOfDocs)
        {
            WriteInformationMessage("sas came 1");

            IEnumerable<Document> docs = listOfDocs.Split('-').Select(x =>
            {
                return new Document { ID = int.Parse(x), ScannedDocument = CyroRo.DocumentStore.GetDocument(int.Parse(x)).ScannedDocument };
            }
            );

            WriteInformationMessage("sas came 2");

            string[] imagesArray = docs.Select(x => x.ScannedDocument).ToArray();

            byte[] pdfbytes = GetPDFFromImages(imagesArray);

            return Convert.ToBase64String(pdfbytes);
        }

        /// <summary>
        /// Creates a session from the given settings, scans into it, and returns JSON with the
        /// response text and session id; the pages themselves are read later through GetImages.
        /// </summary>
        public string DoScan(string scanner, string size, string color, string dpi, string docType, string isNewDocument)
        {
            ScannerPreset preset = new ScannerPreset();
            preset.Color = (Model.Entity.Color)Enum.Parse(typeof(Model.Entity.Color), color, true);
            preset.Dpi = (Model.Entity.Dpi)Enum.Parse(typeof(Model.Entity.Dpi), dpi, true);
            preset.scannerName = scanner;
            preset.Size = (Model.Entity.Size)Enum.Parse(typeof(Model.Entity.Size), size, true);

            int timeout = 50;

            // The session is created before the try block, so it exists even when the scan then
            // throws.
            int sessionid = CyroRo.DocumentStore.CreateSession(preset);

            string rspns = "succeed";

            try
            {
                ScanTool s = new ScanTool();

                if (Convert.ToBoolean(isNewDocument))
                    s.ClearAllWebsocketImages();

                s.ScanOutlook(scanner, color, docType, dpi, size, timeout, true);

                if (s.PageCount > 0)
                {
                    for (int i = 0; i < s.PageCount; i++)
                    {
                        CyroRo.DocumentStore.InsertDocumentForSession(s.getRedactedImage(i + 1), sessionid);
                    }
                }
            }
            catch (Exception e)
            {
                rspns = "failed";
                // The exception propagates to the caller, so no JSON is returned on failure.
                throw e;
            }

            return Newtonsoft.Json.JsonConvert.SerializeObject(new { responses = rspns, sessionid = sessionid });//{sessionid=int, responses="failed/succeed" }
        }

        public string GetImages(string sessionid)
        {
            // The session id must parse as an int; the result lists each stored document's ID and
            // data-URI text.
            return (Newtonsoft.Json.JsonConvert.SerializeObject(CyroRo.DocumentStore.GetDocumentsOfSession(int.Parse(sessionid)).Select(x => { return new { ID = x.ID, ScannedDocument = x.ScannedDocument }; })));
        }

        /// <summary>
        /// Scans again using the preset saved for an existing session, adds the new pages to that
        /// session, and returns the same JSON shape as GetScannedImages; on any error it returns
        /// the exception text.
        /// </summary>
        public string ScanSinglePage(string sessionid)
        {
            var requestData = new Dictionary<string, string> { { "sessionid", sessionid } };
            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Reset();
            stopwatch.Start();

            try
            {
                WriteInformationMessage("s1");
                int timeout = 1;

                // An unknown session id throws KeyNotFoundException, which the catch turns into
                // the returned error text.
                ScannerPreset sce = CyroRo.DocumentStore.PresetOfSession[int.Parse(sessionid)];
                string status = "succeeded";
                List<object> content = new List<object>();

                ScanTool s = new ScanTool();

                s.ClearAllWebsocketImages();
                WriteInformationMessage("s2");
                // The format is always JPEG here, whatever document type the session was created
                // with.
                s.ScanOutlook(sce.scannerName, sce.Color.ToString(), Model.Entity.Format.JPEG.ToString(),
                    sce.Dpi.ToString(), sce.Size.ToString(), timeout, false);
                WriteInformationMessage("s3");
                string rspns = "";
                string[] images = new string[s.PageCount];

                if (s.PageCount > 0)
                {
                    for (int i = 0; i < s.PageCount; i++)
                    {
                        string page = s.getRedactedImage(i + 1);
                        images[i] = page;
                        var docid = CyroRo.DocumentStore.InsertDocumentForSession(page, int.Parse(sessionid));

                        // Size is read only for JPEG or TIFF data URIs; a page in another format
                        // is still stored in the session but left out of the returned content.
                        if (images[i].Contains("data:image/jpeg;base64,"))
                        {
                            var data = new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(
                                images[i].Replace("data:image/jpeg;base64,", ""))));

                            content.Add(new { docid = docid, d = CyroRo.DocumentStore.GetDocument(docid), w = data.Width, h = data.Height });
                        }
                        else if (images[i].Contains("data:image/tiff;base64,"))
                        {
                            var data = new System.Drawing.Bitmap(new MemoryStream(Convert.FromBase64String(
                                images[i].Replace("data:image/tiff;base64,", ""))));

                            content.Add(new { docid = docid, d = CyroRo.DocumentStore.GetDocument(docid), w = data.Width, h = data.Height });
                        }
                    }

                    rspns = Newtonsoft.Json.JsonConvert.SerializeObject(new
                    { status = status, sessionid = sessionid, data = content });
                }

                WriteInformationMessage("s5");
                stopwatch.Stop();

                requestData.Add("ElapsedTime", stopwatch.Elapsed.ToString(@"hh\:mm\:ss\:fff"));
                Telemetry.Concrete.EventLogger.LogEvent("ScannedSinglePage", requestData);

                return rspns;
            }
            catch (Exception e)
            {
                WriteInformationMessage(e.ToString());
                Telemetry.Concrete.EventLogger.LogException(e);
                return e.ToString();
            }
        }

        /// <summary>
        /// Adds a preset for the given user with the next free id, persists it, and returns "true";
        /// bad enum names or a non-boolean isDefault throw.
        /// </summary>
        public string AddPreset(string email, string name, string color, string size, string dpi, string thumbnailPath, string isDefault)
        {
            Preset p = new Preset() { User = email };

            var ids = ScanTool.appData.Presets.Select(x => x.ID);

            // The new id is one more than the highest id, or 0 when there are no presets; ids {0,
            // 2, 5} give 6.
            p.ID = ids.DefaultIfEmpty(-1).Max() + 1;
            p.Name = name;
            p.Color = (Color)Enum.Parse(typeof(Color), color, true);
            p.Dpi = (Dpi)Enum.Parse(typeof(Dpi), dpi, true);
            p.Size = (Size)Enum.Parse(typeof(Size), size, true);
            p.ThumbnailLink = thumbnailPath;



            if (bool.Parse(isDefault))
                ScanTool.appData.DefaultPresetID = p.ID;

            ScanTool.appData.Presets.Add(p);

            // A preset that ends up alone in the list becomes the default even when isDefault is
            // false.
            if (ScanTool.appData.Presets.Count() == 1)
                ScanTool.appData.DefaultPresetID = ScanTool.appData.Presets.First().ID;

            ScanTool.serializer.Serialize(ScanTool.appData);

            return "true";
        }

        /// <summary>
        /// Polls every 100 ms until the shared app data is loaded, giving up after 31 sleeps (about
        /// 3.1 seconds). It returns the same way in both cases, so callers may still find appData
        /// null.
        /// </summary>
        public static void WaitIfADNULL()
        {
            int tries = 0;
            while (ScanTool.appData == null)
            {
                Thread.Sleep(100);
                tries++;
                if (tries > 30)
                    break;
            }
        }

        public string GetPresets(string email)
        {
            try
            {
                WriteInformationMessage("1");

                // This runs before the wait, so while appData is still null it only reports
                // APP_DATA_NULL and creates nothing.
                CreateDefaultPresetsIfNewUser(email);
                WriteInformationMessage("2");
                WaitIfADNULL();

                List<Preset> presets;

                // On the first run every stored preset is reassigned to this user and the flag is
                // cleared and persisted, so all presets are returned once.
                if (ScanTool.appData.IsFirstTimeOfAddin)
                {
                    WriteInformationMessage("3");
                    ScanTool.appData.IsFirstTimeOfAddin = false;

                    for (int i = 0; i < ScanTool.appData.Presets.Count; i++)
                    {
                        ScanTool.appData.Presets[i].User = email;
                    }
                    ScanTool.serializer.Serialize(ScanTool.appData);

                    presets = ScanTool.appData.Presets.ToList();
                    WriteInformationMessage("4");
                }
                else
                {
                    WriteInformationMessage("5");
                    // Later runs return only presets whose user matches the email, ignoring case.
                    presets = ScanTool.appData.Presets.Where(x => x.User.ToLower() == email.ToLower()).ToList();

                }
                WriteInformationMessage("6");
                int defaultID = ScanTool.appData.DefaultPresetID;
                // The default preset is swapped with the first one rather than shifted, so [A, B,
                // C] with default C becomes [C, B, A].
                if (presets.Exists(x => x.ID == defaultID))
                {
                    int k = presets.IndexOf(presets.Where(x => x.ID == defaultID).First());
                    Preset def = presets[k];
                    presets[k] = presets[0];
                    presets[0] = def;
                }
                WriteInformationMessage("7");
                var ret = presets.Select(x => new { x.ID, x.Name, x.Size, x.Color, x.Dpi, x.User, x.ThumbnailLink, isDefault = x.ID == defaultID });
                WriteInformationMessage(Newtonsoft.Json.JsonConvert.SerializeObject(ret));
                WriteInformationMessage("8");
                return Newtonsoft.Json.JsonConvert.SerializeObject(ret);
            }
            catch (Exception e)
            {
                WriteInformationMessage("get presets exception=" + e.Message);
                Telemetry.Concrete.EventLogger.LogException(e);
                // Any failure, including a null appData after the wait, is logged and gives an
                // empty string.
                return "";
            }
        }

        public string RemovePreset(string id)
        {
            // Removes the first preset with the id; the response says removed = true whatever the
            // removal did, and the default preset id is left unchanged.
            ScanTool.appData.Presets.Remove(ScanTool.appData.Presets.FirstOrDefault(x => x.ID == int.Parse(id)));
            ScanTool.serializer.Serialize(ScanTool.appData);
            return Newtonsoft.Json.JsonConvert.SerializeObject(new { id = int.Parse(id), removed = true });
        }

        public string GetPreset(string id)
        {
            // An unknown id leaves p null, so the next line throws.
            Preset p = ScanTool.appData.Presets.FirstOrDefault(x => x.ID == int.Parse(id));

            bool isDefault = p.ID == ScanTool.appData.DefaultPresetID;

            return Newtonsoft.Json.JsonConvert.SerializeObject(
                            new { ID = p.ID, Name = p.Name, Size = p.Size, Color = p.Color, Dpi = p.Dpi, User = p.User, isDefault = isDefault, thumbnailPath = p.ThumbnailLink });
        }

        /// <summary>
        /// Edits the preset in place and persists it; an unknown id throws, and isDefault false
        /// keeps the current default rather than clearing it.
        /// </summary>
        public string UpdatePreset(string id, string name, string color, string size, string dpi, string thumbnailPath, string isDefault)
        {
            Preset p = ScanTool.appData.Presets.FirstOrDefault(x => x.ID == int.Parse(id));
            p.Name = name;
            p.Color = (Color)Enum.Parse(typeof(Color), color, true);
            p.Dpi = (Dpi)Enum.Parse(typeof(Dpi), dpi, true);
            p.Size = (Size)Enum.Parse(typeof(Size), size, true);
            p.ThumbnailLink = thumbnailPath;

            if (bool.Parse(isDefault))
                ScanTool.appData.DefaultPresetID = p.ID;

            ScanTool.serializer.Serialize(ScanTool.appData);

            return "true";
        }

        public string SetDefaultPreset(string id)
        {
            // The id is stored without checking that a preset with it exists.
            ScanTool.appData.DefaultPresetID = int.Parse(id);
            ScanTool.serializer.Serialize(ScanTool.appData);
            return "true";

        }

        public string GetDefaultPreset()
        {
            return ScanTool.appData.DefaultPresetID.ToString();
        }

        public string TestConnection()
        {
            return "installed";
        }

        /// <summary>
        /// Builds a PDF from dash-separated document ids and writes it into the configured
        /// destination folder; returns "done", a failed_ code for a missing folder setting or
        /// folder, or the exception message.
        /// </summary>
        public string SaveDocumentInPC(string listOfDocs)
        {
            string rspns = "done";

            try
            {
                string dir = ScanTool.appData.DestinationFolder;

                if (dir == null || dir.Length == 0)
                    return "failed_no_directory_configured";

                if (!Directory.Exists(dir))
                    return "failed_directory_does_not_exist";

                byte[] pdfbytes = null;

                string[] imagesArray = listOfDocs.Split('-').
                    Select(x => { return new Document { ID = int.Parse(x), ScannedDocument = CyroRo.DocumentStore.GetDocument(int.Parse(x)).ScannedDocument }; }
                    ).Select(x => x.ScannedDocument).ToArray();

                pdfbytes = GetPDFFromImages(imagesArray);

                // The number starts at the folder's total file count plus one, counting non-PDF
                // files too, padded to four digits. With 7 files the first try ends in _0008.pdf,
                // and if that exists the loop tries 0009, 0010 and so on.
                string filename = "Priratro Capture_" + (Directory.EnumerateFiles(dir).Count() + 1).ToString("D4") + ".pdf";
                for (int n = Directory.EnumerateFiles(dir).Count() + 2; File.Exists(Path.Combine(dir, filename)); n++)
                    filename = "Priratro Capture_" + n.ToString("D4") + ".pdf";
                // When PDF building failed, pdfbytes is null and WriteAllBytes throws, so the
                // caller gets that exception's message.
                File.WriteAllBytes(Path.Combine(dir, filename), pdfbytes);

                var requestData = new Dictionary<string, string> { { "SavedFileName", filename }, { "Directory", dir } };
                Telemetry.Concrete.EventLogger.LogEvent("SaveDocumentInPC", requestData);


            }
            catch (Exception e)
            {
                WriteInformationMessage("SaveDocumentInPC exception=" + e.Message);
                Telemetry.Concrete.EventLogger.LogException(e);

                rspns = e.Message;
            }

            return rspns;
        }

        /// <summary>
        /// isSpecified is the text "True" or "False"; when no folder is set, the roaming AppData
        /// folder is reported as the path.
        /// </summary>
        public string IsDestinationDirectorySpecified()
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(
                     new { isSpecified = replaceRepeating('\\',(ScanTool.appData.DestinationFolder != "").ToString()),
                     path = ScanTool.appData.DestinationFolder == "" ? System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) : replaceRepeating('\\',ScanTool.appData.DestinationFolder.ToString() )});
        }

        /// <summary>
        /// Returns the versioned settings file's path and content, plus every AppData subfolder
        /// joined by commas, or the path with FILE_DOES_NOT_EXIST.
        /// </summary>
        public string GetSaveFile()
        {
            string path = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Priratro365Data", "storage_" + ScanTool.currentSaveFileVersion + ".json");

            // Aggregate throws when AppData has no subfolders, and this list is built before the
            // existence check.
            string otherPossibleStorageFiles = Directory.EnumerateDirectories(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)).
                Aggregate((i, j) => i + "," + j);

            if (File.Exists(path))
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                new { path = path, content = File.ReadAllText(path), others = otherPossibleStorageFiles });
            }
            else
            {
                return Newtonsoft.Json.JsonConvert.SerializeObject(
                new { path = path, exception = "FILE_DOES_NOT_EXIST" });
            }
        }

        /// <summary>
        /// Deletes the current versioned settings file; any exception is logged and its full text
        /// is returned under error.
        /// </summary>
        public string DeleteSaveFile()
        {
            try
            {
                File.Delete(Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Priratro365Data", "storage_" + ScanTool.currentSaveFileVersion + ".json"));
                return Json(new { success = true });
            }
            catch (Exception e)
            {
                Telemetry.Concrete.EventLogger.LogException(e);
            return Json(new { error = e.ToString() });
            }
        }

        #region presetMigration

        /// <summary>
        /// Shared JSON helper used by several methods for their responses.
        /// </summary>
        private string Json(object obj)
        {
            return Newtonsoft.Json.JsonConvert.SerializeObject(obj);
        }

        /// <summary>
        /// Gives a user three starter presets (grayscale, colour, black and white) when no preset
        /// has that exact email; the match is case-sensitive, unlike GetPresets.
        /// </summary>
        public string CreateDefaultPresetsIfNewUser(string email)
        {
            string ret = "";
            try
            {
                WriteInformationMessage("CreateDefaultPresetsIfNewUser email= " + email);
                WriteInformationMessage("CreateDefaultPresetsIfNewUser appData = " + ScanTool.appData);
                WriteInformationMessage("CreateDefaultPresetsIfNewUser AppData.presets = " + ScanTool.appData?.Presets);

                if (ScanTool.appData != null)
                {
                    if (!ScanTool.appData.Presets.Any(x => x.User == email))
                    {
                        WriteInformationMessage("CreateDefaultPresetsIfNewUser 1 ");
                        // The three new ids continue from the current maximum; with a maximum of 4
                        // they are 5, 6 and 7.
                        int id = ScanTool.appData.Presets.Select(x => x.ID).DefaultIfEmpty(-1).Max() + 1;
                        ScanTool.appData.Presets.Add(new Preset() { ID = id, Name = "Grayscale", Dpi = Dpi._300, Size = Size._FA4, Color = Color.Grayscale, ThumbnailLink = "img/grayscal_document_half.png", User = email });
                        ScanTool.appData.Presets.Add(new Preset() { ID = id + 1, Name = "Colored", Dpi = Dpi._600, Size = Size._FA4, Color = Color.Colour, ThumbnailLink = "img/colored_document_full.png", User = email });
                        ScanTool.appData.Presets.Add(new Preset() { ID = id + 2, Name = "Black and White", Dpi = Dpi._300, Size = Size._FA4, Color = Color.Lineart, ThumbnailLink = "img/black_document_half.png", User = email });
                        ScanTool.serializer.Serialize(ScanTool.appData);
                        ret = "CREATED";
                    }
                    else
                    {
                        ret = "DOES_NOT_HAVE_TO";
                    }
                }
                else
                {
                    // This status is returned as plain text, while the other outcomes are wrapped
                    // in JSON as {"status": ...}.
                    return "APP_DATA_NULL";
                }
            }
            catch (Exception e)
            {
                WriteInformationMessage("CreateDefaultPresetsIfNewUser exception=" + e.Message);
                WriteInformationMessage("CreateDefaultPresetsIfNewUser exception=" + e);
                ret = "FAILED";
                Telemetry.Concrete.EventLogger.LogException(e);
            }

            return Json(new { status = ret });
        }

        /// <summary>
        /// Holds the DLL path chosen by LoadDll for the current process bitness.
        /// </summary>
        public string dllName
        {
            get;
            set;
        }

        /// <summary>
        /// Appends a timestamped entry to a text log under the local application data folder,
        /// creating the folder on first use.
        /// </summary>
        public void WriteInformationMessage(string message)
        {
            string path = (System.Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData)
                + @"\Enadoc Pte. Ltd\Priratro 365 Scanner Connect");

            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }

            // OpenOrCreate keeps any existing content, and seeking to the end makes each write an
            // append.
            StreamWriter sw = new StreamWriter(new FileStream(path + "\\LorneRex.txt", FileMode.OpenOrCreate, FileAccess.Write));
            sw.BaseStream.Seek(0, SeekOrigin.End);

            // Each entry is a line with the UTC time between dashes, followed by the message on
            // the next line.
            sw.WriteLine("----" + DateTime.UtcNow.ToString() + "----" + Environment.NewLine + message);

            sw.Flush();
            sw.Close();
        }

        /// <summary>
        /// Deletes the named blob from the temporary container; errors are logged and reported as
        /// "false".
        /// </summary>
        public string RemoveTempBlob(string identifier)
        {
            try
            {
                azureBlobWrapper.RemoveAzureBlob(identifier);
                return "true";
            }
            catch (Exception e)
            {
                Telemetry.Concrete.EventLogger.LogException(e);
                return "false";
            }
        }

        #endregion

        public string GetPluginInfo()
        {
            // Reports a fixed version number as JSON.
            return Json(new { version = 7 });
        }

        /// <summary>
        /// Checks names case-insensitively across all users' presets, not only the caller's.
        /// </summary>
        public string DoesPresetExistWithName(string name)
        {
            foreach (Preset n in ScanTool.appData.Presets)
            {
                if (n.Name.ToLower() == name.ToLower())
                {
                    return "true";
                }
            }
            return "false";
        }

        /// <summary>
        /// Skips the preset with the given id, so a preset keeps its own name without matching
        /// itself; returns "true" or "false" in lower case.
        /// </summary>
        public string DoesPresetExistWithNameWithoutID(string name,string presetID)
        {
            return (ScanTool.appData.Presets.ToList().Where(x => x.Name.ToLower() == name.ToLower() &&
            x.ID != int.Parse(presetID)).ToList().Count > 0).ToString().ToLower();
        }
    }
}
