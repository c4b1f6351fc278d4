/*
 * End-to-end checks of the help text, -delete, folder and file selection, and zipping, each run
 * through Exe in its own temporary folder. Results are judged by what is printed and by which
 * files exist afterwards. The zip archives are then opened with Ionic.Zip to check their single
 * entry, its name, its compression method and its text.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Xunit;

namespace File_Processor.Tests
{
    public class ProgramTests
    {
        [Fact]
        public void HelpPrintsTheBannerAndTheReadMe()
        {
            // With no arguments, run from the exe folder, the output starts with the banner and
            // holds every line of readme.txt. The second run shows that readme.txt is looked for
            // in the working folder.
            string output = Exe.Run(Exe.Folder);
            Assert.StartsWith("*** File Processor ***", output);
            foreach (string line in File.ReadAllLines(Path.Combine(Exe.Folder, "readme.txt")))
            {
                Assert.Contains(line, output);
            }
            Assert.Contains("Read Me file not found", Exe.Run(Exe.TempFolder(), "-help"));
        }

        [Fact]
        public void DeleteRemovesFilesWrittenAtLeastDaysAgo()
        {
            string folder = Exe.TempFolder();
            string old = Exe.Write(folder, "old.txt", "old");
            string recent = Exe.Write(folder, "recent.txt", "recent");
            // The old file is one day and one minute old, the recent one a minute short of a day,
            // so a cut-off of one day falls between them.
            File.SetLastWriteTime(old, DateTime.Now.AddDays(-1).AddMinutes(-1));
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(-1).AddMinutes(1));

            // A -days value that is not a number makes each file fail and be reported, and nothing
            // is deleted.
            Assert.Contains("Processing Failed: old.txt", Exe.Run(folder, "-path", folder, "-delete", "-days", "x"));
            Assert.True(File.Exists(old));

            Exe.Run(folder, "-path", folder, "-delete", "-days", "1");
            Assert.False(File.Exists(old));
            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void SubfoldersAndNamedFilesAreSelected()
        {
            string folder = Exe.TempFolder();
            string inner = Exe.Write(Directory.CreateDirectory(Path.Combine(folder, "sub")).FullName, "inner.txt", "inner");
            // Without -subfolders only the top folder is processed, so the file in sub survives
            // -delete.
            Exe.Run(folder, "-path", folder, "-delete");
            Assert.True(File.Exists(inner));

            // A name of the form X:\name is, on this system, a file of that literal name in the working folder.
            string working = Exe.TempFolder();
            Exe.Write(working, "C:\\named.txt", "named");
            // Names given after the options are processed as files, and one that does not exist is
            // reported as failed.
            string output = Exe.Run(working, "-path", folder, "-subfolders", "-zip", "C:\\named.txt", "C:\\missing.txt");
            Assert.True(File.Exists(Path.Combine(working, "C:\\named.txt.zip")));
            Assert.Contains("Processing Failed: C:\\missing.txt", output);
            // The named file is printed before "Processing Folder", so named files come ahead of
            // the folder.
            Assert.True(output.IndexOf("C:\\named.txt") < output.IndexOf("Processing Folder"));
            Assert.True(File.Exists(inner + ".zip"));
        }

        [Fact]
        public void ZipWritesAnArchiveBesideEachFile()
        {
            string folder = Exe.TempFolder();
            string first = Exe.Write(folder, "first.txt", "first");
            Exe.Write(folder, "old.zip", "not an archive");
            // -bzip2 zips with BZip2, and -delete_on_success removes each source once its archive
            // is written. An existing .zip is not zipped again, so no old.zip.zip appears.
            Exe.Run(folder, "-path", folder, "-bzip2", "-delete_on_success");
            Assert.False(File.Exists(first));
            Assert.False(File.Exists(Path.Combine(folder, "old.zip.zip")));

            string second = Exe.Write(folder, "second.txt", "second");
            // Plain -zip uses Deflate and keeps the source.
            Exe.Run(folder, "-path", folder, "-zip");
            Assert.True(File.Exists(second));
            // Ordinal order makes the comparison stable. Exactly these four files remain, so
            // first.txt.zip was not zipped again and old.zip was left as it is.
            Assert.Equal(new[] { "first.txt.zip", "old.zip", "second.txt", "second.txt.zip" }, Directory.GetFiles(folder).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            AssertHolds(first + ".zip", "first.txt", "first", CompressionMethod.BZip2);
            AssertHolds(second + ".zip", "second.txt", "second", CompressionMethod.Deflate);
        }

        /// <summary>
        /// Passes only if the archive holds exactly one entry, with the given name and compression
        /// method, whose bytes decode as UTF-8 to the given text.
        /// </summary>
        private static void AssertHolds(string archive, string name, string text, CompressionMethod method)
        {
            using (ZipFile zip = ZipFile.Read(archive))
            using (var content = new MemoryStream())
            {
                ZipEntry entry = Assert.Single(zip.Entries);
                Assert.Equal(name, entry.FileName);
                Assert.Equal(method, entry.CompressionMethod);
                entry.Extract(content);
                Assert.Equal(text, System.Text.Encoding.UTF8.GetString(content.ToArray()));
            }
        }
    }
}
