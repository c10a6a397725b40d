// Stand-in for the type-library import of the mail client's command interface, a COM server that
// can't be had here. Commander parses the commands the program sends, keeps one open mail item and
// writes it as text (To:, Subject:, one Attachment: line a file) to the file named by
// GWCOMMANDER_DRAFT, or gwcommander-draft.txt in the temp folder. Any other command throws.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;

namespace Evveto.Formativ.Windows.CommanderAPI
{
    [ComImport, Guid("4AE26D35-B087-4EFF-8FE5-D86874F1937A"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    public interface GWCommander
    {
        void Execute(string command, ref string result);
    }

    [ComImport, Guid("EA969CFB-39F8-49D5-B89E-2D9883EC560B"), ClassInterface(ClassInterfaceType.None)]
    public class GWCommanderClass : GWCommander
    {
        [MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
        public virtual extern void Execute(string command, ref string result);
    }

    [ComVisible(true), ClassInterface(ClassInterfaceType.None)]
    public class Commander : GWCommander
    {
        private const string ItemId = "X00";
        private bool open;
        private string recipient = "";
        private string subject = "";
        private readonly List<string> attachments = new List<string>();

        public void Execute(string command, ref string result)
        {
            Match call = Regex.Match(command, @"^(\w+)\((.*)\)$");
            List<string> args = new List<string>();
            foreach (Match arg in Regex.Matches(call.Groups[2].Value, "\"([^\"]*)\"|([^;]+)"))
                args.Add(arg.Groups[1].Success ? arg.Groups[1].Value : arg.Groups[2].Value);
            bool onItem = open && args.Count > 2 && args[0] == ItemId;

            switch (call.Groups[1].Value)
            {
                case "NewMail":
                    open = true;
                    recipient = subject = "";
                    attachments.Clear();
                    break;
                case "ItemMessageIDFromView":
                    result = open ? ItemId : "";
                    return;
                case "ItemAttachmentAdd" when onItem:
                    attachments.Add(args[2]);
                    break;
                case "ItemSetText" when onItem && args[1] == "0":
                    recipient = args[2];
                    break;
                case "ItemSetText" when onItem && args[1] == "9":
                    subject = args[2];
                    break;
                default:
                    throw new NotSupportedException("Unknown command: " + command);
            }
            WriteDraft();
        }

        private void WriteDraft()
        {
            string path = Environment.GetEnvironmentVariable("GWCOMMANDER_DRAFT")
                ?? Path.Combine(Path.GetTempPath(), "gwcommander-draft.txt");
            List<string> lines = new List<string> { "To: " + recipient, "Subject: " + subject };
            foreach (string attachment in attachments)
                lines.Add("Attachment: " + attachment);
            File.WriteAllLines(path, lines);
        }
    }
}
