/*
 * Writes rows of string properties to the "backupentry" storage table, with the configured
 * container name as the partition key. The table is created if needed on the first write, and
 * later writes reuse the table reference.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using Microsoft.WindowsAzure.Storage.Table;

namespace JALRATO.Cloud.Table
{
    public class TableWriter
    {
        CloudStorageAccount _account;
        CloudTable _table;
        string _tableName = "backupentry";
        /// <summary>
        /// Set once in the constructor from the current settings. A writer keeps this partition
        /// even if the container setting changes later.
        /// </summary>
        string _partitionKey = string.Empty;

        public TableWriter(CloudStorageAccount account)
        {
            _partitionKey = CopyToAzure.Settings.GetSettings().GetContainerName();
            _account = account;
        }

        /// <summary>
        /// The table reference is kept only once the table is ensured to exist, so a call that
        /// fails there leaves the next call to try again. Later calls reuse it.
        /// </summary>
        async Task<CloudTable> GetCloudTableAsync()
        {
            if (_table == null) {
                CloudTableClient tableClient = _account.CreateCloudTableClient();
                CloudTable table = tableClient.GetTableReference(_tableName);
                await table.CreateIfNotExistsAsync();
                _table = table;
            }

            return _table;
        }

        /// <summary>
        /// Each dictionary entry becomes one string property of a DynamicTableEntity keyed by
        /// partition and pRowKey. InsertOrReplace replaces an existing row with the same keys as a
        /// whole, so properties left out of pdic are dropped from that row. An empty dictionary
        /// stores a row that holds only its keys.
        /// </summary>
        public async Task UpdateFieldsAsync(string pRowKey, Dictionary<string, string> pdic)
        {
            var cloudTable = await this.GetCloudTableAsync();
            var entity = new DynamicTableEntity(_partitionKey, pRowKey);
            var properties = new Dictionary<string, EntityProperty>();

            foreach (var item in pdic)
            {
                properties.Add(item.Key, new EntityProperty(item.Value));
            }

            entity.Properties = properties;

            var insertOperation = TableOperation.InsertOrReplace(entity);
            await cloudTable.ExecuteAsync(insertOperation);
        }
    }
}
