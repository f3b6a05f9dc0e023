/*
 * Opens an Azure blob container from an account name and key, lowercasing the container name,
 * padding it to at least three characters and creating the container when it does not exist.
 */
using System;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;

namespace Helper.PriratroActiveX
{
    static class AzureHelper
    {
        public static CloudBlobContainer GetContainer(string containerName, string accountName, string accountKey)
        {
            containerName = containerName.ToLower();
            // Examples: "X" becomes "x-0" and "Ab" becomes "ab0"; names of three or more
            // characters pass through unchanged.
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
            // Uses the AzureConnectionStringFormat app setting when present, otherwise an HTTPS
            // default; {0} takes the account name and {1} the key.
            return string.Format(System.Configuration.ConfigurationManager.AppSettings["AzureConnectionStringFormat"] ?? "DefaultEndpointsProtocol=https;AccountName={0};AccountKey={1}",
                                accountName, accountKey);
        }
    }
}
