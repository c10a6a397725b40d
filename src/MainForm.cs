using System;
using System.Collections.Specialized;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace Evveto.GroupWise.SystemDiscovery
{
    /// <summary>
    /// The main window: connects by domain path or by DN and tree, shows the system in the tree and
    /// the last run's log lines, and mails the XML file and the two logs to support. The entries
    /// are kept in the INI file, and the output files in the same folder.
    /// </summary>
    public class MainForm : Form
    {
        private const string Caption = "GroupWise System Discovery Tester";
        private const string Section = "Discovery";

        private readonly IniFileManager settings = new IniFileManager("SystemDiscovery.ini");
        internal readonly string xmlFile;
        internal readonly string domainLogFile;
        internal readonly string dnLogFile;
        internal readonly TextBox domainPathBox = new TextBox();
        internal readonly TextBox dnBox = new TextBox();
        internal readonly TextBox treeBox = new TextBox();
        internal readonly Button connectByPathButton = new Button { Text = "Connect by domain path" };
        internal readonly Button connectByDnButton = new Button { Text = "Connect by DN and tree" };
        private readonly Button supportEmailButton = new Button { Text = "Email the logs to support" };
        internal readonly TreeView treeView = new TreeView();
        private readonly ListBox logList = new ListBox();

        public MainForm()
        {
            Text = Caption;
            ClientSize = new Size(760, 550);
            xmlFile = settings.GetIniFilePath("SystemDiscovery.xml");
            domainLogFile = settings.GetIniFilePath("DomainPath.log");
            dnLogFile = settings.GetIniFilePath("DN.log");

            Place(new Label { Text = "Domain path" }, 12, 15, 90, 20);
            Place(domainPathBox, 105, 12, 450, 22);
            Place(connectByPathButton, 565, 10, 180, 26);
            Place(new Label { Text = "DN" }, 12, 47, 90, 20);
            Place(dnBox, 105, 44, 200, 22);
            Place(new Label { Text = "Tree" }, 315, 47, 40, 20);
            Place(treeBox, 355, 44, 200, 22);
            Place(connectByDnButton, 565, 42, 180, 26);
            Place(treeView, 12, 80, 260, 420);
            Place(logList, 280, 80, 465, 420);
            Place(supportEmailButton, 565, 512, 180, 26);

            domainPathBox.Text = settings.ReadStringValue(Section, "DomainPath");
            dnBox.Text = settings.ReadStringValue(Section, "DN");
            treeBox.Text = settings.ReadStringValue(Section, "Tree");

            connectByPathButton.Click += (sender, e) =>
                RunConnect(domainLogFile, manager => manager.Connect(domainPathBox.Text, xmlFile));
            connectByDnButton.Click += (sender, e) =>
                RunConnect(dnLogFile, manager => manager.Connect(dnBox.Text, treeBox.Text, xmlFile));
            supportEmailButton.Click += (sender, e) =>
                new SupportEmail().CreateEmail(xmlFile, domainLogFile, dnLogFile, Cursor);
        }

        private void Place(Control control, int x, int y, int width, int height)
        {
            control.Bounds = new Rectangle(x, y, width, height);
            Controls.Add(control);
        }

        /// <summary>
        /// One SystemManager a run, as each can complete only one Connect call; the run's log is
        /// shown and written to logFile even when the connection fails.
        /// </summary>
        private void RunConnect(string logFile, Func<SystemManager, bool> connect)
        {
            settings.WriteStringValue(Section, "DomainPath", domainPathBox.Text);
            settings.WriteStringValue(Section, "DN", dnBox.Text);
            settings.WriteStringValue(Section, "Tree", treeBox.Text);

            StringCollection log = new StringCollection();
            treeView.Nodes.Clear();
            try
            {
                if (!connect(new SystemManager(log, treeView)))
                    log.Add("Not connected.");
                treeView.ExpandAll();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Caption);
            }

            string[] lines = new string[log.Count];
            log.CopyTo(lines, 0);
            logList.Items.Clear();
            logList.Items.AddRange(lines);
            File.WriteAllLines(logFile, lines);
        }
    }
}
