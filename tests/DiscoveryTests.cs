using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Xunit;

namespace Evveto.GroupWise.SystemDiscovery.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Only PO1 carries a DistinguishedName, which the DN test looks up; Dom1 is primary and
        /// Dom2 secondary, which gives the True then False log lines in that order.
        /// </summary>
        private const string TwoDomains =
            "<domain Name='Dom1' DomainType='domPrimary' DistinguishedName='Dom1.Org'>" +
            "<postoffice Name='PO1' DistinguishedName='PO1.Dom1.Org'/><postoffice Name='PO2'/></domain>" +
            "<domain Name='Dom2' DomainType='domSecondary'><postoffice Name='PO3'/></domain>";

        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own empty folder.
        /// </summary>
        private readonly string folder = NewFolder();
        private readonly StringCollection log = new StringCollection();
        private readonly TreeView treeView = new TreeView();

        internal static string NewFolder() =>
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;

        /// <summary>Writes a system of the given domains as a file of the admin API stand-in.</summary>
        internal static void WriteSystem(string file, string domains)
        {
            File.WriteAllText(file, "<system Name='Sys' Description='Test' APIMajorVersion='1' APIMinorVersion='2'>" + domains + "</system>");
        }

        /// <summary>The tree or the XML as "name(child,child)", to compare the two at once.</summary>
        internal static string Outline(TreeNode node) => node.Text + Children(node.Nodes.Cast<TreeNode>().Select(Outline));

        /// <summary>
        /// Takes each element's first child as its name, so every element of the written XML must
        /// start with a text node, and a childless element would throw; for example
        /// &lt;system&gt;Sys&lt;domain&gt;Dom1&lt;/domain&gt;&lt;/system&gt; gives Sys(Dom1).
        /// </summary>
        internal static string Outline(XmlNode node) => node.FirstChild.Value + Children(node.ChildNodes.OfType<XmlElement>().Select(Outline));

        /// <summary>
        /// Leaves get no parentheses, so a domain with no post offices outlines as just its name.
        /// </summary>
        private static string Children(System.Collections.Generic.IEnumerable<string> children) =>
            children.Any() ? "(" + string.Join(",", children) + ")" : "";

        private string XmlOutline(string xmlFile)
        {
            XmlDocument document = new XmlDocument();
            document.Load(xmlFile);
            return Outline(document.DocumentElement);
        }

        [Fact]
        public void ConnectByDomainPathFillsTreeLogAndXml()
        {
            WriteSystem(Path.Combine(folder, "system.xml"), TwoDomains);
            string xmlFile = Path.Combine(folder, "out.xml");

            Assert.True(new SystemManager(log, treeView).Connect(folder, xmlFile));

            // Single also checks that the tree view holds exactly one root, the system.
            Assert.Equal("Sys(Dom1(PO1,PO2),Dom2(PO3))", Outline(treeView.Nodes.Cast<TreeNode>().Single()));
            Assert.Equal("Sys(Dom1(PO1,PO2),Dom2(PO3))", XmlOutline(xmlFile));
            Assert.Contains("APIMajorVersion: 1", log.Cast<string>());
            Assert.Equal(new[] { "Primary Domain: True", "Primary Domain: False" },
                log.Cast<string>().Where(line => line.StartsWith("Primary Domain")));

            // A failed connection shows its own error, and the last run's XML file is kept.
            Assert.Throws<FileNotFoundException>(() => new SystemManager(log, new TreeView()).Connect(NewFolder(), xmlFile));
            Assert.Equal("Sys(Dom1(PO1,PO2),Dom2(PO3))", XmlOutline(xmlFile));
        }

        [Fact]
        public void ConnectByDnReadsTheTreeAndRefusesAnEmptyDn()
        {
            WriteSystem(Path.Combine(folder, "TREE.xml"), TwoDomains);
            // Sets the variable for the whole process, and it stays set after the test.
            Environment.SetEnvironmentVariable("ADMINAPI_TREES", folder);
            string xmlFile = Path.Combine(folder, "out.xml");

            Assert.True(new SystemManager(log, treeView).Connect("PO1.Dom1.Org", "TREE", xmlFile));
            Assert.Equal("Sys(Dom1(PO1,PO2),Dom2(PO3))", XmlOutline(xmlFile));
            Assert.Throws<FileNotFoundException>(() => new SystemManager(log, new TreeView()).Connect("PO1.Dom1.Org", "NOTREE", xmlFile));

            TreeView emptyTree = new TreeView();
            Assert.False(new SystemManager(log, emptyTree).Connect("", "TREE", xmlFile));
            Assert.Empty(emptyTree.Nodes);
        }

        [Fact]
        public void UnreadableDomainsAreMarkedAndSkipped()
        {
            WriteSystem(Path.Combine(folder, "system.xml"),
                "<domain Name='A' DomainType='domPrimary'/><domain Name='B' unreadable='true'/>" +
                "<domain Name='C' DomainType='domSecondary'><postoffice Name='PO'/></domain><domain Name='D' unreadable='true'/>");
            string xmlFile = Path.Combine(folder, "out.xml");

            Assert.True(new SystemManager(log, treeView).Connect(folder, xmlFile));

            // B and D throw when the iterator reaches them; each becomes a marker node in its
            // place and reading goes on, so C and its post office still follow B.
            const string expected = "Sys(A,failed to access this domain,C(PO),failed to access this domain)";
            Assert.Equal(expected, Outline(treeView.Nodes[0]));
            Assert.Equal(expected, XmlOutline(xmlFile));
        }
    }
}
