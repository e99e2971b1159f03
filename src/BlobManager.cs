namespace ELROVAN.Azure.Blob.Api
{
    using System;
    using System.Collections.Generic;
    using System.Configuration;
    using System.IO;
    using System.Linq;
    using global::Azure.Storage;
    using global::Azure.Storage.Blobs;

    public class BlobManager
    {
        private BlobContainerClient _container;

        /// <summary>
        /// The service address is the appSetting blobEndpoint with {0} for the storage name, or the
        /// public Azure address when the config file has none. Storage is not contacted here.
        /// </summary>
        public BlobManager(string storageName, string storageKey, string container)
        {
            var endpoint = ConfigurationManager.AppSettings["blobEndpoint"];
            if (string.IsNullOrEmpty(endpoint))
            {
                endpoint = "https://{0}.blob.core.windows.net";
            }

            var service = new BlobServiceClient(new Uri(string.Format(endpoint, storageName)), new StorageSharedKeyCredential(storageName, storageKey));
            _container = service.GetBlobContainerClient(container);
        }

        public List<string> Dir()
        {
            _container.CreateIfNotExists();
            return _container.GetBlobs().Select(blob => blob.Name).ToList();
        }

        public void Upload(string fileName, bool overwrite)
        {
            _container.CreateIfNotExists();
            _container.GetBlobClient(Path.GetFileName(fileName)).Upload(fileName, overwrite);
        }

        /// <summary>
        /// Returns the local path written, or null when the blob does not exist; in that case no
        /// file is created.
        /// </summary>
        public string Download(string cloudFileName, string localPath, bool overwrite)
        {
            var blob = _container.GetBlobClient(cloudFileName);
            var localFileName = Path.Combine(localPath, cloudFileName);
            if (!blob.Exists())
            {
                return null;
            }

            if (overwrite || !File.Exists(localFileName))
            {
                blob.DownloadTo(localFileName);
            }

            return localFileName;
        }

        public bool Delete(string cloudFileName)
        {
            return _container.DeleteBlobIfExists(cloudFileName).Value;
        }
    }
}
