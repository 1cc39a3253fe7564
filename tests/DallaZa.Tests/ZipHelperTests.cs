/*
 * Builds archives in a per-test temp directory, runs ZipHelper.ExtractFile on them, and checks
 * both the files written and the values passed to its progress callback.
 */
using System.IO.Compression;
using Wpf.Ui.Demo.Mvvm.Helpers;
using Xunit;

namespace DallaZa.Tests
{
    public class ZipHelperTests : IDisposable
    {
        private readonly string _dir = Directory.CreateTempSubdirectory("ziphelper").FullName;

        public void Dispose() => Directory.Delete(_dir, true);

        [Fact]
        public void ExtractFile_ExtractsAllFiles()
        {
            string zipPath = Path.Combine(_dir, "project.zip");
            using (var zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
            {
                // Two entries, one in a subfolder, so extraction must create nested directories.
                using (var writer = new StreamWriter(zip.CreateEntry("run.bat").Open())) writer.Write("python app.py");
                using (var writer = new StreamWriter(zip.CreateEntry("models/config.json").Open())) writer.Write("{}");
            }
            // Collects every value the callback receives.
            var reports = new List<double>();

            ZipHelper.ExtractFile(zipPath, Path.Combine(_dir, "out"), reports.Add);

            // A two-entry archive reports only a single 100, not one value per entry.
            Assert.Equal(new[] { 100.0 }, reports);
            Assert.Equal("python app.py", File.ReadAllText(Path.Combine(_dir, "out", "run.bat")));
            Assert.Equal("{}", File.ReadAllText(Path.Combine(_dir, "out", "models", "config.json")));
        }

        [Fact]
        public void ExtractFile_ReportsFailureForBrokenArchive()
        {
            string badPath = Path.Combine(_dir, "broken.zip");
            // Plain text under a .zip name.
            File.WriteAllText(badPath, "not an archive");
            var reports = new List<double>();

            ZipHelper.ExtractFile(badPath, Path.Combine(_dir, "out"), reports.Add);

            // Failure comes through the callback as -1; the test would fail if ExtractFile threw
            // instead.
            Assert.Equal(new[] { -1.0 }, reports);
        }
    }
}
