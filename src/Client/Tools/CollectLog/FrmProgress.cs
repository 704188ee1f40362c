/*
 * Runs the log collection on a worker thread behind a small modal progress dialog. The Load
 * handler checks the destination folder and starts CollectClientLog. That method copies sccomm
 * logs, client and MBAE folders, an exported registry key and an optional process dump into a
 * randomly named folder under the temp path, zips that folder, and moves the archive into the
 * destination. The worker touches the bar and label only through UpdateProcess and UpdateInfo,
 * which hop to the UI thread when needed. Setting DialogResult closes the dialog and tells the
 * caller the outcome, and the Cancel button aborts the thread.
 */
using System;
using System.Collections;
using System.Threading;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;
using System.ServiceProcess;

using SC.Common;
using Ionic.Zip;

namespace SC.Client.Tools.CollectLog
{
    /// <summary>
    /// Used for show progress UI and call methods to collect client log info.
    /// </summary>
    public partial class FrmProgress : Form
    {
        // Log file names in sccomm folder.
        private string[] sccommLogFileName = { "sccomm.log", "sccomm.log.1", "sccomm.log.2", "sccomm.log.3", "sccomm.log.4" };
        // client folder named "Configuration
        private const string configDirName = "Configuration";
        // client log folder name
        private const string coreClientLog = "Logs";

        // client registry file name.
        private const string clientRegFileName = "client.reg";
        // dump file name.
        private const string dumpFileName = "mbam.dmp";

        // zip file name
        private string clientLogName = string.Empty;
        /// <summary>
        /// Destination folder chosen by the caller; the Load handler checks that it exists before
        /// any work starts.
        /// </summary>
        private string zipFolderPath = string.Empty;
        /// <summary>
        /// Staging folder picked by CollectClientLog and shared with its finally block, which
        /// deletes it on every exit path.
        /// </summary>
        private string tempDir = string.Empty;

        /// <summary>
        /// When true, the dump stage runs before any log is copied.
        /// </summary>
        private bool isCollectDump = false;

        /// <summary>
        /// Names of the staging subfolders that receive MBAE data and logs, and of the MBAE log
        /// files copied into them.
        /// </summary>
        private const string mbaeDirName = "MBAEFiles";
        private const string MBAELogs = "MBAELogs";
        private const string MBAESystemLogName = "mbae-service.log";
        private const string MBAESecurityLogName = "mbae-alert.log";
        private const string MBAEUninstallLogName = "mbae-uninstall.log";

        /// <summary>
        /// Worker running CollectClientLog, created in the Load handler and aborted by the Cancel
        /// button.
        /// </summary>
        System.Threading.Thread thread;

        /// <summary>
        /// Only stores the arguments; collection starts when the form loads.
        /// </summary>
        public FrmProgress(string path, bool isCollectDumpFile, string clientLog)
        {
            InitializeComponent();
            zipFolderPath = path;
            isCollectDump = isCollectDumpFile;
            clientLogName = clientLog;
        }

        /// <summary>
        /// value must between 0~1
        /// </summary>
        public void UpdateProcess(double pos)
        {
            // Turns the 0–1 fraction into the bar's 0–100 range and clamps it, so 0.1 + 0.8 * 300
            // / 1000 = 0.34 gives 34, while 1.2 gives 100 and -0.5 gives 0.
            int iPos = (int)(pos * 100);
            if (iPos > 100) iPos = 100;
            if (iPos < 0) iPos = 0;

            // Calls come from the worker thread, so the call is re-issued on the UI thread with
            // the original fraction and the clamp runs again there; Invoke blocks the worker until
            // the bar has been set.
            if (this.progressBar.InvokeRequired)
            {
                SetValueCallback d = new SetValueCallback(UpdateProcess);
                this.Invoke(d, new object[] { pos });
            }
            else
            {
                this.progressBar.Value = iPos;
            }
        }


        /// <summary>
        /// Signature matching UpdateProcess so it can be passed to Invoke.
        /// </summary>
        private delegate void SetValueCallback(double value);

