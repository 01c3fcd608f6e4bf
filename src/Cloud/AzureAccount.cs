/*
 * Builds Azure storage account objects for four fixed account names. For each name, the key comes
 * from KeyMan.GetSecretAsync, and the endpoint suffix comes from the settings. Each public getter
 * creates its CloudStorageAccount on the first call and stores it in a static field. After that,
 * the getter returns the same instance for the life of the process, so settings or keys that
 * change later do not reach accounts that were already built.
 */
using System.Threading.Tasks;
using Microsoft.WindowsAzure.Storage;
using Microsoft.WindowsAzure.Storage.Auth;
using JALRATO.API;
using JALRATO.Helper.Extension;

namespace JALRATO.Cloud
{    
    [System.Serializable]
    internal class AzureAccount
    {
        /// <summary>
        /// Pairs one hard-coded account name with the key that KeyMan returns when asked for that
        /// same name. The four factories differ only in the name they pass. Only object
        /// initializers inside this class set the fields, so Name and Key are read-only to callers.
        /// </summary>
        class BuiltInAccountInfo
        {
            string _account = string.Empty;
            string _key;            
            internal string Name            {get {return _account;} }
            internal string Key {           get { return _key; }            }

            /// <summary>
            /// The await comes before construction, so if the key lookup throws, no info object is
            /// created and the exception reaches the caller.
            /// </summary>
            internal static async Task<BuiltInAccountInfo> GetLavaAccountAsync()
            {
                string accName = "lavadata";
                string key = await KeyMan.GetSecretAsync(accName);

                BuiltInAccountInfo info = new BuiltInAccountInfo { _account = accName, _key = key };
                return info;
            }

            internal static async Task<BuiltInAccountInfo> ClientDocAccountAsync()
            {
                string accName = "doclinks";
                string key = await KeyMan.GetSecretAsync(accName);

                BuiltInAccountInfo info = new BuiltInAccountInfo { _account = accName, _key = key};
                return info;
            }

            internal static async Task<BuiltInAccountInfo> GetSysAccountAsync()
            {
                string accName = "lanletecfiles";
                string key = await KeyMan.GetSecretAsync(accName);

                BuiltInAccountInfo accountInfo = new BuiltInAccountInfo() { _account = accName, _key = key };
                return accountInfo;
            }

            internal static async Task<BuiltInAccountInfo> GetJALRATOAccountAsync()
            {
                string accName = "jalrato";
                string key = await KeyMan.GetSecretAsync(accName);

                BuiltInAccountInfo accountInfo = new BuiltInAccountInfo() { _account = accName, _key = key };
                return accountInfo;
            }
        }

        /// <summary>
        /// The public endpoint suffix, used when the settings name no EndPointDomain. The true
        /// passed to CloudStorageAccount selects HTTPS endpoints.
        /// </summary>
        const string _defaultEndPointDomain = "core.windows.net";

        /// <summary>
        /// Read again on every access, but it only matters when an account is first created.
        /// Accounts already cached keep the suffix they were built with.
        /// </summary>
        internal static string EndPointDomain
        {
            get { return CopyToAzure.Settings.GetSettings().GetEndPointDomain() ?? _defaultEndPointDomain; }
        }

        /// <summary>
        /// Each field stays null until its getter has finished successfully once. Because the
        /// assignment follows the await, a failed key lookup leaves the field null and the next
        /// call retries.
        /// </summary>
        private static CloudStorageAccount _lavaStorageAccount;
        private static CloudStorageAccount _sysAccount;
        private static CloudStorageAccount _doclink;
        private static CloudStorageAccount _jalratoStorageAccount;

        public AzureAccount(){ }

        /// <summary>
        /// First call: fetches the key, reads EndPointDomain, builds credentials from name and key,
        /// and stores the account. Every later call returns that stored instance without awaiting
        /// anything.
        /// </summary>
        public static async Task<CloudStorageAccount> GetLavaStorageAccountAsync()
        {
            if (_lavaStorageAccount == null) {
                BuiltInAccountInfo lavaAccountInfo = await BuiltInAccountInfo.GetLavaAccountAsync();
                string endpointDomain = EndPointDomain;
                StorageCredentials cred = new StorageCredentials(lavaAccountInfo.Name, lavaAccountInfo.Key);

                _lavaStorageAccount = new CloudStorageAccount(cred, endpointDomain, true);
            }

            return _lavaStorageAccount;
        }

        public static async Task<CloudStorageAccount> GetSysAccountAsync()
        {
            if (_sysAccount == null) {
                BuiltInAccountInfo sysAccountInfo = await BuiltInAccountInfo.GetSysAccountAsync();
                string endpointDomain = EndPointDomain;
                StorageCredentials cred = new StorageCredentials(sysAccountInfo.Name, sysAccountInfo.Key);

                _sysAccount = new CloudStorageAccount(cred, endpointDomain, true);
            }

            return _sysAccount;
        }

        /// <summary>
        /// Follows the same lazy pattern as the other getters, with the account name that
        /// ClientDocAccountAsync supplies.
        /// </summary>
        public static async Task<CloudStorageAccount> GetClientDocAccountAsync()
        {
            if (_doclink == null) {
                BuiltInAccountInfo acctcreds = await BuiltInAccountInfo.ClientDocAccountAsync();
                    string endpointDomain = EndPointDomain;
                    StorageCredentials cred = new StorageCredentials(acctcreds.Name, acctcreds.Key);

                    _doclink = new CloudStorageAccount(cred, endpointDomain, true);
            }

            return _doclink;
        }

        public static async Task<CloudStorageAccount> GetJALRATOAccountAsync()
        {
            if (_jalratoStorageAccount == null) {
                BuiltInAccountInfo acct = await BuiltInAccountInfo.GetJALRATOAccountAsync();
                string endpointDomain = EndPointDomain;
                StorageCredentials cred = new StorageCredentials(acct.Name, acct.Key);

                _jalratoStorageAccount = new CloudStorageAccount(cred, endpointDomain, true);
            }

            return _jalratoStorageAccount;
        }
    }
}
