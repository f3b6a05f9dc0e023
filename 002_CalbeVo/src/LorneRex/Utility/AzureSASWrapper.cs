using System;
using System.Linq;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace LorneRex.Utility
{
    public class AzureSASWrapper
    {
        private readonly CloudBlobContainer container;

        public AzureSASWrapper(string connectionString, string containerName)
        {
            container = CloudStorageAccount.Parse(connectionString).CreateCloudBlobClient().GetContainerReference(containerName);
        }

        public int GetBlobCount()
        {
            container.CreateIfNotExists();
            return container.ListBlobs(null, true).Count();
        }

        /// <summary>
        /// Uploads the bytes and returns the blob's URL with a read-only shared access signature
        /// </summary>
        public string GetSASURI(byte[] data, string blobName)
        {
            container.CreateIfNotExists();
            CloudBlockBlob blob = container.GetBlockBlobReference(blobName);
            blob.UploadFromByteArray(data, 0, data.Length);
            string sas = blob.GetSharedAccessSignature(new SharedAccessBlobPolicy
            {
                Permissions = SharedAccessBlobPermissions.Read,
                SharedAccessExpiryTime = DateTimeOffset.UtcNow.AddHours(1)
            });
            return blob.Uri + sas;
        }

        public bool Exists(string blobName)
        {
            return container.GetBlockBlobReference(blobName).Exists();
        }

        public void RemoveAzureBlob(string blobName)
        {
            container.GetBlockBlobReference(blobName).Delete();
        }
    }
}