        /// <summary>
        /// Replaces the label text, checking the progress bar's InvokeRequired since both controls
        /// belong to the same form thread.
        /// </summary>
        public void UpdateInfo(string infoMessage)
        {
            if (this.progressBar.InvokeRequired)
            {
                SetTitleCallback d = new SetTitleCallback(UpdateInfo);
                this.Invoke(d, new object[] { infoMessage });
            }
            else
            {
                this.lblInfo.Text = infoMessage;
            }
        }

        /// <summary>
        /// Signature matching UpdateInfo so it can be passed to Invoke.
        /// </summary>
        private delegate void SetTitleCallback(string value);

        /// <summary>
        /// Worker-thread body. Progress is shown in stages that each restart the bar: dump, then
        /// sccomm and client files, then MBAE files, then compression. Sizes are summed before
        /// copying, so within the copy stage the bar follows bytes copied out of an estimated
        /// total.
        /// </summary>
        private void CollectClientLog()
        {
            try
            {
                //compute size
                long totalCopyedSize = 0;
                // Estimated bytes to copy, used as the denominator of every copy-stage progress
                // value.
                long totalSize = 0;

                // Created only when at least one sccomm log exists; CopyFile skips missing
                // sources, so nothing is written here otherwise.
                string sccommTempDir = string.Empty;

                //Get tmp dir
                string tmpDir = Path.GetTempPath();
                // Final archive path inside the destination folder.
                string currentZipFilePath = Path.Combine(zipFolderPath, clientLogName);
                do
                {
                    // Tries names such as ccltmp plus a number from 1 to 9998 until one does not
                    // exist, so this run never reuses, and later deletes, a folder that was
                    // already there.
                    string tmpDirRandom = "ccltmp" + new Random().Next(1, 9999);
                    tempDir = Path.Combine(tmpDir, tmpDirRandom);
                }
                while (Directory.Exists(tempDir));

                Directory.CreateDirectory(tempDir);
                sccommTempDir = Path.Combine(tempDir, "sccomm");

                if (isCollectDump)
                {
                    UpdateInfo(GlobalStrings.CreateDumpFile_Message);
                    // Each process named mbam is passed to Utility.CreateMiniDump with this same
                    // target path; if none is found, no dump is requested.
                    string dumpFile = Path.Combine(tempDir, dumpFileName);                    
                    // First of all collect the memory dump and store it onto the temp folder.
                    Process[] p = Process.GetProcessesByName("mbam");
                    UpdateProcess(0.1);
                    foreach (Process prs in p)
                    {
                        Utility.CreateMiniDump(prs, dumpFile);
                    }
                    UpdateProcess(0.99);
                }

                UpdateInfo(GlobalStrings.MoveClientInformationLogs_Message);
                //10% move sccomm log.
                UpdateProcess(0.1);

                //sccomm log file path
                string sccommLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "sccomm");

                //caculate move file size
                for (int i = 0; i < sccommLogFileName.Length; i++)
                {
                    // The sizes of all five log names are summed before anything is copied, so the
                    // per-file progress below divides by a fixed total.
                    totalSize += Utility.GetFileLength(Path.Combine(sccommLogPath, sccommLogFileName[i]));
                }
                // The sccomm subfolder is created when at least one of those logs exists, even an
                // empty one.
                if (Array.Exists(sccommLogFileName, name => File.Exists(Path.Combine(sccommLogPath, name))))
                {
                    if (!Directory.Exists(sccommTempDir))
                    {
                        Directory.CreateDirectory(sccommTempDir);
                    }
                }

                //clent log path.
                string clientLogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Draberia\\Draberia' Anti-Malware");
                // Configuration and Logs subfolders of the client data folder; their sizes join
                // the total even if the folders do not exist.
                string clientConfigPath = Path.Combine(clientLogPath, configDirName);
                string clientLogDetailPath = Path.Combine(clientLogPath, coreClientLog);

                long clientConfigSize = Utility.GetDirectoryLength(clientConfigPath);
                long clientLogSize = Utility.GetDirectoryLength(clientLogDetailPath);
                // The fixed 2048 keeps totalSize above zero when nothing exists, so the progress
                // divisions never divide by zero; with no files every ratio is 0 / 2048.
                long baseSize = 2048;

                totalSize = totalSize + clientConfigSize + clientLogSize + baseSize;

                for (int i = 0; i < sccommLogFileName.Length; i++)
                {
                    // Each existing log is copied under its own name, and its size is added
                    // whether or not it existed, as it was when the total was built; 500 bytes of
                    // 2548 gives 0.1 + 0.8 * 500 / 2548 ≈ 0.257, shown as 25.
                    CopyFile(Path.Combine(sccommLogPath, sccommLogFileName[i]), sccommTempDir, sccommLogFileName[i]);
                    totalCopyedSize += Utility.GetFileLength(Path.Combine(sccommLogPath, sccommLogFileName[i]));
                    UpdateProcess(0.1 + 0.8 * totalCopyedSize / totalSize);
                }

                //move client folder and files
                if (Directory.Exists(clientConfigPath))
                {
                    // The configuration folder's contents go into MBAMFiles in the staging folder.
                    string strNewDirPath = Path.Combine(tempDir, "MBAMFiles");

                    if (!Directory.Exists(strNewDirPath))
                        Directory.CreateDirectory(strNewDirPath);

                    Utility.CopyDirectory(clientConfigPath, strNewDirPath);
                }
                // The size is counted whether or not the folder existed, matching how it entered
                // totalSize.
                totalCopyedSize = totalCopyedSize + clientConfigSize;
                UpdateProcess(0.1 + 0.8 * totalCopyedSize / totalSize);

                //move cliet log
                if (Directory.Exists(clientLogDetailPath))
                {
                    // The client Logs folder's contents go into MBAMLogs in the staging folder.
                    string strNewDirPath = Path.Combine(tempDir, "MBAMLogs");

                    if (!Directory.Exists(strNewDirPath))
                        Directory.CreateDirectory(strNewDirPath);

                    Utility.CopyDirectory(clientLogDetailPath, strNewDirPath);
                }
                totalCopyedSize = totalCopyedSize + clientLogSize;
                UpdateProcess(0.1 + 0.8 * totalCopyedSize / totalSize);

                //Copy the client registry.

                //Export registry reg file.
                string regFilePath = Path.Combine(tempDir,clientRegFileName);
                // The key is exported as client.reg inside the staging folder so it ends up in the
                // archive.
                Utility.ExportReg(regFilePath, @"HKEY_LOCAL_MACHINE\SOFTWARE\Draberia' Anti-Malware");

                UpdateProcess(0.99);
                UpdateInfo(GlobalStrings.MoveMBAELogs);
                // The MBAE stage starts over at 10% under its own label.
                UpdateProcess(0.1);
                
                //MBAE
                //Path
                string mbaeLogSourcePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Draberia\Draberia Anti-Exploit");

                // The service and alert logs and the Logs folder come from the first path; the
                // second path is the data folder copied into MBAEFiles.
                string mbaeDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Draberia Anti-Exploit");
                // MBAEFiles
                string mbaeTmpDir = Path.Combine(tempDir, mbaeDirName);
                //service
                string mbaeSystemLogPath = Path.Combine(mbaeLogSourcePath, MBAESystemLogName);
                //alert
                string mbaeSecurityLogPath = Path.Combine(mbaeLogSourcePath, MBAESecurityLogName);
                string mbaeClientLogDetailPath = Path.Combine(mbaeLogSourcePath, coreClientLog);
                string mbaeTempLogDir = Path.Combine(tempDir, MBAELogs);

                // Both MBAE staging folders are created up front so that the copies below have a
                // target.
                if (!Directory.Exists(mbaeTmpDir))
                {
                    Directory.CreateDirectory(mbaeTmpDir);
                }
                if (!Directory.Exists(mbaeTempLogDir))
                {
                    Directory.CreateDirectory(mbaeTempLogDir);
                }
                // Each log is copied only if present, overwriting any file of the same name.
                if (File.Exists(mbaeSystemLogPath))
                {
                    File.Copy(mbaeSystemLogPath, Path.Combine(mbaeTempLogDir, MBAESystemLogName), true);
                }
                if (File.Exists(mbaeSecurityLogPath))
                {
                    File.Copy(mbaeSecurityLogPath, Path.Combine(mbaeTempLogDir, MBAESecurityLogName), true);
                }
                // An empty result means the install path was not found, and the uninstall log is
                // skipped.
                string mbaeInstallPath = GetMBAEPath();
                if (!string.IsNullOrEmpty(mbaeInstallPath))
                {
                    string mbaeUninstallLogPath = Path.Combine(mbaeInstallPath, MBAEUninstallLogName);
                    if(File.Exists(mbaeUninstallLogPath))
                    {
                         File.Copy(mbaeUninstallLogPath, Path.Combine(mbaeTempLogDir, MBAEUninstallLogName), true);
                    }
                }

                if (Directory.Exists(mbaeDataPath))
                {
                    // Each top-level entry except Quarantine is copied. Files add their size to
                    // the running count, while folders are copied whole into a folder of the same
                    // name without changing the count.
                    ArrayList arrList = collectMbaeFileName(mbaeDataPath);
                    for (int i = 0; i < arrList.Count; i++)
                    {
                        string filePath = Path.Combine(mbaeDataPath, arrList[i].ToString());
                        if (File.Exists(filePath))
                        {
                            CopyFile(filePath, mbaeTmpDir, arrList[i].ToString());
                            totalCopyedSize += Utility.GetFileLength(Path.Combine(mbaeDataPath, arrList[i].ToString()));
                            UpdateProcess(0.1 + 0.8 * totalCopyedSize / totalSize);
                        }
                        if (Directory.Exists(filePath))
                        {
                            Utility.CopyDirectory(filePath, string.Format("{0}\\{1}", mbaeTmpDir, arrList[i].ToString()));
                            UpdateProcess(0.1 + 0.8 * totalCopyedSize / totalSize);
                        }
                    }
                }
                UpdateProcess(0.2);
                // The MBAE Logs folder is merged into the same MBAELogs folder as the service and
                // alert logs.
                Utility.CopyDirectory(mbaeClientLogDetailPath, mbaeTempLogDir);

                UpdateProcess(0.9);


                // An archive of the same name is removed first, because File.Move below throws if
                // the target already exists.
                if (File.Exists(currentZipFilePath))
                    File.Delete(currentZipFilePath);

                UpdateInfo(GlobalStrings.CompressingClientInformationLogs_Message);
                // The archive is built in the temp path and moved to the destination only after
                // Save returns, so the destination never holds a partly written archive.
                string tmpZipFile = Path.Combine(tmpDir, clientLogName);
                using (ZipFile zip = new ZipFile(tmpZipFile))
                {
                    // Adds the whole staging folder, including the dump, the registry export and
                    // all copied folders.
                    zip.AddDirectory(tempDir);
                    // The handler is attached before Save so that this save's progress events
                    // reach zip_SaveProgress on this worker thread.
                    zip.SaveProgress += new EventHandler<SaveProgressEventArgs>(zip_SaveProgress);
                    zip.Save();
                }
                File.Move(tmpZipFile, currentZipFilePath);
                if (Directory.Exists(sccommTempDir))
                {
                    Directory.Delete(sccommTempDir, true);
                }
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
                if (File.Exists(tmpZipFile))
                {
                    File.Delete(tmpZipFile);
                }
                UpdateProcess(1);
                // OK closes the modal dialog and tells Program the archive is in place.
                DialogResult = DialogResult.OK;
            }
            catch (ThreadAbortException) { }
            catch (Exception ex)
            {
                // The box and the result belong to the UI thread, so both are marshalled to it.
                this.Invoke(new MethodInvoker(delegate
                {
                    MessageBox.Show(this, ex.Message, "Draberia' Managed Client", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    DialogResult = DialogResult.Cancel;
                }));
            } 
            finally
            {
                // On cancel or error the temp folder, which can hold a large dump, is removed too.
                if (Directory.Exists(tempDir))
                {
                    Directory.Delete(tempDir, true);
                }
            }
        }

