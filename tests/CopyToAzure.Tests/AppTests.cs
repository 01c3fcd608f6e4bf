/*
 * Checks the secret lookup, the ExceptionThower helpers and AlertService's session log by their
 * exact results. The log test points the settings at a fresh folder first, because SaveLog writes
 * its file there.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JALRATO.Cloud;
using JALRATO.Helper.Exceptions;
using JALRATO.Services.UI;
using Xunit;

namespace CopyToAzure.Tests
{
    public class AppTests
    {
        [Fact]
        public async Task GetSecretAsync_AnswersTheVaultKeyOrNull()
        {
            // A known name gives its vault key, and an unknown name gives null rather than
            // throwing.
            Assert.Equal("EURfmNhraqAfuMej4u9dGCCqhicnXh+jSbW5bBSX84OKEteOk1/hWFHFLi+jJsmL8Pqe2eiQw4LgOtE8L9DSHh==", await KeyMan.GetSecretAsync("jalrato"));
            Assert.Null(await KeyMan.GetSecretAsync("nobody"));
        }

        [Fact]
        public void ExceptionThower_ThrowsTheMatchingException()
        {
            // WarningAndStop fills the format the way string.Format does, and its exception must
            // also be a WarningException.
            var stop = Assert.Throws<ExitScriptException>(() => ExceptionThower.WarningAndStop("stop {0}", 1));
            Assert.IsAssignableFrom<WarningException>(stop);
            Assert.Equal("stop 1", stop.Message);
            Assert.Equal("careful", Assert.Throws<WarningException>(() => ExceptionThower.Warning("careful")).Message);
            // NoAccess keeps only the part after the dot, so "Orders.Delete" gives "No access to
            // Delete".
            Assert.Equal("No access to Delete", Assert.Throws<SecurityException>(() => ExceptionThower.NoAccess("Orders.Delete")).Message);
            Assert.Equal("locked 2", Assert.Throws<SecurityException>(() => ExceptionThower.SecurityStop("locked {0}", 2)).Message);
            Assert.Equal("total 3", Assert.Throws<LanletecException>(() => ExceptionThower.BusinessRuleStop("total {0}", 3)).Message);
        }

        [Fact]
        public void LanletecException_GivesTheRawFormatWhenItCannotFormat()
        {
            // A placeholder with no arguments cannot be filled, so the message falls back to the
            // raw format behind a prefix instead of throwing.
            Assert.Equal("Original msg without parameters: total {0}", Assert.Throws<LanletecException>(() => ExceptionThower.BusinessRuleStop("total {0}")).Message);
        }

        [Fact]
        public void SaveLog_WritesTheSessionLogToTheSourceFolderAndClearsIt()
        {
            string folder = TestSettings.NewFolder();
            TestSettings.Write(folder, "backup");
            AlertService.Alert("copied {0}", "a.txt");
            AlertService.Toast("done");
            AlertService.ShowError(new Exception("broken"));
            AlertService.SaveLog();
            string log = File.ReadAllText(Directory.GetFiles(folder, "backup_*.log").Single());
            Assert.Contains("copied a.txt" + Environment.NewLine + "done" + Environment.NewLine + "broken", log);

            string next = TestSettings.NewFolder();
            TestSettings.Write(next, "backup");
            AlertService.SaveLog();
            // Saving again with nothing logged writes an empty file, which proves the first save
            // cleared the messages.
            Assert.Equal(string.Empty, File.ReadAllText(Directory.GetFiles(next, "backup_*.log").Single()));
        }
    }
}
