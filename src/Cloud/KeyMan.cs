/*
 * Resolves a named secret by calling the "KeyService" fetch through JALRATODataPortal and
 * remembers each result per name in a process-wide concurrent dictionary.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using JALRATO.API;
using System.Threading;
using Microsoft.WindowsAzure.Storage.Table;
using JALRATO.Helper.Extension;

namespace JALRATO.Cloud
{    
    public class KeyMan
    {
        public static string AppId = "";

        /// <summary>
        /// Entries whose value is null or empty count as misses, so a name whose fetched value was
        /// empty is fetched again on every call.
        /// </summary>
        static ConcurrentDictionary<string, string> CachedDic = new ConcurrentDictionary<string, string>();

        public static async Task<string> GetSecretAsync(string vaultKey)
        {
            if (CachedDic.ContainsKey(vaultKey) && !string.IsNullOrEmpty(CachedDic[vaultKey])) { return CachedDic[vaultKey]; }
            
            // The request sends the name together with a check value derived from that same name
            // by JALRATOHash.CRCToBase36.
            Dictionary<string, string> param = new Dictionary<string, string> { { "secretkey", vaultKey }, { "securitycode", JALRATOHash.CRCToBase36(vaultKey) } };

            APIBOReader reader = await JALRATODataPortal.FetchAsync("KeyService", param, null, CancellationToken.None);
            
            // A null reader or null data returns null and caches nothing, so the next call for
            // that name asks the service again.
            if (reader != null && reader.Data != null) {
                string retval = reader.Data.GetObjectByKey("value", "").ToString();
                CachedDic[vaultKey] = retval;
                return retval; 
            } else { return null; }            
        }
    }
}