        /// <summary>
        /// Maps save events onto the bar: 10% at start, then 10% plus 80% of entries written after
        /// each entry (15 of 30 gives 0.5, shown as 50), and 92% when done.
        /// </summary>
        void zip_SaveProgress(object sender, SaveProgressEventArgs e)
        {
            if (e.EventType == ZipProgressEventType.Saving_Started)
            {
                UpdateProcess(0.1);
            }
            else if (e.EventType == ZipProgressEventType.Saving_AfterWriteEntry)
            {
                UpdateProcess(0.1 + 0.8 * e.EntriesSaved / e.EntriesTotal);
            }
            else if (e.EventType == ZipProgressEventType.Saving_Completed)
            {
                UpdateProcess(0.92);
            }
        } 
        /// <summary>
        /// Copies to fileDir\fileName, overwriting, only when the source exists; a missing source
        /// is skipped silently, and fileDir must already exist.
        /// </summary>
        private void CopyFile(string filePath, string fileDir, string fileName)
        {
            if (File.Exists(filePath))
            {
                string tempfilepath = Path.Combine(fileDir, fileName);
                File.Copy(filePath, tempfilepath, true);
            }
        }

        /// <summary>
        /// Reads the path value from the 32-bit key or from its Wow6432Node form, as chosen by
        /// Utility.Is32OS. Registry.GetValue returns null for a missing key and the empty default
        /// for a missing value, so both cases yield an empty string.
        /// </summary>
        private string GetMBAEPath()
        {
            string str = string.Empty;
            const string regKeyPath32 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Draberia Anti-Exploit";
            const string regKeyPath64 = @"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\Draberia Anti-Exploit";
            string keyName = Utility.Is32OS() ? regKeyPath32 : regKeyPath64;
            object regValue = Microsoft.Win32.Registry.GetValue(keyName, "path", string.Empty);
            if (regValue != null)
            {
                str = regValue.ToString();
            }
            return str;
        }

