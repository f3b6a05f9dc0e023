using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Xunit;

namespace Tests
{
    public class PdfTests
    {
        [Fact]
        public void Scanned_pages_become_a_PDF_page_each_in_their_own_size_and_are_saved_numbered()
        {
            string docs = Wss.ScanSession();
            PdfDocument pdf = PdfReader.Open(new MemoryStream(Convert.FromBase64String(Wss.Send("GetPDFBase64String", docs))), PdfDocumentOpenMode.Import);

            Assert.Equal(3, pdf.PageCount);
            Assert.Equal(new[] { 210.0, 297.0 }, new[] { pdf.Pages[0].Width.Point, pdf.Pages[0].Height.Point });
            Assert.Equal(new[] { 297.0, 210.0 }, new[] { pdf.Pages[2].Width.Point, pdf.Pages[2].Height.Point });

            string folder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Wss.Send("SetDestinationFolder", folder);
            Assert.Equal("done", Wss.Send("SaveDocumentInPC", docs));
            Assert.Equal("done", Wss.Send("SaveDocumentInPC", docs));
            Assert.Equal(3, PdfReader.Open(Path.Combine(folder, "Priratro Capture_0002.pdf"), PdfDocumentOpenMode.Import).PageCount);
            Assert.True(File.Exists(Path.Combine(folder, "Priratro Capture_0001.pdf")));

            File.Delete(Path.Combine(folder, "Priratro Capture_0001.pdf"));
            Assert.Equal("done", Wss.Send("SaveDocumentInPC", docs.Split('-')[0]));
            Assert.Equal(3, PdfReader.Open(Path.Combine(folder, "Priratro Capture_0002.pdf"), PdfDocumentOpenMode.Import).PageCount);
            Assert.Equal(1, PdfReader.Open(Path.Combine(folder, "Priratro Capture_0003.pdf"), PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void Pages_scanned_as_PNG_become_a_PDF()
        {
            string session = (string)JObject.Parse(Wss.Send("DoScan", "Sample", "_FA4", "Colour", "_300", "PNG", "true"))["sessionid"];
            string docs = string.Join("-", JArray.Parse(Wss.Send("GetImages", session)).Select(d => (string)d["ID"]));

            Assert.Equal(3, PdfReader.Open(new MemoryStream(Convert.FromBase64String(Wss.Send("GetPDFBase64String", docs))), PdfDocumentOpenMode.Import).PageCount);
        }

        [Fact]
        public void SaveDocumentInPC_answers_when_no_folder_is_set_or_the_folder_is_gone()
        {
            Wss.Send("SetDestinationFolder", "");
            Assert.Equal("failed_no_directory_configured", Wss.Send("SaveDocumentInPC", "0"));
            Wss.Send("SetDestinationFolder", Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            Assert.Equal("failed_directory_does_not_exist", Wss.Send("SaveDocumentInPC", "0"));
        }
    }
}
