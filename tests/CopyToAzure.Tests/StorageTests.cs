/*
 * Runs Program.Main and the Storage methods against blob and table endpoints on blob.localhost and
 * checks their results. The checks cover the full backup run, account choice by name, account and
 * container read from an address, listing, downloads, uploads, copies, deletes, and links signed
 * with a shared access signature.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using JALRATO.Cloud.Blob;
using JALRATO.Services;
using Microsoft.WindowsAzure.Storage.Table;
using Xunit;
using FolderType = JALRATO.Services.FileRepository.FolderType;

namespace CopyToAzure.Tests
{
    /// <summary>
    /// Runs against the storage stand-in that stubs/storage/start begins.
    /// </summary>
    public class StorageTests
    {
        readonly Storage _storage = new Storage();
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own container name and
        /// its own one-line source file.
        /// </summary>
        readonly string _container = TestSettings.NewContainerName();
        readonly string _file;

        public StorageTests()
        {
            _file = Path.Combine(TestSettings.NewFolder(), "a.txt");
            File.WriteAllText(_file, "alpha");
        }

        string Address(string blobName)
        {
            // Builds the expected address on the local endpoint: account host, port 10000, then
            // the container and blob name.
            return $"https://jalrato.blob.localhost:10000/{_container}/{blobName}";
        }

        [Fact]
        public async Task Main_BacksUpEachNewFileAndLogsItToTheTable()
        {
            string folder = TestSettings.NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.txt"), "alpha");
            File.WriteAllText(Path.Combine(folder, "b.pdf"), "%PDF-1.4");
            TestSettings.Write(folder, _container);

            // The first run must upload both files, with content types taken from their
            // extensions, and leave exactly one backup_*.log in the source folder.
            Assert.Equal(0, await Program.Main(new string[0]));
            var a = await _storage.ReadBlockBlobPropertiesAsync("a.txt", _container);
            var b = await _storage.ReadBlockBlobPropertiesAsync("b.pdf", _container);
            Assert.Equal("text/plain", a.ContentType);
            Assert.Equal("application/pdf", b.ContentType);
            Assert.Single(Directory.GetFiles(folder, "backup_*.log"));

            // Each upload adds a row to backupentry, partitioned by container name. Its BackupUrl
            // is the blob address, and its row key is the Base64 of that address's UTF-8 bytes.
            var table = (await _storage.GetCloudStorageAccountAsync()).CreateCloudTableClient().GetTableReference("backupentry");
            var query = new TableQuery<DynamicTableEntity>().Where(TableQuery.GenerateFilterCondition("PartitionKey", QueryComparisons.Equal, _container));
            var rows = (await table.ExecuteQuerySegmentedAsync(query, null)).Results;
            Assert.Equal(new[] { Address("a.txt"), Address("b.pdf") }, rows.Select(r => r.Properties["BackupUrl"].StringValue).OrderBy(u => u));
            Assert.All(rows, r => Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(r.Properties["BackupUrl"].StringValue)), r.RowKey));

            // A second run must leave both blobs untouched. Unchanged ETags show that
            // UploadBlockBlobIfNotExistsAsync skipped names already present.
            Assert.Equal(0, await Program.Main(new string[0]));
            Assert.Equal(a.ETag, (await _storage.ReadBlockBlobPropertiesAsync("a.txt", _container)).ETag);
            Assert.Equal(b.ETag, (await _storage.ReadBlockBlobPropertiesAsync("b.pdf", _container)).ETag);
        }

        [Fact]
        public async Task Main_EndsWithOneForAContainerNameTheServiceRefuses()
        {
            TestSettings.Write(TestSettings.NewFolder(), "Not_A_Container");
            // Container names must be lower-case letters, digits and hyphens, so this name is
            // refused. Main catches the error, shows it and returns 1.
            Assert.Equal(1, await Program.Main(new string[0]));
        }

        /// <summary>
        /// Both "lava" and "LavaData" reach lavadata, so name matching ignores case and need not be
        /// exact. Several names can share an account, and an empty name gives the default account.
        /// </summary>
        [Theory]
        [InlineData("lava", "lavadata")]
        [InlineData("LavaData", "lavadata")]
        [InlineData("doclink2", "doclinks")]
        [InlineData("system", "lanletecfiles")]
        [InlineData("", "jalrato")]
        public async Task GetCloudStorageAccountAsync_PicksTheAccountByName(string name, string account)
        {
            var acc = await new Storage(name).GetCloudStorageAccountAsync();
            Assert.Equal(account + ".blob.localhost", acc.BlobEndpoint.Host);
        }

        [Fact]
        public async Task GetStorageOf_ReadsTheAccountAndContainerFromTheAddress()
        {
            // The account is read from the host's first label and the container from the first
            // path segment. An address on another domain gives an empty container, and an empty
            // address gives a null storage.
            var storage = Storage.GetStorageOf("https://doclinks.blob.localhost:10000/reports/a.txt", out string container);
            Assert.Equal("reports", container);
            Assert.Equal("doclinks.blob.localhost", (await storage.GetCloudStorageAccountAsync()).BlobEndpoint.Host);
            Storage.GetStorageOf("https://example.org/reports/a.txt", out container);
            Assert.Equal(string.Empty, container);
            Assert.Null(Storage.GetStorageOf(string.Empty, out container));
        }

        [Fact]
        public void GetStorageOf_MatchesThePublicDomainWhenNoneIsSet()
        {
            // With settings that name no endpoint domain, the public blob.core.windows.net domain
            // is matched instead. The finally block writes valid settings back because later tests
            // read the same file.
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"), "{}");
            try
            {
                Storage.GetStorageOf("https://doclinks.blob.core.windows.net/reports/a.txt", out string container);
                Assert.Equal("reports", container);
            }
            finally
            {
                TestSettings.Write(TestSettings.NewFolder(), "backup");
            }
        }

        [Fact]
        public async Task Browse_ListsAndDescribesTheContainer()
        {
            await _storage.UploadBlockBlobAsync(_file, _container);
            await _storage.UploadBlockBlobAsync(_file, _container, "sub/deep/b.txt");

            // Listing is recursive by default. Passing false lists only top-level blobs, which
            // leaves out "sub/deep/b.txt".
            Assert.Contains(_container, (await _storage.GetMyContainersAsync()).Keys);
            Assert.Equal(new[] { Address("a.txt"), Address("sub/deep/b.txt") }, (await _storage.GetContainerContentsAsync(_container)).Select(i => i.Uri.AbsoluteUri).OrderBy(u => u));
            Assert.Equal(new[] { Address("a.txt") }, (await _storage.GetContainerContentsAsync(_container, false)).Select(i => i.Uri.AbsoluteUri));
            Assert.Equal(Address("a.txt"), await _storage.GetBlobUrlAsync("a.txt", _container));
            // Lookups accept either a bare blob name or a full address, and the container name is
            // matched without regard to case.
            Assert.Equal(Address("a.txt"), await _storage.GetBlobUrlAsync(Address("a.txt"), _container));
            Assert.Equal("text/plain", (await _storage.ReadBlockBlobPropertiesAsync(Address("a.txt"), _container)).ContentType);
            Assert.True(await _storage.IsBlockBlobExistsAsync("sub/deep/b.txt", _container));
            Assert.False(await _storage.IsBlockBlobExistsAsync("missing.txt", _container));
            Assert.Equal("a.txt", (await _storage.GetBlobReferenceAsync(Address("a.txt"), _container.ToUpper())).Name);
            // A missing blob gives a null reference rather than an exception.
            Assert.Null(await _storage.GetBlobReferenceAsync("missing.txt", _container));
        }

        [Fact]
        public async Task GetTimeStampAsync_GivesTheLastChangeOfTheZipBlob()
        {
            await _storage.UploadBlockBlobAsync(_file, _container, "daily.zip");
            // The time stamp is the last change of the name plus ".zip", written as
            // yyyyMMdd_HHmmss in UTC. It must fall between five minutes before and one minute
            // after now.
            DateTime stamp = DateTime.ParseExact(await _storage.GetTimeStampAsync(_container, "daily"), "yyyyMMdd_HHmmss", null);
            Assert.InRange(stamp, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(1));
        }

        [Fact]
        public async Task Downloads_FetchTheBlobInEachForm()
        {
            await _storage.UploadBlockBlobAsync(_file, _container, "help/de/a.txt");
            string url = Address("help/de/a.txt");
            string folder = Path.Combine(TestSettings.NewFolder(), "new");
            string target = Path.Combine(TestSettings.NewFolder(), "copy.txt");

            // The JALRATO and plain downloads save under the repository folder for the type, by
            // blob leaf name. The file form writes to the exact path, and the folder forms create
            // the folder and keep the leaf name.
            Assert.Equal(FileRepository.GetFullFileName("a.txt", FolderType.Backup), await _storage.DownloadBlockBlobFromJALRATOAsync(url, _container.ToUpper(), FolderType.Backup));
            Assert.Equal(FileRepository.GetFullFileName("a.txt", FolderType.Log), await _storage.DownloadBlockBlobAsync("help/de/a.txt", _container, FolderType.Log));
            Assert.Equal(target, await _storage.DownloadBlockBlobToFileAsync(url, _container, target));
            Assert.Equal(Path.Combine(folder, "a.txt"), await _storage.DownloadBlockBlobToFolderAsync(url, _container, folder));
            Assert.Equal(Path.Combine(folder, "a.txt"), await _storage.DownloadBlockBlobFromJALRATOToFolderAsync(url, _container, folder));
            // The help download flattens the blob path, so "help/de/a.txt" becomes "help_de_a.txt"
            // and blobs with the same leaf in different folders get different files.
            string help = await _storage.DownloadHelpBlockBlob(url, _container, FolderType.Help);
            Assert.Equal(FileRepository.GetFullFileName("help_de_a.txt", FolderType.Help), help);
            Assert.Equal("alpha", File.ReadAllText(help));
            Assert.Equal("alpha", File.ReadAllText(target));
        }

        [Fact]
        public async Task Downloads_GiveNothingForAMissingBlob()
        {
            string folder = TestSettings.NewFolder();
            // Every download form reports a missing blob as empty text rather than an exception.
            Assert.Equal(string.Empty, await _storage.DownloadBlockBlobFromJALRATOAsync("missing.txt", _container, FolderType.Backup));
            Assert.Equal(string.Empty, await _storage.DownloadBlockBlobToFileAsync("missing.txt", _container, Path.Combine(folder, "x")));
            Assert.Equal(string.Empty, await _storage.DownloadBlockBlobToFolderAsync("missing.txt", _container, folder));
            Assert.Equal(string.Empty, await _storage.DownloadHelpBlockBlob("missing.txt", _container, FolderType.Help));
        }

        [Fact]
        public async Task UploadCopyDelete_WorkOnTheBlob()
        {
            Assert.Equal(Address("a.txt"), (await _storage.UploadBlockBlobAsync(_file, _container)).AbsoluteUri);
            var container = await _storage.GetContainerAsync(_container);
            // The if-not-exists upload returns empty for a name already in the container and the
            // blob address when it writes. Its third argument picks the blob name.
            Assert.Equal(string.Empty, await Storage.UploadBlockBlobIfNotExistsAsync(_file, container));
            Assert.Equal(Address("b.txt"), await Storage.UploadBlockBlobIfNotExistsAsync(_file, container, "b.txt"));

            string target = TestSettings.NewContainerName();
            Uri copy = await _storage.CopyBlockBlobAsync(_container, Address("a.txt"), target);
            Assert.Equal($"https://jalrato.blob.localhost:10000/{target}/a.txt", copy.AbsoluteUri);
            Assert.True(await _storage.IsBlockBlobExistsAsync("a.txt", target));
            // Copying keeps the blob name in the target container, which need not exist
            // beforehand. A missing source gives null.
            Assert.Null(await _storage.CopyBlockBlobAsync(_container, "missing.txt", target));

            await _storage.DeleteBlockBlobAsync(_container, Address("a.txt"));
            Assert.False(await _storage.IsBlockBlobExistsAsync("a.txt", _container));
            // Deleting a missing blob must not throw.
            await _storage.DeleteBlockBlobAsync(_container, "missing.txt");
        }

        [Fact]
        public async Task Uploads_GiveNothingForAMissingFile()
        {
            string missing = Path.Combine(TestSettings.NewFolder(), "missing.txt");
            // A missing local file gives null from both upload overloads and empty from the
            // if-not-exists upload.
            Assert.Null(await _storage.UploadBlockBlobAsync(missing, _container));
            Assert.Null(await _storage.UploadBlockBlobAsync(missing, await _storage.GetContainerAsync(_container)));
            Assert.Equal(string.Empty, await Storage.UploadBlockBlobIfNotExistsAsync(missing, await _storage.GetContainerAsync(_container)));
        }

        [Fact]
        public async Task GetBlobUrlLinkWithSAS_GivesALinkThatReadsTheBlob()
        {
            string address = (await _storage.UploadBlockBlobAsync(_file, _container, "my file.txt")).AbsoluteUri;
            // The signed link is the blob address plus a query string. Only the link reads the
            // blob, because the plain address must not answer OK.
            string link = await Storage.GetBlobUrlLinkWithSAS(address);
            Assert.StartsWith(Address("my file.txt") + "?", link);
            using (var http = new HttpClient())
            {
                Assert.Equal("alpha", await http.GetStringAsync(link));
                Assert.NotEqual(HttpStatusCode.OK, (await http.GetAsync(address)).StatusCode);
            }
            // A missing blob, or an address on another domain, comes back unchanged and unsigned.
            Assert.Equal(Address("missing.txt"), await Storage.GetBlobUrlLinkWithSAS(Address("missing.txt")));
            Assert.Equal("https://example.org/reports/a.txt", await Storage.GetBlobUrlLinkWithSAS("https://example.org/reports/a.txt"));
            // A name containing "+" must still give a link that starts with the same address.
            string plus = (await _storage.UploadBlockBlobAsync(_file, _container, "c++.txt")).AbsoluteUri;
            Assert.StartsWith(plus + "?", await Storage.GetBlobUrlLinkWithSAS(plus));
        }
    }
}