        /// <summary>
        /// Runs on the UI thread. Abort raises ThreadAbortException in the worker, whose catch
        /// ignores it and whose finally removes the staging folder; Cancel then closes the dialog.
        /// </summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            lblInfo.Text = "Cancelling, please wait...";
            thread.Abort();
            DialogResult = DialogResult.Cancel;
        }

        /// <summary>
        /// If the destination is missing, the dialog closes with Cancel before any worker is
        /// started.
        /// </summary>
        private void FrmProgress_Load(object sender, EventArgs e)
        {
            if (!Directory.Exists(zipFolderPath))
            {
                MessageBox.Show(this, GlobalStrings.CouldNotFindPath_Message, "Draberia' Managed Client", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.Cancel;
                return;
            }

            // The worker starts from Load, so the form is already showing when the first progress
            // update arrives.
            thread = new System.Threading.Thread(new ThreadStart(this.CollectClientLog));
            thread.Start();
        }

        /// <summary>
        /// Returns bare names, not paths, of the folder's top-level files and then its subfolders,
        /// leaving out any named Quarantine in any letter case.
        /// </summary>
        private ArrayList collectMbaeFileName(string mbaePath)
        {
            ArrayList arrPath = new ArrayList();
            DirectoryInfo dir = new DirectoryInfo(mbaePath);
            FileInfo[] fs = dir.GetFiles();
            foreach (FileInfo f in fs)
            {
                if (string.Compare(f.Name, "Quarantine", true) != 0)
                {
                    arrPath.Add(f.Name);
                }
            }
            DirectoryInfo[] ds = dir.GetDirectories();
            foreach (DirectoryInfo d in ds)
            {
                if (string.Compare(d.Name, "Quarantine", true) != 0)
                {
                    arrPath.Add(d.Name);
                }
            }
            return arrPath;
        }
    }
}
