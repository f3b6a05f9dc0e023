/*
 * Downloads and uploads Azure block blobs, reaching the container through AzureHelper.GetContainer
 * with the container name, account name and account key. Get reads all of these from a single
 * '~'-separated key and returns null when the download fails. Put takes them as separate
 * arguments, shows the error in a message box on failure and returns false.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using System.Windows.Forms;

namespace Helper.PriratroActiveX
{
    public class CloudStorageProvider
    {
        public byte[] Get(string key)
        {
            // Segment 0 is the blob path, with backslashes turned into forward slashes; segments
            // 2, 3 and 4 are account name, account key and container name; segment 1 is not read.
            var arr = key.Split('~');
            string fileName = "";
            string containerName = "", accountName = "", accountKey = "";

            // A key with fewer than five segments throws IndexOutOfRangeException here, outside
            // the try block, so it is not turned into null.
            if (arr.Length != 0)
            {
                fileName = arr[0];
                fileName = fileName.Replace('\\', '/');
                accountName = arr[2];
                accountKey = arr[3];
                containerName = arr[4];
            }

            CloudBlobContainer container = AzureHelper.GetContainer(containerName, accountName, accountKey);
            BlobRequestOptions bro = new BlobRequestOptions();
            bro.ServerTimeout = new TimeSpan(5, 0, 0);

            try
            {
                var blob = container.GetBlockBlobReference(fileName);
                using (MemoryStream mem = new MemoryStream())
                {
                    // The whole blob is buffered in memory before being copied out as an array;
                    // any failure in the download is caught and turned into null.
                    blob.DownloadToStream(mem);
                    return mem.ToArray();
                }
            }
            catch
            {
                return null;
            }
        }

        public bool Put(string containerName, string accountName, string accountKey, string blobName, byte[] data)
        {
            var container = AzureHelper.GetContainer(containerName, accountName, accountKey);
            var opts = new BlobRequestOptions();
            opts.ServerTimeout = new TimeSpan(5, 0, 0);

            try
            {
                var blob = container.GetBlockBlobReference(blobName);
                // Uploads the entire array as the blob's content with a five-hour server timeout,
                // replacing any blob of that name.
                blob.UploadFromByteArray(data, 0, data.Length, null, opts);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }

            return true;
        }
    }
}
