using System;
using System.IO;
using Xunit;

namespace Evveto.GroupWise.SystemDiscovery.Tests
{
    public class MainFormTests
    {
        [Fact]
        public void ConnectButtonFillsTheTreeAndWritesTheFiles()
        {
            string folder = DiscoveryTests.NewFolder();
            // Mono finds the application data folder, and so the INI file and the output, here.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", folder);
            DiscoveryTests.WriteSystem(Path.Combine(folder, "system.xml"),
                "<domain Name='Dom1' DomainType='domPrimary'><postoffice Name='PO1'/></domain>");

            using (MainForm form = new MainForm())
            {
                // PerformClick raises Click only when the button can be selected, which needs the
                // form to be shown.
                form.Show();
                form.domainPathBox.Text = folder;
                form.connectByPathButton.PerformClick();

                Assert.Equal("Sys(Dom1(PO1))", DiscoveryTests.Outline(form.treeView.Nodes[0]));
                Assert.StartsWith(folder, form.xmlFile);
                Assert.Contains("<domain>Dom1", File.ReadAllText(form.xmlFile));
                Assert.Contains("Domain path: " + folder, File.ReadAllLines(form.domainLogFile));
            }
        }
    }
}
