/*
 * Checks the service helpers through round trips and fixed values: gzip text and bytes, zip
 * archives, Base64 serialization, CRC32 and hash codes, and the file repository's folder and name
 * layout under the application folder. The repository tests write into that shared application
 * folder, while the zip tests use fresh folders.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using JALRATO.Helper.Extension;
using JALRATO.Services;
using Xunit;
using FolderType = JALRATO.Services.FileRepository.FolderType;

namespace CopyToAzure.Tests
{
    public class ServicesTests
    {
        [Fact]
        public void Compress_RoundTripsTextAndBytes()
        {
            string text = "grüße " + new string('x', 5000);
            string packed = text.Compress();
            Assert.True(packed.IsCompressedString());
            // Decompress must restore the text exactly, including the non-ASCII letters. The byte
            // overloads round-trip the same UTF-8 data.
            Assert.Equal(text, packed.Decompress());
            Assert.Equal(text, Encoding.UTF8.GetString(Encoding.UTF8.GetBytes(text).Compress().Decompress2Bytes()));
        }

        [Fact]
        public void Decompress_GivesOtherTextBack()
        {
            // Empty input compresses to empty text. Decompress hands back any text it cannot
            // unpack unchanged, even text that is not valid Base64, while Decompress2Bytes gives
            // null.
            Assert.Equal(string.Empty, GZip.Compress(string.Empty));
            Assert.Equal("plain", "plain".Decompress());
            Assert.Null("plain".Decompress2Bytes());
            Assert.Equal("H4sIA!not base64", "H4sIA!not base64".Decompress());
        }

        [Fact]
        public void ZipFiles_PacksTheFilesThatExist()
        {
            string folder = TestSettings.NewFolder();
            string a = Path.Combine(folder, "a.txt"), b = Path.Combine(folder, "b.txt");
            File.WriteAllText(a, "alpha");
            File.WriteAllText(b, "beta");
            string output = Path.Combine(folder, "out", "x.zip");

            // ZipFiles returns the output path it was given, skips a missing input and creates the
            // missing "out" folder. With true, the entries take bare file names in input order.
            Assert.Equal(output, FileCompressor.ZipFiles(new[] { a, Path.Combine(folder, "missing.txt"), b }, output, true));
            using (var archive = ZipFile.OpenRead(output))
            {
                Assert.Equal(new[] { "a.txt", "b.txt" }, archive.Entries.Select(e => e.FullName));
            }
        }

        [Fact]
        public void ZipFiles_KeepsThePathOrGivesNothing()
        {
            string folder = TestSettings.NewFolder();
            string a = Path.Combine(folder, "a.txt");
            File.WriteAllText(a, "alpha");

            // Given only the inputs, the archive goes to a new name in _tempfilesUser under the
            // application folder, and each entry keeps its full path minus the leading "/".
            string zip = FileCompressor.ZipFiles(new[] { a });
            Assert.Equal(Path.Combine(FileRepository.GetAppFolder(), "_tempfilesUser"), Path.GetDirectoryName(zip));
            using (var archive = ZipFile.OpenRead(zip))
            {
                Assert.Equal(a.TrimStart('/'), archive.Entries.Single().FullName);
            }

            string output = Path.Combine(folder, "none.zip");
            // When no input exists, nothing is written and the result is empty. An empty list also
            // gives empty.
            Assert.Equal(string.Empty, FileCompressor.ZipFiles(new[] { Path.Combine(folder, "missing.txt") }, output));
            Assert.False(File.Exists(output));
            Assert.Equal(string.Empty, FileCompressor.ZipFiles(new string[0]));
        }

        [DataContract]
        public class Sample
        {
            [DataMember] public string Name;
            [DataMember] public int Count;
        }

        [Fact]
        public void Base64Serializer_RoundTripsAnObject()
        {
            var back = Base64Serializer.DeserializeObject<Sample>(Base64Serializer.SerializeObject(new Sample { Name = "box", Count = 3 }));
            Assert.Equal("box", back.Name);
            Assert.Equal(3, back.Count);
            Assert.Equal("héllo", Base64Serializer.DeserializeString("héllo".Base64Encode()));
        }

        [Fact]
        public void Base64Serializer_GivesEmptyResultsForNothingAndUnknownTypes()
        {
            Assert.Equal(string.Empty, Base64Serializer.SerializeObject<Sample>(null));
            // Serializing a Sample through the object type argument gives empty instead of
            // throwing. Empty input deserializes to null.
            Assert.Equal(string.Empty, Base64Serializer.SerializeObject<object>(new Sample()));
            Assert.Null(Base64Serializer.DeserializeObject<Sample>(string.Empty));
            Assert.Null(Base64Serializer.DeserializeString(string.Empty));
        }

        [Fact]
        public void Checksums_MatchTheKnownValues()
        {
            // 0xCBF43926 is the standard CRC-32 check value for the ASCII digits "123456789". An
            // empty input gives 0.
            Assert.Equal(0xCBF43926u, CRC32.ComputeChecksum("123456789"));
            Assert.Equal(0u, CRC32.ComputeChecksum(new byte[0]));
            // MD5 of "jalrato" is PsJU1SN2SzgnIFE1GXrwRg==; its CRC32 is 2799023557, 1AAGSED in base 36.
            Assert.Equal("PsJU1SN2SzgnIFE1GXrwRg==", JALRATOHash.Hash("jalrato"));
            Assert.Equal("1AAGSED", "jalrato".CRCToBase36());
            // HashTextToCode15 keeps the first 15 characters of the Base64 hash. HashTextToBase36
            // is checked only against the Base36 digit set with an optional leading "-", because
            // NumberToBase36 writes negatives that way.
            Assert.Equal("PsJU1SN2SzgnIFE", "jalrato".HashTextToCode15());
            Assert.Matches("^-?[0-9A-Z]+$", "jalrato".HashTextToBase36());
        }

        [Fact]
        public void Base64Decode_ReversesEncodeAndRejectsOtherText()
        {
            Assert.Equal("héllo", JALRATOHash.Base64Decode("héllo".Base64Encode()));
            // Base64Decode undoes Base64Encode, and it lets a FormatException escape on non-Base64
            // text rather than giving an empty result.
            Assert.Throws<FormatException>(() => JALRATOHash.Base64Decode("not base64!"));
        }

        /// <summary>
        /// Each folder type has its own subfolder and default extension, added only when the key
        /// has none, so "daily.v2" keeps its own. LocalDatabase and Help add no extension. NA
        /// places the file directly in the application folder, turning "/" into "_" and ":" into
        /// "#".
        /// </summary>
        [Theory]
        [InlineData("daily", FolderType.Backup, "Backup/daily.bak")]
        [InlineData("daily.v2", FolderType.Backup, "Backup/daily.v2")]
        [InlineData("run", FolderType.Log, "Log/run.log")]
        [InlineData("note", FolderType.Mail, "Mail/note.mail")]
        [InlineData("logo", FolderType.Images, "Images/logo.xml")]
        [InlineData("t1", FolderType.Tile, "Tile/t1.tile")]
        [InlineData("d1", FolderType.DrillDown, "DrillDown/d1.drill")]
        [InlineData("db", FolderType.LocalDatabase, "LocalDatabase/db")]
        [InlineData("a/b:c", FolderType.NA, "a_b#c.xml")]
        [InlineData("guide", FolderType.Help, "Help/guide")]
        public void GetFullFileName_PlacesTheKeyInItsFolder(string key, FolderType folder, string expected)
        {
            Assert.Equal(Path.Combine(FileRepository.GetAppFolder(), expected), FileRepository.GetFullFileName(key, folder));
        }

        [Fact]
        public void TemporaryNames_AreNewInTheirFolders()
        {
            string app = FileRepository.GetAppFolder();
            // An empty key gives an empty name rather than a bare folder path.
            Assert.Equal(string.Empty, FileRepository.GetFullFileName(string.Empty, FolderType.Log));
            string temp = FileRepository.GetTempFileName("zip");
            Assert.Equal(Path.Combine(app, "_tempfilesUser"), Path.GetDirectoryName(temp));
            Assert.Equal(".zip", Path.GetExtension(temp));
            // Each temporary name is new, the extension works with or without its dot, and an
            // empty extension leaves the name without one.
            Assert.NotEqual(Path.GetFileName(temp), Path.GetFileName(FileRepository.GetTempFileName(".zip")));
            Assert.Equal(string.Empty, Path.GetExtension(FileRepository.GetTempFileName(string.Empty)));
            string scan = FileRepository.GetScanFileName(".png");
            Assert.Equal(Path.Combine(app, "Scan"), Path.GetDirectoryName(scan));
            Assert.Equal(".png", Path.GetExtension(scan));
            string upload = FileRepository.GetWebUploadTemporaryFolder();
            Assert.True(Directory.Exists(upload));
            Assert.StartsWith("WebUpload_", Path.GetFileName(upload));
        }

        [Fact]
        public void UserFiles_AreSavedReadAndTheTemporaryOnesCleanedUp()
        {
            FileRepository.Save("note.txt", "kept");
            Assert.Equal("kept", File.ReadAllText(Path.Combine(FileRepository.GetUserFolder(), "note.txt")));
            Assert.Equal("kept", FileRepository.ReadText("note.txt"));

            File.WriteAllText(FileRepository.GetTempFileName(".tmp"), "gone");
            FileRepository.CleanUpTemporaryFiles();
            // Cleaning up removes the whole _tempfilesUser folder, not just the files inside it.
            Assert.False(Directory.Exists(Path.Combine(FileRepository.GetAppFolder(), "_tempfilesUser")));
        }
    }
}
