using System;
using System.IO;
using System.Threading.Tasks;
using JALRATO.Cloud.Blob;
using JALRATO.Cloud.Table;
using JALRATO.Services.UI;

namespace CopyToAzure
{
    /// <summary>
    /// The backup run: every file at the top of the source folder goes to the container unless a
    /// blob of that name is there already, and each upload is logged to the backupentry table.
    /// </summary>
    public class Program
    {
        public static async Task<int> Main(string[] args)
        {
            try
            {
                Settings settings = Settings.GetSettings();
                Storage storage = new Storage();
                var container = await storage.GetContainerAsync(settings.GetContainerName());
                TableWriter log = new TableWriter(await storage.GetCloudStorageAccountAsync());
                foreach (string file in Directory.GetFiles(settings.GetSourceFolder()))
                {
                    string url = await Storage.UploadBlockBlobIfNotExistsAsync(file, container);
                    if (!string.IsNullOrEmpty(url))
                    {
                        await Storage.WriteBackUpLogAsync(url, new FileInfo(file), log);
                    }
                }
                AlertService.SaveLog();
                return 0;
            }
            catch (Exception ex)
            {
                AlertService.ShowError(ex);
                return 1;
            }
        }
    }
}
