/*
 * Checks that IniFileManager reads back what it writes and falls back to defaults, and that
 * FileNameConversion returns existing paths unchanged and an empty string for missing ones.
 */
using System;
using System.IO;
using Xunit;

namespace Evveto.GroupWise.SystemDiscovery.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void ValuesWrittenToTheIniFileAreReadBack()
        {
            // A fresh file name keeps runs from reading each other's values, and the finally block
            // removes the file through its path.
            IniFileManager settings = new IniFileManager("test-" + Guid.NewGuid() + ".ini");
            try
            {
                settings.WriteStringValue("Connect", "DomainPath", "/srv/domain one");
                settings.WriteBoolValue("Connect", "ByDN", true);
                settings.WriteStringValue("Connect", "NotANumber", "yes");

                Assert.Equal("/srv/domain one", settings.ReadStringValue("Connect", "DomainPath"));
                Assert.True(settings.ReadBoolValue("Connect", "ByDN", false));
                // A missing key reads as an empty string, and a missing or non-boolean value gives
                // back whichever default is passed, as the next three asserts show.
                Assert.Equal("", settings.ReadStringValue("Connect", "Missing"));
                Assert.True(settings.ReadBoolValue("Connect", "Missing", true));
                Assert.False(settings.ReadBoolValue("Connect", "NotANumber", false));
                Assert.True(settings.ReadBoolValue("Connect", "NotANumber", true));
            }
            finally
            {
                File.Delete(settings.path);
            }
        }

        [Fact]
        public void FileNamesComeBackForExistingPathsOnly()
        {
            string file = Path.GetTempFileName();
            FileNameConversion conversion = new FileNameConversion();

            Assert.Equal(file, conversion.GetLongFileName(file));
            Assert.Equal(file, conversion.GetShortFileName(file));
            Assert.Equal("", conversion.GetLongFileName(file + ".missing"));
            File.Delete(file);
        }
    }
}
