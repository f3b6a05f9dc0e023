/*
 * Uploads a byte array to Azure Blob Storage as a block blob by splitting it into fixed-size
 * blocks, sending them one by one, then committing them as a block list. The overload that takes
 * credentials as strings first resolves and creates the container through AzureHelper, then hands
 * off to the account-based overload. Between blocks the upload reads ScanTool's stop flag and
 * advances its uploaded-byte counter.
 */
using System;
using System.Text;
using System.IO;
using System.Web.Services;
using System.Collections.Generic;

using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using Microsoft.WindowsAzure.Storage.Blob.Protocol;
using TwainDotNet;

namespace CyroRo
{
    public class AzureBlobUtil
    {
        /// <summary>
        /// Bytes per block; every block has this size except possibly the last one.
        /// </summary>
        private const int MaxBlockSize = 40000;

        public bool UploadBlob(byte[] fileContent, string blobName, string containerName, string accountName, string accountKey)
        {
            // Replaces the caller's name with the normalized one, so a name such as "AB" is
            // uploaded to container "ab0".
            containerName = AzureHelper.GetContainer(containerName, accountName, accountKey).Name;
            CloudStorageAccount account = CloudStorageAccount.Parse(AzureHelper.GetConnectionString(accountName, accountKey));
            return UploadBlob(fileContent, account, containerName, blobName);
        }

        public bool UploadBlob(byte[] fileContent, CloudStorageAccount account, string containerName, string blobName)
        {

            try
            {
                CloudBlobClient client = account.CreateCloudBlobClient();

                CloudBlobContainer container = client.GetContainerReference(containerName);
                container.CreateIfNotExists();

                CloudBlockBlob blob = container.GetBlockBlobReference(blobName);

                var blockIds = new HashSet<string>();
                foreach (FileBlock block in GetFileBlocks(fileContent))
                {
                    // Returning here skips PutBlockList, so blocks already sent are not committed
                    // to the blob.
                    if (ScanTool.mIsThreadStop == true)
                        return false;
                    ScanTool.mDocumentUploadedSize += block.Content.Length;
                    blob.PutBlock(block.Id, new MemoryStream(block.Content, true), null);
                    blockIds.Add(block.Id);
                }

                // Commits the staged blocks as the blob's content; until this call they are not
                // part of the blob.
                blob.PutBlockList(blockIds);
                blob.FetchAttributes();

                // Success means the stored length, refreshed by FetchAttributes, equals the input
                // length.
                return blob.Properties.Length == fileContent.Length;
            }
            catch (Exception e)
            {
                WriteInformationMessage("UploadBlob() EXCEPTION=" + e.Message);
                // Any failure, including failure to create the container, reaches callers as a
                // WebException.
                throw new System.Net.WebException();
            }
        }

        private IEnumerable<FileBlock> GetFileBlocks(byte[] fileContent)
        {
            var blocks = new HashSet<FileBlock>();

            if (fileContent.Length == 0)
                return new HashSet<FileBlock>();

            int id = 0;
            int startByte = 0;
            int length = MaxBlockSize;

            // Ends after a short final block or once all bytes are used, e.g. 100000 bytes gives
            // blocks of 40000, 40000 and 20000, while 80000 gives exactly two blocks.
            while (length == MaxBlockSize && startByte < fileContent.Length)
            {
                if (startByte + length > fileContent.Length)
                {
                    length = fileContent.Length - startByte;
                }

                var content = new byte[length];

                Array.Copy(fileContent, startByte, content, 0, length);

                // Each id is a 4-byte int encoded as Base64, so all ids share the same 8-character
                // length, which Azure requires within one blob.
                blocks.Add(new FileBlock { Content = content, Id = Convert.ToBase64String(BitConverter.GetBytes(id)) });

                startByte += length;
                id++;
            }

            return blocks;
        }

        public void WriteInformationMessage(string message)
        {

        }

    }

    class FileBlock
    {
        public string Id { get; set; }
        public byte[] Content { get; set; }
    }

    static class AzureHelper
    {
        public static CloudBlobContainer GetContainer(string containerName, string accountName, string accountKey)
        {
            containerName = containerName.ToLower();
            // Pads to three characters, the Azure minimum: "x" becomes "x-0" and "ab" becomes
            // "ab0".
            if (containerName.Length == 1)
                containerName += "-0";
            else if (containerName.Length == 2)
                containerName += "0";

            string connectionString = GetConnectionString(accountName, accountKey);
            CloudStorageAccount account = CloudStorageAccount.Parse(connectionString);
            CloudBlobClient client = account.CreateCloudBlobClient();
            var container = client.GetContainerReference(containerName);
            container.CreateIfNotExists();
            container.GetPermissions();
            return container;
        }
        public static string GetConnectionString(string accountName, string accountKey)
        {
            return string.Format(System.Configuration.ConfigurationManager.AppSettings["AzureConnectionStringFormat"] ?? "DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}",
                                accountName, accountKey);
        }
    }

}
