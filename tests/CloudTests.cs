using System;
using System.Linq;
using System.Net;
using CyroRo;
using Helper.PriratroActiveX;
using Microsoft.WindowsAzure.Storage;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Tests
{
    public class CloudTests
    {
        static readonly string AccountName = CloudStorageAccount.DevelopmentStorageAccount.Credentials.AccountName;
        static readonly string AccountKey = CloudStorageAccount.DevelopmentStorageAccount.Credentials.ExportBase64EncodedKey();

        static byte[] Data(int length)
        {
            return Enumerable.Range(0, length).Select(i => (byte)(i * 7)).ToArray();
        }

        [Fact]
        public void A_PDF_is_handed_out_by_a_SAS_URL_and_removed()
        {
            JObject answer = JObject.Parse(Wss.Send("GetPDFSASURI", Wss.ScanSession()));

            byte[] pdf = new WebClient().DownloadData((string)answer["storageUrl"]);
            Assert.Equal((int)answer["size"], pdf.Length);
            Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));

            JObject second = JObject.Parse(Wss.Send("GetPDFSASURI", Wss.ScanSession()));
            Assert.Equal("true", Wss.Send("RemoveTempBlob", (string)answer["fileName"]));
            Assert.NotEqual((string)second["fileName"], (string)JObject.Parse(Wss.Send("GetPDFSASURI", Wss.ScanSession()))["fileName"]);
            var gone = Assert.Throws<WebException>(() => new WebClient().DownloadData((string)answer["storageUrl"]));
            Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)gone.Response).StatusCode);
            Assert.Equal("false", Wss.Send("RemoveTempBlob", (string)answer["fileName"]));
        }

        [Fact]
        public void UploadBlob_puts_the_blocks_that_read_back_whole()
        {
            byte[] data = Data(100 * 1024);

            Assert.True(new AzureBlobUtil().UploadBlob(data, "blocks.bin", "uploads", AccountName, AccountKey));

            Assert.Equal(data, new CloudStorageProvider().Get("blocks.bin~~" + AccountName + "~" + AccountKey + "~uploads"));

            // two whole blocks, into a container whose name the helper makes valid
            byte[] whole = Data(80000);
            Assert.True(new AzureBlobUtil().UploadBlob(whole, "whole.bin", "Up", AccountName, AccountKey));
            Assert.Equal(whole, new CloudStorageProvider().Get("whole.bin~~" + AccountName + "~" + AccountKey + "~Up"));
            Assert.Equal(2, CloudStorageAccount.DevelopmentStorageAccount.CreateCloudBlobClient().GetContainerReference("up0").GetBlockBlobReference("whole.bin").DownloadBlockList().Count());
        }

        [Fact]
        public void Put_then_Get_gives_back_the_same_bytes()
        {
            byte[] data = Data(5000);
            var provider = new CloudStorageProvider();

            Assert.True(provider.Put("documents", AccountName, AccountKey, "put.bin", data));

            Assert.Equal(data, provider.Get("put.bin~~" + AccountName + "~" + AccountKey + "~documents"));
        }
    }
}
