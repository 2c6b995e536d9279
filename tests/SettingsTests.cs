/*
 * Checks how ServiceSettings reads service.ini: keys match regardless of case or surrounding
 * spaces, values are trimmed at the ends but keep their inner spaces, and a later line for the
 * same key replaces an earlier one.
 */
using System;
using System.IO;
using Xunit;

namespace AplService.Tests
{
    // Both tests set the current directory, where ServiceSettings looks for service.ini, so they
    // stay in one class and run one after the other.
    public class SettingsTests
    {
        static string NewFolder()
        {
            // A new, empty folder each time, so no service.ini left by another test is found.
            string folder = Path.Combine(Path.GetTempPath(), "aplservice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.CurrentDirectory = folder;
            return folder;
        }

        [Fact]
        public void ServiceIniIsReadByItsRules()
        {
            File.WriteAllLines(Path.Combine(NewFolder(), "service.ini"), new[]
            {
                "  name = First",
                "Workspace",
                "=Orphan",
                "Log=",
                "wOrKsPaCe =  ws.dws  ",
                "Options=-x  \"a b\"",
                "Colour=Blue",
                "NAME=Svc",
            });

            ServiceSettings settings = new ServiceSettings();

            // NAME=Svc comes after name = First, so it replaces it.
            Assert.Equal("Svc", settings.Name);
            Assert.Equal("ws.dws", settings.Workspace);
            Assert.Equal("-x  \"a b\"", settings.Options);
            Assert.Equal("Application", settings.Log);
        }

        [Fact]
        public void MissingServiceIniThrows()
        {
            NewFolder();
            // The folder holds no service.ini, so construction must fail.
            Assert.Throws<FileNotFoundException>(() => new ServiceSettings());
        }
    }
}
