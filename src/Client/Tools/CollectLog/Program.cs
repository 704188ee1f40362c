/*
 * Entry point of the collection tool. It refuses to run a second instance, asks for a destination
 * folder and whether to include a dump, and runs FrmProgress modally to build the archive. On
 * success it offers to open the archive. The tool has no main form, so every dialog and message
 * box is owned by the window that was in the foreground at startup, wrapped in a WindowWrapper.
 */
using System;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Management;
using System.Globalization;

using SC.Common;

namespace SC.Client.Tools.CollectLog
{
    static class Program
    {
        /// <summary>
        /// Prefix only; Main appends a timestamp and .zip once per run.
        /// </summary>
        private static string clientLogName = "MBMC_Client_Diagnosis_Info_";
        [DllImport("user32.dll")]
        static extern IntPtr GetForegroundWindow();
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Captured before any dialog appears so that all dialogs share this owner.
            IntPtr windowHwnd = GetForegroundWindow();

            try
            {
                // Check whether the current Application already exists.
                if (Utility.IsRunningProcess(Process.GetCurrentProcess().ProcessName,true))
                {
                    MessageBox.Show(new WindowWrapper(windowHwnd), "The collect client information tool is already running.", "Draberia' Managed Client", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    return;
                }
                string filePath = string.Empty;

                // new log name
                clientLogName = clientLogName + DateTime.Now.ToString("yyyy_MM_dd_HHmmss", CultureInfo.GetCultureInfo("en-US")) + ".zip";

                #region show dialog

                FolderBrowserDialog fb = new FolderBrowserDialog();
                fb.Description = "Diagnosis data will be saved in a zip file. Please select a folder.";
                fb.ShowNewFolderButton = true;

                if (fb.ShowDialog(new WindowWrapper(windowHwnd)) == DialogResult.OK)
                {
                    filePath = fb.SelectedPath;
                    if (!Utility.DirectoryIsValid(filePath))
                    {
                        MessageBox.Show(new WindowWrapper(windowHwnd), string.Format("Access to the path \"{0}\" is failed.", filePath), "Draberia' Managed Client", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        return;
                    }

                    bool isCollectDump = false;
                    if (MessageBox.Show(new WindowWrapper(windowHwnd), "Would you like to collect the dump file?", "Draberia' Managed Client", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                    {
                        isCollectDump = true;
                    }
                    // The same file name is given to the form and reused below to find the
                    // archive.
                    FrmProgress progressDialog = new FrmProgress(filePath, isCollectDump, clientLogName);
                    if (progressDialog.ShowDialog(new WindowWrapper(windowHwnd)) == DialogResult.OK)
                    {
                        if (MessageBox.Show(new WindowWrapper(windowHwnd), "Client information and logs have been collected successfully. Would you like to open the data file?", "Draberia' Managed Client", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                        {
                            string zipFilePath = Path.Combine(filePath, clientLogName);
                            if (!File.Exists(zipFilePath))
                            {
                                MessageBox.Show(new WindowWrapper(windowHwnd), "The system cannot find the file specified.", "Draberia' Managed Client", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                return;
                            }
                            // Starting a .zip path opens it with the program the shell associates
                            // with that extension.
                            Process.Start(zipFilePath);
                        }
                    }

                }
                #endregion
            }
            catch (Exception ex)
            {
                // ex.ToString shows the exception type and stack trace, not just the message.
                MessageBox.Show(new WindowWrapper(windowHwnd), ex.ToString(), "Draberia' Managed Client", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }

        }
    }
}
