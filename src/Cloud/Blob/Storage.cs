/*
 * Resolves Azure storage accounts and blob containers from account names or full blob URLs, and
 * wraps blob listing, download, upload, copy, delete, property reads and read-only shared access
 * links. Almost every operation goes the same way: GetContainerAsync gets the cached account from
 * GetCloudStorageAccountAsync, validates the container name and creates the container if it is
 * missing. RemoveRootUrl then turns a full blob URL into a blob name relative to that container.
 * Failures that the code checks for return null, false or an empty string rather than throwing.
 * Uploads set a content type looked up from an XML resource, and backup uploads can be logged to a
 * table row.
 */
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Blob;
using JALRATO.Cloud.Table;
using JALRATO.Helper.Extension;
using JALRATO.Services.UI;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace JALRATO.Cloud.Blob
{
    using Services;

    /// <summary>
    /// Each instance is bound to one account name, and the resolved account is cached on it after
    /// the first lookup, so an instance should be reused for calls against the same account.
    /// </summary>
    public class Storage
    {

        #region "Properties"

        /// <summary>
        /// Resolved account, filled lazily by GetCloudStorageAccountAsync and reused by every later
        /// call on this instance.
        /// </summary>
        CloudStorageAccount _asa;
        /// <summary>
        /// Account name that selects which account GetCloudStorageAccountAsync loads; empty falls
        /// through to the default account.
        /// </summary>
        string _accountName = string.Empty;

        #endregion


        #region "Constructors"

        /// <summary>
        /// Leaves the account name empty, which GetCloudStorageAccountAsync maps to the default
        /// account.
        /// </summary>
        public Storage() { }

        /// <summary>
        /// The name must not be null, because GetCloudStorageAccountAsync calls ToLower on it.
        /// </summary>
        public Storage(string pAccountName)
        {
            _accountName = pAccountName;
        }

        #endregion





        /// <summary>
        /// Splits a blob URL into the account and the container, and returns a Storage for that
        /// account; an empty URL gives null and an empty container name.
        /// </summary>
        public static Storage GetStorageOf(string pOriginalUrl, out string ContainerName)
        {
            ContainerName = "";
            if (pOriginalUrl != "")
            {
                string storAcc = string.Empty;
                int i=0;
                var arr = pOriginalUrl.Split(new char[] { '/', '\\' });
                string blobHost = "blob." + AzureAccount.EndPointDomain;

                foreach (string s in arr)
                {
                    // The counter is incremented before the match test, so after the break it
                    // points one past the host segment; in the example it is 3, which indexes
                    // "docs".
                    i++;
                    if (s.IndexOf(blobHost, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        storAcc = s.Root();
                        break;
                    }
                }

                // If no segment contains the blob host, the loop runs to the end, i equals the
                // array length, and the container name stays empty.
                if (i < arr.Count())
                {
                    ContainerName = arr[i];
                }


                // When no host segment matched, storAcc is empty, so the returned Storage uses the
                // default account.
                return (new Storage(storAcc)); // return with Blob Storage
            }
            return null;
        }



        /// <summary>
        /// Picks the account by name, ignoring case: "lava" and "lavadata" load the Lava account,
        /// names starting with "doclink" load the client document account, "system" loads the
        /// system account, and any other name, including empty, loads the default account.
        /// </summary>
        public async Task<CloudStorageAccount> GetCloudStorageAccountAsync()
        {
            // If the loader returned null, the cache stays empty and the next call tries again.
            if (_asa == null)
            {
                var accountName = _accountName.ToLower();
                switch (accountName)
                {
                    case "lava":
                    case "lavadata":
                        _asa = await AzureAccount.GetLavaStorageAccountAsync();
                        break;
                    default:
                        if (accountName.StartsWith("doclink"))
                        {
                            _asa = await AzureAccount.GetClientDocAccountAsync();
                        }
                        else                        
                        {
                            switch (accountName)
                            {
                                case "system": _asa = await AzureAccount.GetSysAccountAsync(); break;
                                default: _asa = await AzureAccount.GetJALRATOAccountAsync(); break;
                            }                        
                        }
                        break;
                }
            }
            return _asa;
        }


        /// <summary>
        /// Write a Backup log entry (only standard shema for now)
        /// </summary>
        /// <param name="pCloudUrl"></param>
        /// <param name="info"></param>
        internal static async Task WriteBackUpLogAsync(string pCloudUrl, FileInfo info, TableWriter log)
        {
            //Write Log
            string rowKey = pCloudUrl.Base64Encode();
            Dictionary<string, string> fields = new Dictionary<string, string> {
                        { "BackupUrl", pCloudUrl },
                        { "SourceUrl", info.FullName },
                        { "BackupWorkstation", Environment.MachineName },
                        { "Extension", info.Extension },
                        { "Size", info.Length.ToString() },
                        { "CreationDateUtc", string.Format("{0:yyyy-MM-dd HH:mm:ss}", info.CreationTimeUtc) },
                        { "BackupDateUtc", string.Format("{0:yyyy-MM-dd HH:mm:ss}", DateTime.UtcNow) }
                    };
            // The row key comes from the cloud URL through Base64Encode, and the timestamps use a
            // fixed "yyyy-MM-dd HH:mm:ss" UTC format.
            await log.UpdateFieldsAsync(rowKey, fields);

        }


        /// <summary>
        /// Does a GetContainer on every existing container and stores the Name and the Reference by own the list of dictionaries
        /// </summary>
        /// <returns></returns>
        public async Task<Dictionary<string, CloudBlobContainer>> GetMyContainersAsync()
        {
            // Keyed by container name; a name seen twice across pages is kept only once, with its
            // first reference.
            var ret = new Dictionary<string, CloudBlobContainer>();
            var acc = await GetCloudStorageAccountAsync();
            // A null account gives an empty dictionary rather than null.
            if (acc != null)
            {
                var cbc = acc.CreateCloudBlobClient();
                BlobContinuationToken continuationToken = null;
                do
                {
                    // The listing comes back in pages; the loop keeps requesting until the service
                    // returns no continuation token.
                    var segment = await cbc.ListContainersSegmentedAsync(continuationToken);
                    continuationToken = segment.ContinuationToken;
                    var Containers = segment.Results;
                    foreach (var theContainer in Containers)
                    {
                        if (!ret.ContainsKey(theContainer.Name))
                        {
                            ret.Add(theContainer.Name, theContainer);
                        }
                    }
                } while (continuationToken != null);

            }
            return (ret);
        }


        /// <summary>
        /// Get the toplevel Containerrefference by the Storage Account
        /// </summary>
        /// <param name="pContainerName"></param>
        /// <returns></returns>
        public async Task<CloudBlobContainer> GetContainerAsync(string pContainerName)
        {
            var acc = await GetCloudStorageAccountAsync();
            if (acc != null)
            {
                var cbc = acc.CreateCloudBlobClient();
                // Throws for an invalid container name before any service call is made.
                NameValidator.ValidateContainerName(pContainerName);
                var Container = cbc.GetContainerReference(pContainerName);
                // Every lookup creates the container when it does not exist, so read-only callers
                // such as the existence checks below can create empty containers.
                await Container.CreateIfNotExistsAsync();
                return Container;
            }
            return null;
        }


        /// <summary>
        /// returns the "content" of a container
        /// Listblobs only list 1st Level! This Version goes recursive to lower directories
        /// </summary>
        /// <param name="pContainerName">Name of the Container</param>
        /// <param name="pWithSubfolders">default true - if set false then it does not look into the lower directories of a container!</param>
        /// <returns></returns>
        public async Task<List<IListBlobItem>> GetContainerContentsAsync(string pContainerName, bool pWithSubfolders = true)
        {
            var ret = new List<IListBlobItem>();

            var con = await GetContainerAsync(pContainerName);
            if (con != null)
            {
                BlobContinuationToken continuationToken = null;
                do
                {
                    // This overload lists hierarchically, so virtual folders come back as
                    // CloudBlobDirectory items instead of their blobs.
                    var segment = await con.ListBlobsSegmentedAsync(continuationToken);
                    continuationToken = segment.ContinuationToken;
                    var ls = segment.Results;
                    foreach (var theItem in ls)
                    {
                        // The check compares exact types, so only block and page blobs are
                        // collected; other item types are neither added nor recursed into.
                        if (theItem.GetType() == typeof(CloudBlockBlob) ||
                            theItem.GetType() == typeof(CloudPageBlob))
                        {
                            ret.Add(theItem);
                        }
                        else
                        {
                            // With pWithSubfolders false, directory items are skipped and only
                            // blobs at the container's top level are returned.
                            if (pWithSubfolders)
                            {
                                // if its a dir
                                if (theItem.GetType() == typeof(CloudBlobDirectory))
                                {
                                    // call recursive to get all the content of the
                                    // sub dir
                                    ret.AddRange(await ListVirtualDirectoryBlobsAsync((CloudBlobDirectory)theItem));
                                }
                            }
                        }
                    }
                } while (continuationToken != null);
            }
            return (ret);
        }

        /// <summary>
        /// recursive helper method for GetContainerContents
        /// </summary>
        /// <param name="dir"></param>
        /// <returns></returns>
        private async Task<List<IListBlobItem>> ListVirtualDirectoryBlobsAsync(CloudBlobDirectory dir)
        {

            var blobList = new List<IListBlobItem>();
            BlobContinuationToken continuationToken = null;
            do
            {
                var segment = await dir.ListBlobsSegmentedAsync(continuationToken);
                continuationToken = segment.ContinuationToken;
                var ls = segment.Results;
                foreach (var theItem in ls)
                {

                    if (theItem.GetType() == typeof(CloudBlockBlob) ||
                        theItem.GetType() == typeof(CloudPageBlob))
                    {
                        blobList.Add(theItem);
                    }

                    if (theItem.GetType() == typeof(CloudBlobDirectory))
                    {
                        blobList.AddRange(await ListVirtualDirectoryBlobsAsync((CloudBlobDirectory)theItem));
                    }
                }
            } while (continuationToken != null);

            return blobList;
        }


        /// <summary>
        /// A simple method wich only strips off the Container URL and returns the URL with the Container URL
        /// </summary>
        /// <param name="pUrl"></param>
        /// <param name="pContainerName"></param>
        /// <returns></returns>
        public async Task<string> GetBlobUrlAsync(string pUrl, string pContainerName)
        {
            var container = await GetContainerAsync(pContainerName);
            if (container != null)
            {
                pUrl = RemoveRootUrl(pUrl, container);
                return container.Uri.ToString() + "/" + pUrl;
            }
            // Without a container, the URL is returned unchanged.
            return pUrl;
        }


        internal static string DetectContentType(string pFileName)
        {
            // The XML resource is parsed again on every call; each child element supplies a "key"
            // extension and a "value" content type.
            var data = XElement.Parse(CopyToAzure.Properties.Resources.FileContents);
            var contentTypes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (var item in data.Elements())
            {
                // Dots are removed from the keys, so ".pdf" is stored as "pdf".
                var extension = item.GetStringAttribute("key").Replace(".", string.Empty);
                // If an extension appears more than once, the first entry wins, and case is
                // ignored because of the comparer.
                if (!contentTypes.ContainsKey(extension))
                {
                    contentTypes.Add(extension, item.GetStringAttribute("value"));
                }
            }
            // An unknown extension gives string.Empty, and the upload methods then leave the
            // content type unset.
            return (contentTypes.GetValueByKey(pFileName.GetFileExtension(), string.Empty));
        }


        /// <summary>
        /// Turns a full blob URL into a name relative to the container, for use with
        /// GetBlockBlobReference; a null container or a URL outside the container passes through
        /// unchanged.
        /// </summary>
        internal static string RemoveRootUrl(string pUrl, CloudBlobContainer Container)
        {
            if (Container != null)
            {
                string root = Container.Uri.ToString();
                if (pUrl.StartsWith(root, StringComparison.OrdinalIgnoreCase))
                {
                    pUrl = pUrl.Replace(root + "/", string.Empty);
                }
            }
            return pUrl;
        }


        /// <summary>
        /// download a blockblob of the storage account into a repository folder
        /// </summary>
        /// <param name="pURL">BlockBlob with Full URL</param>
        /// <param name="pContainer">Name of the Container à la public</param>
        /// <param name="pFolder">Folder of the repository</param>
        /// <returns>The full Path to the Cached File</returns>
        internal async Task<string> DownloadBlockBlobFromJALRATOAsync(string pURL, string pContainer, FileRepository.FolderType pFolder)
        {
            // Container Params should be to lower!
            pContainer = pContainer.ToLower();
            // GetContainerAsync creates the container if it is missing, even when the download
            // then finds no blob.
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pURL = RemoveRootUrl(pURL, Container);
                var Blob = Container.GetBlockBlobReference(pURL);

                if (await Blob.ExistsAsync())
                {
                    // Only the file name part of the URL is kept, so blobs in different folders
                    // with the same name go to the same local file.
                    string dest = FileRepository.GetFullFileName(pURL.FileName(), pFolder);
                    // FileMode.Create overwrites an existing local file.
                    await Blob.DownloadToFileAsync(dest, FileMode.Create);
                    return dest;
                }
            }
            // An empty string means either that no account was available or that the blob does not
            // exist.
            return string.Empty;
        }

        /// <summary>
        /// Builds the repository path from the blob's file name and hands the actual download to
        /// DownloadBlockBlobToFileAsync.
        /// </summary>
        internal async Task<string> DownloadBlockBlobAsync(string pURL, string pContainer, FileRepository.FolderType pFolder)
        {
            string tf = FileRepository.GetFullFileName(pURL.FileName(), pFolder);
            return (await DownloadBlockBlobToFileAsync(pURL, pContainer, tf));
        }

        internal async Task<string> DownloadBlockBlobToFileAsync(string pURL, string pContainer, string TargetFile)
        {
            // Container Params should be to lower!
            pContainer = pContainer.ToLower();
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pURL = RemoveRootUrl(pURL, Container);
                var Blob = Container.GetBlockBlobReference(pURL);
                if (await Blob.ExistsAsync())
                {
                    string dest = TargetFile;
                    // The caller picks the local path, and the file is overwritten if it exists.
                    await Blob.DownloadToFileAsync(dest, FileMode.Create);
                    return dest;
                }
            }
            return string.Empty;
        }



        /// <summary>
        /// Returns null rather than a reference when the blob does not exist, so callers can test
        /// for null before using it.
        /// </summary>
        internal async Task<CloudBlockBlob> GetBlobReferenceAsync(string pURL, string pContainer)
        {
            // Container Params should be to lower!
            pContainer = pContainer.ToLower();
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pURL = RemoveRootUrl(pURL, Container);
                var Blob = Container.GetBlockBlobReference(pURL);
                if (await Blob.ExistsAsync())
                {
                    return Blob;
                }
            }
            return null;
        }


        /// <summary>
        /// Lowercases the container name and hands off to the overload that takes a container
        /// reference.
        /// </summary>
        internal async Task<string> DownloadBlockBlobFromJALRATOToFolderAsync(string pURL, string pContainer, string pFolder)
        {
            // Container Params should be to lower!
            pContainer = pContainer.ToLower();
            var Container = await GetContainerAsync(pContainer);
            return (await DownloadBlockBlobToFolderAsync(pURL, Container, pFolder));
        }

        /// <summary>
        /// Lowercases the container name just as the method above does, then hands off to the same
        /// overload.
        /// </summary>
        internal async Task<string> DownloadBlockBlobToFolderAsync(string pURL, string pContainer, string pFolder)
        {
            // Container Params should be to lower!
            pContainer = pContainer.ToLower();
            var Container = await GetContainerAsync(pContainer);
            return (await DownloadBlockBlobToFolderAsync(pURL, Container, pFolder));
        }

        /// <summary>
        /// A null container gives an empty string, and so does a blob that does not exist.
        /// </summary>
        internal async Task<string> DownloadBlockBlobToFolderAsync(string pURL, CloudBlobContainer pContainer, string pFolder)
        {
            if (pContainer != null)
            {
                pURL = RemoveRootUrl(pURL, pContainer);
                var Blob = pContainer.GetBlockBlobReference(pURL);
                if (await Blob.ExistsAsync())
                {
                    string dest = pFolder.Replace("file:///", string.Empty);
                    // case CacheFolder does not Exist
                    if (!Directory.Exists(dest))
                    {
                        // Creates the target folder, including missing parents, before the
                        // download writes into it.
                        Directory.CreateDirectory(dest);
                    }
                    // The blob's file name is put under the folder, and any existing file with
                    // that name is overwritten.
                    dest = Path.Combine(dest, pURL.FileName());
                    await Blob.DownloadToFileAsync(dest, FileMode.Create);
                    return dest;
                }
            }
            return string.Empty;
        }

        public async Task<string> DownloadHelpBlockBlob(string pURL, string pContainer, FileRepository.FolderType pFolder)
        {
            // Unlike the other download methods, the container name is not lowercased here.
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pURL = RemoveRootUrl(pURL, Container);
                var Blob = Container.GetBlockBlobReference(pURL);
                if (await Blob.ExistsAsync())
                {
                    // Slashes and backslashes in the blob name become underscores, so
                    // "help/de/x.pdf" is saved as "help_de_x.pdf" and folders do not collide.
                    string dest = FileRepository.GetFullFileName(pURL.RegExpReplace(@"\\|\/", "_", true), pFolder);
                    await Blob.DownloadToFileAsync(dest, FileMode.Create);
                    return dest;
                }
            }
            return string.Empty;
        }


        internal async Task<string> GetTimeStampAsync(string pContainer, string pBlobName)
        {
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pBlobName = RemoveRootUrl(pBlobName, Container);
                // The ".zip" suffix is always added, so pBlobName names the archive without its
                // extension.
                var blob = Container.GetBlockBlobReference(pBlobName + ".zip");
                // Reading attributes of a blob that does not exist throws a storage exception
                // instead of returning an empty string.
                await blob.FetchAttributesAsync();
                var properties = blob.Properties;
                if (properties != null)
                {
                    if (properties.LastModified.HasValue)
                    {
                        // Date and time of the last change, e.g. "20240131_142501".
                        return string.Format("{0:yyyyMMdd_HHmmss}", properties.LastModified.Value);
                    }
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// The container is created if it is missing, so this check can leave an empty container
        /// behind.
        /// </summary>
        internal async Task<bool> IsBlockBlobExistsAsync(string pURL, string pContainer)
        {
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pURL = RemoveRootUrl(pURL, Container);
                return await Container.GetBlockBlobReference(pURL).ExistsAsync();
            }
            return false;
        }


        public async Task<BlobProperties> ReadBlockBlobPropertiesAsync(string pURL, string pContainer)
        {
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pURL = RemoveRootUrl(pURL, Container);
                var Blob = Container.GetBlockBlobReference(pURL);
                // Throws a storage exception when the blob does not exist; null is returned only
                // when there is no account.
                await Blob.FetchAttributesAsync();
                return Blob.Properties;
            }
            return null;
        }



        /// <summary>
        /// For Backup Operations: write a blockblob
        /// </summary>
        /// <param name="pFileName"></param>
        /// <param name="pContainer">Container Name or Container Reference</param>
        /// <param name="pBlockBlobName"></param>
        /// <returns></returns>
        internal async Task<Uri> UploadBlockBlobAsync(string pFileName, string pContainer, string pBlockBlobName = "")
        {
            // The file is checked before the container lookup, so a missing file does not create a
            // container.
            if (File.Exists(pFileName))
            {
                var Container = await GetContainerAsync(pContainer);
                return (await UploadBlockBlobAsync(pFileName, Container, pBlockBlobName));
            }
            // A missing file gives null, as in CopyBlockBlobAsync.
            return null;
        }

        internal async Task<Uri> UploadBlockBlobAsync(string pFileName, CloudBlobContainer pContainer, string pBlockBlobName = "")
        {
            if (pContainer != null && File.Exists(pFileName))
            {
                CloudBlockBlob Blob;
                // Without an explicit blob name, the local file name is used at the container's
                // top level.
                if (String.IsNullOrEmpty(pBlockBlobName))
                {
                    Blob = pContainer.GetBlockBlobReference(pFileName.FileName());
                }
                else
                {
                    Blob = pContainer.GetBlockBlobReference(pBlockBlobName);
                }
                // Uploads overwrite an existing blob with the same name.
                await Blob.UploadFromFileAsync(pFileName);
                // The content type is set in a second request after the upload, and only when the
                // extension is known.
                string theContentType = DetectContentType(pFileName);
                if (!string.IsNullOrEmpty(theContentType))
                {
                    Blob.Properties.ContentType = theContentType;
                    await Blob.SetPropertiesAsync();
                }

                // Null is returned when the container is null or the file does not exist.
                return (Blob.Uri);
            }
            return null;
        }


        /// <summary>
        /// Like the upload above, but returns the blob's absolute URI as a string and leaves an
        /// existing blob untouched; an empty string means the file or container was missing or the
        /// blob already existed.
        /// </summary>
        internal static async Task<string> UploadBlockBlobIfNotExistsAsync(string pFileName, CloudBlobContainer pContainer, string pBlockBlobName = "")
        {
            if (pContainer != null && File.Exists(pFileName))
            {
                var fi = new FileInfo(pFileName);
                CloudBlockBlob Blob;
                if (String.IsNullOrEmpty(pBlockBlobName))
                {
                    Blob = pContainer.GetBlockBlobReference(pFileName.FileName());
                }
                else
                {
                    Blob = pContainer.GetBlockBlobReference(pBlockBlobName);
                }

                // Each step is reported through AlertService, with the file size formatted by
                // SizeSuffix.
                AlertService.Alert($"Azure upload check: container={pContainer.Name}, blob={Blob.Name}, size={fi.Length.SizeSuffix()}");
                // The existence check and the upload are separate requests.
                if (!await Blob.ExistsAsync())
                {
                    AlertService.Alert("Azure upload start: " + fi.FullName);
                    await Blob.UploadFromFileAsync(pFileName);
                    AlertService.Alert("Azure upload finished: " + Blob.Uri.AbsoluteUri);
                    string theContentType = DetectContentType(pFileName);
                    if (!string.IsNullOrEmpty(theContentType))
                    {
                        Blob.Properties.ContentType = theContentType;
                        await Blob.SetPropertiesAsync();
                        AlertService.Alert("Azure content-type set: " + theContentType);
                    }

                    return (Blob.Uri.AbsoluteUri);
                }
                else
                {
                    AlertService.Alert("Azure blob already exists: " + Blob.Uri.AbsoluteUri);
                }
            }
            return "";
        }


        internal async Task<Uri> CopyBlockBlobAsync(string pFromContainer, string pFromUrl, string pToContainer)
        {
            // Both containers are resolved first, so either one is created if it is missing.
            CloudBlobContainer FromContainer = await GetContainerAsync(pFromContainer);
            CloudBlobContainer ToContainer = await GetContainerAsync(pToContainer);

            if (FromContainer != null)
            {
                pFromUrl = RemoveRootUrl(pFromUrl, FromContainer);
                CloudBlockBlob Source = FromContainer.GetBlockBlobReference(pFromUrl);
                if (await Source.ExistsAsync())
                {
                    // The target keeps the source's relative blob name.
                    CloudBlob Target = ToContainer.GetBlobReference(pFromUrl);
                    // The copy runs on the service side, from the source URI to the target.
                    await Target.StartCopyAsync(Source.Uri);
                    // StartCopyAsync only starts the copy; a copy still pending at this point
                    // also returns the target address, since it finishes later.
                    if (Target.CopyState.Status == CopyStatus.Success || Target.CopyState.Status == CopyStatus.Pending)
                    {
                        return (Target.Uri);
                    }
                }
            }
            // Null covers a missing account, a missing source blob and any copy status other than
            // success or pending.
            return (null);
        }


        internal async Task DeleteBlockBlobAsync(string pContainer, string pBlobUrl)
        {
            var Container = await GetContainerAsync(pContainer);
            if (Container != null)
            {
                pBlobUrl = RemoveRootUrl(pBlobUrl, Container);
                var Blob = Container.GetBlockBlobReference(pBlobUrl);
                // A blob that does not exist is not an error, and nothing is reported back.
                await Blob.DeleteIfExistsAsync();
            }
            return;
        }



        /// <summary>
        /// Builds a read-only link valid for the given number of hours; if the container or the
        /// blob cannot be found, the original URL comes back unchanged.
        /// </summary>
        public static async Task<string> GetBlobUrlLinkWithSAS(string pOriginalUrl, int hours = 24)
        {
            string storAcc = string.Empty;
            string container=string.Empty;
            int i=0;
            // The account and the container are parsed the same way as in GetStorageOf, so the
            // container is the segment right after the blob host.
            var arr = pOriginalUrl.Split(new char[] { '/', '\\' });
            string blobHost = "blob." + AzureAccount.EndPointDomain;

            foreach (string s in arr)
            {
                i++;
                if (s.IndexOf(blobHost, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    storAcc = s.Root();
                    break;
                }
            }

            if (i < arr.Count())
            {
                container =arr[i];
            }
            // A URL with no blob host segment, or nothing after it, is returned as is.
            if (string.IsNullOrEmpty(container)) return pOriginalUrl;

            Storage storage = new Storage(storAcc); // return with Blob Storage
            CloudBlobContainer Container = await storage.GetContainerAsync(container);
            if (Container != null)
            {
                string theUrl = RemoveRootUrl(pOriginalUrl, Container);
                // Unescapes the name so that, for example, "My%20File.pdf" matches the blob "My
                // File.pdf".
                theUrl = Uri.UnescapeDataString(theUrl);
                CloudBlockBlob Source = Container.GetBlockBlobReference(theUrl);
                if (await Source.ExistsAsync())
                {
                    var policy = new SharedAccessBlobPolicy();
                    // Example: hours = 24 makes the link expire 24 hours after the call; no start
                    // time is set, so the link is valid at once.
                    policy.SharedAccessExpiryTime = DateTime.UtcNow.AddHours(hours);
                    policy.Permissions = SharedAccessBlobPermissions.Read;

                    // The signature is a query string, so appending it to the blob URI gives a
                    // complete link.
                    string signature = Source.GetSharedAccessSignature(policy);
                    return Source.Uri.ToString() + signature;
                }
            }
            return pOriginalUrl;
        }




    }

}
