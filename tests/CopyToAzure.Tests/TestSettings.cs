using System;
using System.IO;
using Newtonsoft.Json;
using Xunit;

// The tests share the program's settings.json and its static session log, so they run one by one.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CopyToAzure.Tests
{
    static class TestSettings
    {
        /// <summary>
        /// Writes the settings.json that the program reads, pointed at the storage stand-in.
        /// </summary>
        internal static void Write(string sourceFolder, string containerName)
        {
            var settings = new Settings { SourceFolder = sourceFolder, ContainerName = containerName, EndPointDomain = "localhost:10000" };
            File.WriteAllText(Path.Combine(AppContext.BaseDirectory, "settings.json"), JsonConvert.SerializeObject(settings));
        }

        internal static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "copytoazure-" + Guid.NewGuid().ToString("N"))).FullName;
        }

        internal static string NewContainerName()
        {
            return "t" + Guid.NewGuid().ToString("N");
        }
    }
}
