using System;
using System.Drawing;
using System.IO;
using System.Linq;
using PriratroActiveX;
using CyroRo;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class ScanTests
    {
        [Fact]
        public void Scanners_are_listed_and_checked_and_their_pages_scanned_into_sessions()
        {
            string second = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "scanners", "Second");
            Directory.CreateDirectory(second);
            try
            {
                Assert.Equal(new[] { "Sample", "Second" }, JArray.Parse(Wss.Send("ListScanners")).Select(x => (string)x));
                Assert.Equal("True", Wss.Send("IsScannerOnline", "Sample"));
                Assert.Equal("False", Wss.Send("IsScannerOnline", "Missing"));
                Assert.Equal("True", Wss.Send("IsPaperAvailable", "Sample"));
                Assert.Equal("False", Wss.Send("IsPaperAvailable", "Second"));
            }
            finally
            {
                Directory.Delete(second);
            }

            JArray images = JArray.Parse(Wss.Send("GetScannedImages", "Sample", "_FA4", "Colour", "_300", "JPEG", "true"));
            Assert.Equal(3, images.Count);
            Assert.All(images, image => Assert.StartsWith("data:image/jpeg;base64,", (string)image));

            string session = (string)JObject.Parse(Wss.Send("GetScannedImages", "Sample", "_FA4", "Grayscale", "300", "JPEG"))["sessionid"];
            JObject page = (JObject)JObject.Parse(Wss.Send("ScanSinglePage", session))["data"].Single();
            Assert.Equal(new[] { 210, 297 }, new[] { (int)page["w"], (int)page["h"] });
            Assert.Equal(4, JArray.Parse(Wss.Send("GetImages", session)).Count);
            Assert.Equal(297, (int)JObject.Parse(Wss.Send("GetScannedImages", "Sample", "_FA4", "Lineart", "_300", "JPEG"))["data"][0]["h"]);
            Assert.Contains((int)page["docid"], JArray.Parse(Wss.Send("GetImages", session)).Select(d => (int)d["ID"]));
            Assert.Equal("False", Wss.Send("IsPageCountLimitExceeded"));

            string other = (string)JObject.Parse(Wss.Send("DoScan", "Sample", "_FA4", "Lineart", "_300", "JPEG", "true"))["sessionid"];
            Assert.All(JArray.Parse(Wss.Send("GetImages", other)), d => Assert.StartsWith("data:image/tiff;base64,", (string)d["ScannedDocument"]));

            Assert.Equal("", Wss.Send("GetScannedImages", "Missing", "_FA4", "Grayscale", "_300", "JPEG"));
            Assert.Equal("installed", Wss.Send("TestConnection"));
        }

        [Fact]
        public void Pages_come_in_the_chosen_format_as_the_redacted_page_collection_holds_them()
        {
            Wss.Send("GetScannedImages", "Sample", "_FA4", "Colour", "_300", "PNG", "true");
            var redacted = new Bitmap(210, 297);
            Graphics.FromImage(redacted).Clear(Color.Black);
            ScanTool.mRedactedPageCollection[0] = redacted;

            Func<string, Bitmap> decode = image => new Bitmap(new MemoryStream(Convert.FromBase64String(image.Replace("data:image/png;base64,", ""))));
            Bitmap[] pages = JArray.Parse(Wss.Send("GetScannedImages", "Sample", "_FA4", "Colour", "_300", "PNG", "false")).Select(image => decode((string)image)).ToArray();

            Assert.Equal(6, pages.Length);
            Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, decode(ScanTool.mOriginalPageCollection[0]).RawFormat);
            Assert.All(pages, page => Assert.Equal(System.Drawing.Imaging.ImageFormat.Png, page.RawFormat));
            Assert.Equal(Color.Black.ToArgb(), pages[0].GetPixel(0, 0).ToArgb());
            Assert.NotEqual(Color.Black.ToArgb(), pages[3].GetPixel(0, 0).ToArgb());
        }

        [Fact]
        public void Page_collections_renumber_pages_on_Remove_and_move_them_on_DragAndDropPage()
        {
            var scanned = new ScanPageCollection();
            var redacted = new RedactedPageCollection();
            Image[] images = { new Bitmap(1, 1), new Bitmap(1, 1), new Bitmap(1, 1), new Bitmap(1, 1) };
            for (int i = 0; i < 4; i++)
            {
                scanned.Add(i, "abcd"[i].ToString());
                redacted.Add(i, images[i]);
            }

            Assert.True(scanned.Remove(1));
            Assert.True(redacted.Remove(1));
            Assert.Equal("acd", string.Concat(scanned.mImageDictionary.Values));
            Assert.Equal(new[] { 0, 1, 2 }, scanned.mImageDictionary.Keys);
            Assert.Equal(new[] { images[0], images[2], images[3] }, redacted.mImageDictionary.Values);
            Assert.Equal(new[] { 0, 1, 2 }, redacted.mImageDictionary.Keys);

            Assert.True(scanned.DragAndDropPage(0, 2));
            Assert.True(redacted.DragAndDropPage(0, 2));
            Assert.Equal("cda", string.Concat(scanned.mImageDictionary.Values));
            Assert.Equal(new[] { images[2], images[3], images[0] }, redacted.mImageDictionary.Values);

            Assert.True(scanned.DragAndDropPage(2, 0));
            Assert.True(redacted.DragAndDropPage(2, 0));
            Assert.Equal("acd", string.Concat(scanned.mImageDictionary.Values));
            Assert.Equal(new[] { images[0], images[2], images[3] }, redacted.mImageDictionary.Values);
            Assert.Equal(new[] { 0, 1, 2 }, redacted.mImageDictionary.Keys);
        }
    }
}
