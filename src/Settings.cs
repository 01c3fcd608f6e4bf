using System;
using System.IO;
using Newtonsoft.Json;

namespace CopyToAzure
{
    /// <summary>
    /// The program's settings, read from settings.json in the program's folder on every call.
    /// </summary>
    public class Settings
    {
        public string SourceFolder { get; set; }
        public string ContainerName { get; set; }
        public string EndPointDomain { get; set; }

        public static Settings GetSettings()
        {
            return JsonConvert.DeserializeObject<Settings>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")));
        }

        public string GetSourceFolder() { return SourceFolder; }

        public string GetContainerName() { return ContainerName; }

        public string GetEndPointDomain() { return EndPointDomain; }
    }
}
