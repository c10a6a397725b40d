/*
 * Builds a support email in a running GroupWise client through the GWCommander COM command
 * interface. CreateEmail polls until the new message form reports the expected ID. It then
 * attaches whichever log files exist and fills in the recipient and subject. Windows messages are
 * pumped between commands so that both the client and this UI stay responsive. Errors are shown in
 * a message box rather than thrown to the caller.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Evveto.Formativ.Windows.CommanderAPI; 
using System.IO;



namespace Evveto.GroupWise.SystemDiscovery
{
    public class SupportEmail
    {
        /// <summary>
        /// Ten DoEvents calls make up one wait step between commands.
        /// </summary>
        private void ProcessWindowsMessages()
        {
            for (int i = 0; i != 10; i++)
            {
                Application.DoEvents();
            }
        }

        /// <summary>
        /// Drives the GroupWise client through its command interface: it opens a new mail, waits
        /// for the form, then adds the logs, the recipient and the subject. The wait cursor
        /// shows while it runs.
        /// </summary>
        public void CreateEmail(string xmlLogPath, string domainLogPath, string dnLogpath, Cursor cursor)
        {
            string result = string.Empty;
            GWCommander commander = null;
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                commander = new GWCommanderClass();
                commander.Execute("NewMail()", ref result);

                // Wait until the message form is fully loaded
                for (int i = 0; i != 50; i++)
                {
                    ProcessWindowsMessages();
                    commander.Execute("ItemMessageIDFromView()", ref result);
                    if (result == "X00")
                    {
                        break;
                    }
                }
                
                // Add address, subject, and attachment.
                if (result == "X00")
                {
                    ProcessWindowsMessages();
                    AddAttachment(xmlLogPath, commander);
                    ProcessWindowsMessages();
                   
                    AddAttachment(domainLogPath, commander);
                    ProcessWindowsMessages();
                    
                    AddAttachment(dnLogpath, commander);
                    ProcessWindowsMessages();

                    string command = "ItemSetText(\"X00\";0;\"support@helpdesk.example\";0;0)";
                    commander.Execute(command, ref result);
                    ProcessWindowsMessages();

                    command = "ItemSetText(\"X00\";9;\"Groupwise System Discovery Tester\";0;0)";
                    commander.Execute(command, ref result);
                    ProcessWindowsMessages();

                }
            }
            catch (System.Exception ex)
            {
                Cursor.Current = Cursors.Default;
                MessageBox.Show("Unable to create the support email. Please start the GroupWise and try again. If the problem persists, please send the log files to support (support@helpdesk.example). The following error message generated: " + Environment.NewLine + ex.Message, "GroupWise System Discovery Tester");
            }
            finally
            {
                // The cursor is reset here only when a commander exists. If creating it failed,
                // the catch has already reset the cursor. Releasing the COM object drops this
                // wrapper's reference to the client.
                if (commander != null)
                {
                    Cursor.Current = Cursors.Default;
                    Marshal.ReleaseComObject(commander);
                    commander = null;
                }
            }
        }

        private void AddAttachment(string filePath, GWCommander commander)
        {
            // Missing files, and a null or empty path, are skipped without any message, so an
            // attachment is simply left out.
            if (!File.Exists(filePath))
                return;
            string result = string.Empty;
            string command = string.Format("ItemAttachmentAdd(\"X00\";114;\"{0}\";\"\")", filePath);
            commander.Execute(command, ref result);
        }

    }
}
