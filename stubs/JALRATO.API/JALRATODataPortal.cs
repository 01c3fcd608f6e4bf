// Stand-in for the maker's data-portal client and its key server, which cannot be had here.
// It serves only "KeyService": the named secret from the vault file keyservice.txt (name=key
// lines, copied beside the program), once the security code matches the name's CRCToBase36.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using JALRATO.Helper.Extension;

namespace JALRATO.API
{
    public class APIBOReader
    {
        public Dictionary<string, object> Data { get; set; }
    }

    public static class JALRATODataPortal
    {
        /// <summary>
        /// A wrong security code, an unknown secret or another service gives null.
        /// </summary>
        public static Task<APIBOReader> FetchAsync(string pServiceName, Dictionary<string, string> pParameters, object pContext, CancellationToken pToken)
        {
            APIBOReader reader = null;
            string name = pParameters.GetValueByKey("secretkey", string.Empty);
            if (pServiceName == "KeyService" && pParameters.GetValueByKey("securitycode", string.Empty) == name.CRCToBase36())
            {
                string vault = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "keyservice.txt"));
                string key = vault.SplitToParaDicByByDelimiter("\r\n").GetValueByKey(name, null);
                if (key != null)
                {
                    reader = new APIBOReader { Data = new Dictionary<string, object> { { "value", key } } };
                }
            }
            return Task.FromResult(reader);
        }
    }
}
