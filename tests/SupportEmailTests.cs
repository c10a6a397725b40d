using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace Evveto.GroupWise.SystemDiscovery.Tests
{
    public class SupportEmailTests
    {
        [Fact]
        public void EmailAttachesTheLogsThatExist()
        {
            string folder = DiscoveryTests.NewFolder();
            string xmlLog = Path.Combine(folder, "discovery.xml");
            string domainLog = Path.Combine(folder, "domain.log");
            File.WriteAllText(xmlLog, "<system/>");
            File.WriteAllText(domainLog, "log");
            string draft = Path.Combine(folder, "draft.txt");
            Environment.SetEnvironmentVariable("GWCOMMANDER_DRAFT", draft);

            // The third file never exists, so it must be left out of the attachments.
            new SupportEmail().CreateEmail(xmlLog, domainLog, Path.Combine(folder, "missing.log"), Cursors.Default);

            Assert.Equal(new[]
            {
                "To: support@helpdesk.example",
                "Subject: Groupwise System Discovery Tester",
                "Attachment: " + xmlLog,
                "Attachment: " + domainLog,
            }, File.ReadAllLines(draft));
        }
    }
}
