/*
 * Enables visual styles before any control is created, then runs the main window on an STA thread
 * until it closes.
 */
using System;
using System.Windows.Forms;

namespace Evveto.GroupWise.SystemDiscovery
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}
