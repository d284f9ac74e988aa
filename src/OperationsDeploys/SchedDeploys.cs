/*
 * Shows scheduled deployment tasks as a tree and keeps it current from two sources: rows loaded
 * from the database, and messages that a deployment process sends over a named pipe. A background
 * worker owns the pipe. For each message it fills one of five one-slot buffers under that buffer's
 * lock, then reports progress, so that a report method on the thread that started the worker
 * copies the buffer, marks it read and pulses the worker. The worker waits before overwriting a
 * slot that has not been read, and it answers every message by writing the same struct back. The
 * loader and the report methods build the same node layout, and the cancel, expand and navigation
 * actions later read it back from node tags and titles.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GfiAppFramework;
using NorveRio;
using Utils;
using StatisticsUI;
using OperationsDeploys.Properties;
using LsapiDotnet;
using GFILog = NorveRio.LANDETROLog;

#endregion

namespace OperationsDeploys
{
    /// <summary>
    /// A framework page whose tree keeps a fixed layout. Top-level task nodes are tagged with a
    /// TDeployObject. Under each task there may be a first child with no tag, holding detail status
    /// or download errors. Then come computer nodes, tagged with a CompDeployStatus and titled with
    /// the name or "name (status)". Each computer holds patch nodes, and each patch has exactly one
    /// status child. Lookups cast top-level tags to TDeployObject without checking and treat
    /// untagged children as non-computers, so any new node kind must keep to this layout.
    /// </summary>
    [PagePart]
    public class SchedDeploys : PageControl
    {
        #region Delegates
        /// <summary>
        /// The worker calls this signature on the UI thread to ask whether a task id has been
        /// marked for cancelling. A true result puts -1 in the pipe reply and false puts 0.
        /// </summary>
        public delegate bool CheckCancel(int taskID);
        #endregion

        #region Members

        #region Native Methods

        #region Imported

        /// <summary>
        /// Win32 pipe calls, used only by the worker thread. SetLastError lets
        /// Marshal.GetLastWin32Error read the failure code right after each call, which the connect
        /// and create checks rely on.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern IntPtr CreateNamedPipe(string lpName, uint dwOpenMode, uint dwPipeMode, uint nMaxInstances, uint nOutBufferSize, uint nInBufferSize, uint nDefaultTimeOut, IntPtr lpSecurityAttributes);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool ConnectNamedPipe(IntPtr hHandle, IntPtr lpOverlapped);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool DisconnectNamedPipe(IntPtr hHandle);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool CloseHandle(IntPtr handle);

        /// <summary>
        /// Both ReadFile and WriteFile pass no overlapped structure, so each call blocks the worker
        /// until a whole message has been read or written.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool ReadFile(IntPtr handle, Byte[] buffer, uint toRead, ref uint read, IntPtr lpOverLapped);

        [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError=true)]
        private static extern bool WriteFile(IntPtr handle, Byte[] buffer, uint count, ref uint written, IntPtr lpOverlapped);

        #endregion

        #region Constants
        /// <summary>
        /// CreateNamedPipe returns this handle value on failure. The worker compares against it
        /// before it uses the pipe at all.
        /// </summary>
        private const int INVALID_HANDLE_VALUE = -1;
        /// <summary>
        /// ConnectNamedPipe fails with this code when a client opened the pipe before the call was
        /// made. The worker counts that case as a successful connection instead of an error.
        /// </summary>
        private const UInt64 ERROR_PIPE_CONNECTED = 535;
        #endregion

        #region Locks

        /// <summary>
        /// There is one lock per shared buffer below. Each lock guards its buffer's fields and
        /// bRead flag, and it is the monitor that Monitor.Wait and Monitor.Pulse use for the
        /// handoff between the worker and the matching report method.
        /// </summary>
        private static readonly object deployTaskDataLock = new object();
        private static readonly object deployStatusDataLock = new object();
        private static readonly object deployPatchStatusDataLock = new object();
        private static readonly object deployNoActionRequiredLock = new object();
        private static readonly object deployDownloadErrorsLock = new object();

        #endregion

        #endregion

        /// <summary>
        /// Points at IsTaskCaceling and is set in the constructor. When a CancelTask message
        /// arrives, the worker passes it to Invoke, so the tree is read and changed on the UI
        /// thread and never on the worker.
        /// </summary>
        public CheckCancel cancelCheck;
        /// <summary>
        /// Tracks the links sent to the scheduled-scan page: 0 before anything is sent, 1 after a
        /// wake-up request has sent the links, 2 once OnSelect has sent its own wake-up. Example: a
        /// wake-up request at 0 sends the links and sets 1. The first OnSelect then sends only the
        /// wake-up and sets 2. Later selects send nothing.
        /// </summary>
        private int ssNeedsToBeNotified;
        /// <summary>
        /// One-slot buffers, written by the worker and read by the report methods. bRead true means
        /// the slot is empty or has been consumed. The worker sets bRead true before its loop and
        /// false after each write, and a report method sets it true again once it has copied the
        /// fields.
        /// </summary>
        private TDeployTask deployTaskData = new TDeployTask();
        private TDeployStatus deployStatusData = new TDeployStatus();
        private TDeployPatchStatus deployPatchStatusData = new TDeployPatchStatus();
        private TDeployNoActionRequired deployNoActionRequired = new TDeployNoActionRequired();
        private TAutoRmdDownloadErros deployDownloadErrors = new TAutoRmdDownloadErros();
        /// <summary>The one font of the underlined detail and download-errors nodes.</summary>
        private Font underlineFont;

        #endregion

        #region Constructor

        /// <summary>
        /// Builds the controls, loads the stored tasks, then starts the pipe worker. The worker
        /// starts after the load so that early messages usually find their task nodes. A message
        /// for an unknown task reloads the tree in any case.
        /// </summary>
        public SchedDeploys()
        {
            InitializeComponent();
            // Created once here and disposed in Dispose. Every underlined link node, for detail
            // status or download errors, shares this one font instead of creating one per node.
            underlineFont = new Font(treeViewDeploy.Font, FontStyle.Underline);
            
            GFILog.InitializeLogging("OpsDeployments", "dashboard");
            
            try
            {
                GFILog.LogInfo("First log.");
                // Asks for the control to be created before the worker runs. The worker's
                // CancelTask branch calls Invoke only when IsHandleCreated is true, and otherwise
                // answers that the task is not cancelled.
                base.CreateControl();

                /// Lite version
                ctLearnAboutFull.Text = string.Format(ctLearnAboutFull.Text, BrandingLsapi.LoadBrandingString(27), BrandingLsapi.LoadBrandingString(30));
                // The leading ampersand makes the first character of the text the menu mnemonic.
                // The text is the already formatted link label text.
                mniLearnMore.Text = "&" + ctLearnAboutFull.Text;
                // The page's own context menu holds the new-deployment and learn-more items. The
                // tree has a separate menu for node actions.
                this.ContextMenuStrip = contextMenuNode;

                /// End of Lite version

                cancelCheck = new CheckCancel(IsTaskCaceling);
                LoadOldDeployTasksFromDB();

                GFILog.LogInfo("Calling worker!");
                backgroundSchedDeploy.RunWorkerAsync();

                // Runs after the tree load, so the lite layout hides a tree that has already been
                // filled. It runs again on every license refresh request.
                SetLayoutAccordingToEdition();
            }
            catch (Exception ex)
            {
                // Any failure during setup is only logged. The page keeps whatever was built
                // before the exception, and the worker may not have been started.
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }
        
        #endregion

        #region Methods

        /// <summary>
        /// Switches between two layouts. The lite layout is an embedded HTML page; the full layout
        /// shows the tree with its action and help panels. The lite flag comes back from Licensing
        /// by reference and stays false if it is not set. A height of 0 hides a navigation panel:
        /// the full layout gives actions 140 and help 90 and hides common tasks, and the lite
        /// layout does the reverse with common tasks at 90.
        /// </summary>
        private void SetLayoutAccordingToEdition()
        {
            bool bLite = false; 

            Licensing.IsLiteFlagOn(ref bLite);

            if (bLite)
            {
                webBrowserLite.Visible = true;

                navActions.Height = 0;
                navHelp.Height = 0;
                navCommonTasks.Height = 90;
                
                mniLearnMore.Visible = true;
                mniNewCustomSoftwareDeployment.Visible = false;
                
                panelContentMain.Visible = false;
                pageHeaderPatches.Visible = false;

                // Takes the executable's path and removes the module name to get its folder with a
                // trailing backslash. Example: ...\App\prog.exe becomes ...\App\, and the browser
                // then loads ...\App\Data\Templates\template_lite_remediationoperations.xml from
                // there.
                string pth = Process.GetCurrentProcess().MainModule.FileName;
                pth = pth.Replace(Process.GetCurrentProcess().MainModule.ModuleName, "");
                pth = string.Format(@"{0}Data\Templates\template_lite_remediationoperations.xml", pth);
                webBrowserLite.Navigate(pth);
            }
            else
            {
                // The full layout only hides the browser. It does not navigate it anywhere else.
                webBrowserLite.Visible = false;
                
                navActions.Height = 140;
                navHelp.Height = 90;
                navCommonTasks.Height = 0;

                mniLearnMore.Visible = false;
                mniNewCustomSoftwareDeployment.Visible = true;

                panelContentMain.Visible = true;
                pageHeaderPatches.Visible = true;
            }
        }
        
        
        /// <summary>
        /// Handles requests from other pages. Only the method name and the first argument are read,
        /// and the result is null in every case, including after a logged exception.
        /// </summary>
        public override object OnRequest(String senderId, String method, params Object[] list)
        {
            try
            {
                GFILog.LogInfo("Request received from: {0} with method: {1}", senderId, method);
                
                if (method == ConstansID.IDS_REQM_SelectRemediation && list.Length > 0)
                {
                    // The first argument must be a boxed int. Any other type throws in the cast,
                    // and the catch only logs it.
                    int remediationID = (int)list[0];
                    
                    // Select the proper row
                    SelectTask(remediationID);
                }
                else if (method == ConstansID.IDS_REQM_WakeUp)
                {
                    // Sends the links only if neither OnSelect nor an earlier wake-up has run, so
                    // this path delivers them at most once.
                    if (ssNeedsToBeNotified == 0)
                    {
                        ParseForAutoremediationNotifications();
                        ssNeedsToBeNotified = 1;
                    }
                }
                else if (method == ConstansID.IDS_REQM_RequestLinks)
                {
                    // A links request resends every link, whatever the state of
                    // ssNeedsToBeNotified.
                    ParseForAutoremediationNotifications();
                }
                else if (method == "Refresh")
                {
                    // Rebuilds the whole tree from the database. The current nodes, their
                    // expansion and the selection are all discarded.
                    LoadOldDeployTasksFromDB();
                }
                else if (method == "from framework" && list.Length > 0 && list[0] is String)
                {
                    String req = list[0] as String;
                    // RefreshLicenseData is tested first because that text also contains
                    // "Refresh". In the other order, a license change would reload the tasks
                    // instead of switching the layout.
                    if (req.Contains("RefreshLicenseData"))
                    {
                        SetLayoutAccordingToEdition();
                    }
                    else if (req.Contains("Refresh"))
                    {
                        LoadOldDeployTasksFromDB();
                    }
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Runs when the page is shown. The first select wakes the scan page, and it also sends the
        /// auto-remediation links if no wake-up request came earlier. After that
        /// ssNeedsToBeNotified stays 2, and a select only clears the status bar.
        /// </summary>
        public override void OnSelect()
        {
            try
            {
                // SS doesn't have time to load so we have to wait!
                if (ssNeedsToBeNotified < 2)
                {
                    GFILog.LogInfo("Waking up ss module...");
                    Framework.SendRequest(ConstansID.MODULE_ID, ConstansID.IDS_OpSSID, ConstansID.IDS_REQM_WakeUp, false, null);
                    GFILog.LogInfo("Wake up call sent.");

                    // After the first one we notify on select
                    if (ssNeedsToBeNotified < 1)
                    {
                        GFILog.LogInfo("Parsing for autoremediation links");
                        ParseForAutoremediationNotifications();
                        GFILog.LogInfo("Items parsed");
                    }

                    ssNeedsToBeNotified = 2;
                }

                // Clear status bar
                Framework.SetStatusBar("", -1, false);
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }

            base.OnSelect();
        }

        /// <summary>
        /// Runs on the worker thread for the life of the page. It serves one client at a time on a
        /// single-instance pipe: it reads one fixed-size TDeploymentPipeBuffer, acts on it, writes
        /// the same struct back as the reply and disconnects. No tree work happens here. Data goes
        /// to the UI thread through the shared buffers and ReportProgress, and cancel questions go
        /// through Invoke.
        /// </summary>
        void backgroundScheduleDeploy_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                GFILog.LogInfo(">> Starting Scheduled Deploy Pipe Thread");

                // The name is built from three branding strings plus a fixed suffix. The
                // deployment process has to open exactly this name to reach the page.
                string pipeName = @"\\.\pipe\" + BrandingLsapi.LoadBrandingString(6) + "_" +
                    BrandingLsapi.LoadBrandingString(8) + "." +
                    BrandingLsapi.LoadBrandingString(9) +
                    "_monitor_deployment";      

                GFILog.LogInfo("Creating {0} named pipe...", pipeName);
                // Access mode 3 opens the pipe for reading and writing. Pipe mode 6 makes it a
                // message pipe read in message mode. Only one instance is allowed, the buffer size
                // hints are 1 byte, and the default timeout is 500 ms.
                IntPtr hPipe = CreateNamedPipe(pipeName, 3, 6, 1, 1, 1, 500, IntPtr.Zero);
                // If creation fails, the worker ends at once and no messages are ever served for
                // this page.
                if (hPipe == new IntPtr(INVALID_HANDLE_VALUE))
                {
                    GFILog.LogError("Failed to create named pipe: {0}. Last Error: {1}",
                        pipeName, Marshal.GetLastWin32Error());

                    return;
                }

                GFILog.LogInfo("Pipe {0} created", pipeName);

                // Marks every slot as empty, so the first message of each kind is written without
                // waiting for a reader.
                this.deployStatusData.bRead = true;
                this.deployTaskData.bRead = true;
                this.deployPatchStatusData.bRead = true;
                this.deployNoActionRequired.bRead = true;
                this.deployDownloadErrors.bRead = true;

                // Only the first RequestTasks message in this worker run gets 1 in its reply.
                // Every later one gets 0.
                bool firstMessage = true;
                // Cancellation is checked only between clients. While ConnectNamedPipe or ReadFile
                // is blocking, a cancel request is not seen.
                while (backgroundSchedDeploy.CancellationPending == false)
                {
                    bool connected = false;

                    // we should now wait for a client to connect
                    if (ConnectNamedPipe(hPipe, IntPtr.Zero) == true )
                    {
                        connected = true;
                    }
                    else
                    {
                        if ((ulong)Marshal.GetLastWin32Error() == ERROR_PIPE_CONNECTED)
                        {
                            connected = true;
                        }
                        else
                        {
                            GFILog.LogError("Failed to connect. Error: {0}", Marshal.GetLastWin32Error());
                            // Any other connect error ends the worker for good.
                            CloseHandle(hPipe);
                            return;         // there is no point in continuing
                        }
                    }

                    if (connected == true)
                    {
                        // after connection, since the client is killed off when
                        // our operation ends, there is no need to close the pipe

                        TDeploymentPipeBuffer data = new TDeploymentPipeBuffer();
                        // The read asks for exactly the marshalled size of the struct. Any bytes
                        // the client did not send stay zero, because the array is new for each
                        // message.
                        uint dataSize = (uint)Marshal.SizeOf(data);
                        Byte[] toRead = new Byte[dataSize];
                        uint actuallyRead = 0;

                        if (ReadFile(hPipe, toRead, dataSize, ref actuallyRead, IntPtr.Zero))
                        {
                            // The array is pinned so that the struct can be marshalled out of it
                            // and, after handling, marshalled back into the same bytes for the
                            // reply.
                            GCHandle pinHandle = GCHandle.Alloc(toRead, GCHandleType.Pinned);

                            try
                            {
                                data = (TDeploymentPipeBuffer)Marshal.PtrToStructure
                                    (
                                        pinHandle.AddrOfPinnedObject(),
                                        typeof(TDeploymentPipeBuffer)
                                    );
                            }
                            catch (Exception e2)
                            {
                                // If marshalling fails, data keeps its freshly constructed value,
                                // and the message is still handled and answered with that value.
                                GFILog.LogError("Ex2: {0}", e2.Message);
                            }
                            
                            // InitializeTree and UpdateTree carry the same task fields and take
                            // the same path. TaskReport decides whether the task node is new.
                            if (data.dwMessageType == (int)DPipeMessageType.InitializeTree ||
                                data.dwMessageType == (int)DPipeMessageType.UpdateTree)
                            {
                                GFILog.LogInfo("Task Data received with orig ID: {0}.", data.deploymenttask_id);

                                lock (deployTaskDataLock)
                                {
                                    // be sure data was read from global vars
                                    if (this.deployTaskData.bRead == false)
                                    {
                                        GFILog.LogInfo("Task data was no read yet, waiting for it to be read");
                                        // If the UI has not yet copied the previous task message,
                                        // the worker blocks here. Monitor.Wait releases the lock
                                        // so TaskReport can copy the fields, set bRead and pulse.
                                        // Clean is called only after such a wait.
                                        Monitor.Wait(deployTaskDataLock);
                                        GFILog.LogInfo("Task data was read now, clean up and continue writing data");
                                        this.deployTaskData.Clean();
                                    }
                                    
                                    this.deployTaskData.taskId = data.deploymenttask_id;
                                    this.deployTaskData.taskType = data.deploymenttask_dtype;
                                    
                                    // Strings arrive as fixed UTF-16 byte arrays.
                                    // FixStringFromEncoder cuts each one at its first NUL, so an
                                    // all-zero field becomes an empty string.
                                    this.deployTaskData.taskStatusDetail = FixStringFromEncoder(Encoding.Unicode.GetString(data.deploymenttask_dTaskStatus));
                                    this.deployTaskData.taskTime = FixStringFromEncoder(Encoding.Unicode.GetString(data.deploymenttask_dTime));
                                    this.deployTaskData.patchCaption = FixStringFromEncoder(Encoding.Unicode.GetString(data.deploymenttask_patchName));
                                    this.deployTaskData.compName = FixStringFromEncoder(Encoding.Unicode.GetString(data.deploymenttask_compName));

                                    // Reset first, so that an empty or unparsable session id
                                    // leaves 0, which later means no scan-session link. Example:
                                    // "42" gives 42, "" stays 0, and "4x" throws, is logged, and
                                    // leaves 0.
                                    deployTaskData.taskScanSessionID = 0;
                                    string sIdOfSs = FixStringFromEncoder(Encoding.Unicode.GetString(data.deploymenttask_sessionID));
                                    try
                                    {
                                        if (sIdOfSs != "")
                                        {
                                            deployTaskData.taskScanSessionID = Convert.ToInt32(sIdOfSs);
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        GFILog.LogError("Exception caught while converting scan session ID {1}. Exception: {0}", ex2.Message,
                                            sIdOfSs);
                                    }

                                    GFILog.LogInfo("Reporting task with ID: {0}, having ss id: {1}({2})", deployTaskData.taskId, sIdOfSs,
                                        deployTaskData.taskScanSessionID);
                                    // bRead is cleared only after every field is set. The report
                                    // itself runs after ReportProgress below, and by then the lock
                                    // has been released.
                                    this.deployTaskData.bRead = false;
                                }

                                // ReportProgress carries the message kind as its percentage value.
                                // The ProgressChanged handler maps it back to a report method.
                                backgroundSchedDeploy.ReportProgress(ConstansID.ID_TASK_REPORT);
                            }
                            else if (data.dwMessageType == (int)DPipeMessageType.NewStatus)
                            {
                                GFILog.LogInfo("Task Status received for task with orig ID: {0}", data.status_taskId);

                                lock (deployStatusDataLock)
                                {
                                    // be sure data was read from global vars
                                    if (this.deployStatusData.bRead == false)
                                    {
                                        GFILog.LogInfo("Status data was no read yet, waiting for it to be read");
                                        Monitor.Wait(deployStatusDataLock);
                                        GFILog.LogInfo("Status data was read now, clean up and continue writing data");
                                        this.deployStatusData.Clean();
                                    }

                                    this.deployStatusData.taskId = data.status_taskId;
                                    // StatusReport acts on iconId: zero or positive means the
                                    // computer is still working, and negative means it has
                                    // finished.
                                    this.deployStatusData.iconId = data.status_iconId;
                                    this.deployStatusData.compName = FixStringFromEncoder(Encoding.Unicode.GetString(data.status_compName));
                                    this.deployStatusData.compStatus = FixStringFromEncoder(Encoding.Unicode.GetString(data.status_compStatus));

                                    this.deployStatusData.bRead = false;
                                }

                                backgroundSchedDeploy.ReportProgress(ConstansID.ID_STATUS_REPORT);
                            }
                            else if (data.dwMessageType == (int)DPipeMessageType.NewPatchStatus)
                            {
                                GFILog.LogInfo("Patch status received for task with orig ID: {0}, patch_index: {1}", 
                                    data.patchstatus_taskId, data.patchstatus_patchIndex);

                                lock (deployPatchStatusDataLock)
                                {
                                    // be sure data was read from global vars
                                    if (this.deployPatchStatusData.bRead == false)
                                    {
                                        GFILog.LogInfo("Patch status data was no read yet, waiting for it to be read");
                                        Monitor.Wait(deployPatchStatusDataLock);
                                        GFILog.LogInfo("Patch status data was read now, clean up and continue writing data");
                                        this.deployPatchStatusData.Clean();
                                    }

                                    this.deployPatchStatusData.taskId = data.patchstatus_taskId;
                                    this.deployPatchStatusData.compName = FixStringFromEncoder(Encoding.Unicode.GetString(data.patchstatus_compName));

                                    // patchIndex is a count of patches done on that computer.
                                    // PatchStatusReport marks that many patch nodes, from the top,
                                    // as Completed.
                                    this.deployPatchStatusData.patchIndex = data.patchstatus_patchIndex;

                                    this.deployPatchStatusData.bRead = false;
                                }

                                backgroundSchedDeploy.ReportProgress(ConstansID.ID_PATCHSTATUS_REPORT);
                            }
                            else if (data.dwMessageType == (int)DPipeMessageType.CancelTask)
                            {
                                // Invoke runs IsTaskCaceling on the UI thread and blocks the
                                // worker until it returns. Without a handle there is no UI thread
                                // to call, so the reply says the task is not cancelled.
                                if (base.IsHandleCreated)
                                {
                                    bool bCancel = (bool)base.Invoke(this.cancelCheck, new object[] { data.cancellation_taskid });
                                    
                                    if (bCancel == true)
                                    {
                                        GFILog.LogInfo("Canceling request reported for task {0}?", data.cancellation_taskid);
                                        // The reply carries -1 for a task marked for cancelling
                                        // and 0 otherwise. IsTaskCaceling has already moved the
                                        // tree to Canceled by the time this is set.
                                        data.result_dwValue = -1;
                                    }
                                    else
                                    {
                                        data.result_dwValue = 0;
                                    }
                                }
                                else
                                {
                                    GFILog.LogInfo("Handle is not created yet");
                                    data.result_dwValue = 0;
                                }
                            }
                            else if (data.dwMessageType == (int)DPipeMessageType.DownloadErrors)
                            {
                                // Download-error messages reuse the deployment task id field, and
                                // only that id is kept in the slot.
                                GFILog.LogInfo("Download errors received for task  ID: {0}", data.deploymenttask_id);

                                lock (deployDownloadErrorsLock)
                                {
                                    // be sure data was read from global vars
                                    if (this.deployDownloadErrors.bRead == false)
                                    {
                                        GFILog.LogInfo("Last download errors message was not read yet");
                                        Monitor.Wait(deployDownloadErrorsLock);
                                        GFILog.LogInfo("Last download errors message was read now, clean up and write new message");
                                        this.deployDownloadErrors.Clean();
                                    }

                                    this.deployDownloadErrors.taskID = data.deploymenttask_id;

                                    this.deployDownloadErrors.bRead = false;
                                }

                                backgroundSchedDeploy.ReportProgress(ConstansID.ID_DOWNLOAD_ERRORS);
                            }
                            else if (data.dwMessageType == (int)DPipeMessageType.RequestTasks)
                            {
                                // Example: the first RequestTasks message after the worker starts
                                // is answered with 1, and every later one with 0. firstMessage
                                // lives only as long as this worker run.
                                if (firstMessage == true)
                                {
                                    GFILog.LogInfo("Requesting the initial list of tasks");
                                    data.result_dwValue = 1;
                                    
                                    firstMessage = false;
                                }
                                else
                                {
                                    data.result_dwValue = 0;
                                }
                            }
                            else if (data.dwMessageType == (int)DPipeMessageType.NoActionRequired)
                            {
                                // The session id is decoded before the lock is taken, so the log
                                // line shows it even while the worker waits for the slot.
                                string sIdOfSs = FixStringFromEncoder(Encoding.Unicode.GetString(data.deploymenttask_sessionID));
                                GFILog.LogInfo("No Action required notification recevieved for SS ID: {0}.", sIdOfSs);
                                lock (deployNoActionRequiredLock)
                                {
                                    // be sure data was read from global vars
                                    if (this.deployNoActionRequired.bRead == false)
                                    {
                                        GFILog.LogInfo("Task data was no read yet, waiting for it to be read");
                                        Monitor.Wait(deployNoActionRequiredLock);
                                        GFILog.LogInfo("Task data was read now, clean up and continue writing data");
                                        this.deployNoActionRequired.Clean();
                                    }
                                    
                                    deployNoActionRequired.taskScanSessionID = 0;
                                    try
                                    {
                                        if (sIdOfSs != "")
                                        {
                                            deployNoActionRequired.taskScanSessionID = Convert.ToInt32(sIdOfSs);
                                        }
                                    }
                                    catch (Exception ex2)
                                    {
                                        GFILog.LogError("Exception caught while converting scan session ID {1}. Exception: {0}", ex2.Message,
                                            sIdOfSs);
                                    }

                                    GFILog.LogInfo("Reporting NoAction required for ss id: {0}", deployNoActionRequired.taskScanSessionID);
                                    this.deployNoActionRequired.bRead = false;
                                }

                                backgroundSchedDeploy.ReportProgress(ConstansID.ID_NO_ACTION);
                            }

                            // Every handled message is answered. The struct is written over the
                            // same pinned bytes and sent back: with result_dwValue set for cancel
                            // and task requests, and otherwise as it was read.
                            Marshal.StructureToPtr(data, pinHandle.AddrOfPinnedObject(), true);
                            WriteFile(hPipe, toRead, dataSize, ref actuallyRead, IntPtr.Zero);
                            // The pin is freed on this path only, because pinning starts only
                            // after a successful read.
                            pinHandle.Free();
                        }
                        else
                        {
                            // A failed read still falls through to DisconnectNamedPipe, and the
                            // loop then waits for the next client.
                            GFILog.LogError("Failed to read from pipe. Last Error: {0}, Readbytes: {1}", Marshal.GetLastWin32Error(),
                                actuallyRead);
                        }
                    }

                    // Disconnecting after every message frees the single instance, so the next
                    // ConnectNamedPipe can accept another client.
                    DisconnectNamedPipe(hPipe);
                }

                // Reached only once cancellation is seen. The connect-error path closes the handle
                // itself before it returns.
                CloseHandle(hPipe);
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Runs on the thread that called RunWorkerAsync and dispatches on the message kind that
        /// DoWork passed as the progress value. A new message kind needs both a ReportProgress call
        /// and a branch here. Without the branch its slot is never marked read, and the worker
        /// blocks on the next message of that kind.
        /// </summary>
        void backgroundScheduleScanPipeThread_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            GFILog.LogInfo("Begin");

            if (e.ProgressPercentage.Equals(ConstansID.ID_TASK_REPORT))
            {
                TaskReport();
            }
            else if (e.ProgressPercentage.Equals(ConstansID.ID_STATUS_REPORT))
            {
                StatusReport();
            }
            else if (e.ProgressPercentage.Equals(ConstansID.ID_PATCHSTATUS_REPORT))
            {
                PatchStatusReport();
            }
            else if (e.ProgressPercentage.Equals(ConstansID.ID_DOWNLOAD_ERRORS))
            {
                DownloadErrorsReport();
            }
            else if (e.ProgressPercentage.Equals(ConstansID.ID_NO_ACTION))
            {
                NoActionReport();
            }

            GFILog.LogInfo("End");
        }

        /// <summary>
        /// Adds or updates a task node from the last task message. A new task gets a Scheduled node
        /// at the top of the tree, a detail-status node if the message has status text, and a
        /// computer with one Pending patch if names are given. For a known task, it promotes a
        /// loaded Incomplete task to Running, adds, updates or removes the detail node, and adds
        /// the computer or patch if they are not there yet.
        /// </summary>
        private void TaskReport()
        {
            GFILog.LogInfo("Begin task report");

            TDeployTask taskData = new TDeployTask();
            DeploymentTaskType taskType;
            string taskText;
            TDeployObject taskObj;
            bool bNewTask = true;
            TreeNode tnTaskNode = null;
            TreeNode tnCompNode;
            TreeNode tnPatchNameNode;
            TreeNode tnPatchStatusNode;
            string patchStatusString;
            int patchIconIndx;

            // The copy is taken under the lock and the slot is released at once, so the worker can
            // accept the next task message while the tree is being updated.
            lock (deployTaskDataLock)
            {
                taskData.taskId = deployTaskData.taskId;
                taskData.patchCaption = deployTaskData.patchCaption;
                taskData.compName = deployTaskData.compName;
                taskData.taskStatusDetail = deployTaskData.taskStatusDetail;
                taskData.taskType = deployTaskData.taskType;
                taskData.taskTime = deployTaskData.taskTime;
                taskData.taskScanSessionID = deployTaskData.taskScanSessionID;

                deployTaskData.bRead = true;
                Monitor.Pulse(deployTaskDataLock);
            }

            try
            {
                GFILog.LogInfo("Deployment task data received. ID: {0}, Patch: {1}, PcName: {2}, Type: {3}, Time: {4}, Task status: {5}, Task ss id: {6}",
                    taskData.taskId,
                    taskData.patchCaption,
                    taskData.compName,
                    taskData.taskType,
                    taskData.taskTime,
                    taskData.taskStatusDetail,
                    taskData.taskScanSessionID);

                // The wire value is cast straight to the enum. A value without a case in
                // GetDeploymentTaskString gives an empty task text.
                taskType = (DeploymentTaskType)taskData.taskType;
                taskText = GetDeploymentTaskString(taskType);

                taskObj = new TDeployObject(); // to be added as tag
                taskObj.taskId = taskData.taskId;
                // Counts the computers still working on this task. StatusReport decrements it on
                // each finish and shows the final status when it reaches zero.
                taskObj.activeComputersCount = 0;
                taskObj.deploymentStatus = DeploymentTaskStatus.Scheduled;
                // The final status starts as Done and changes only as computers finish, through
                // GetDtStatusToBeSet.
                taskObj.deploymentStatusToBeSet = DeploymentTaskStatus.Done;
                taskObj.taskTypeString = taskText;
                taskObj.taskTimeString = FormatTimeString(taskData.taskTime);

                // Only auto-remediation tasks keep their scan session. For any other type a
                // session in the message is ignored, so those tasks never send links.
                if (taskData.taskType == (int)DeploymentTaskType.Autoremediation)
                {
                    taskObj.scanSessionId = taskData.taskScanSessionID;
                }
                else
                {
                    taskObj.scanSessionId = 0;
                }
                
                bNewTask = true;
                tnTaskNode = null;
                // Top-level tags are cast without a check, so every top-level node must carry a
                // TDeployObject.
                foreach (TreeNode node in treeViewDeploy.Nodes)
                {
                    if (((TDeployObject)node.Tag).taskId == taskObj.taskId)
                    {
                        tnTaskNode = node;
                        bNewTask = false;
                        break;
                    }
                }

                if (bNewTask == true)
                {
                    tnTaskNode = new TreeNode(String.Format(Resources.IDS_TaskText,
                       taskText,
                       taskObj.taskTimeString,
                       Resources.IDS_DStatusScheduled));
                    tnTaskNode.Tag = taskObj; // added for later use
                    tnTaskNode.ImageIndex = (int)IconIndices.Scheduled;
                    tnTaskNode.SelectedImageIndex = (int)IconIndices.Scheduled;
                    // New live tasks are inserted at the top of the tree. LoadOldDeployTasksFromDB
                    // appends its tasks in row order instead.
                    treeViewDeploy.Nodes.Insert(0, tnTaskNode);

                    if (taskObj.scanSessionId != 0)
                    {
                        // Only auto-remediation tasks keep a session, so this is their one link.
                        NotifySSOpOnAutoremediationId(taskObj.scanSessionId, taskObj.taskId);
                    }

                    // Status text means the task is already running. The node becomes Running with
                    // the Deploying icon and gets an underlined detail node, added before any
                    // computer so that it is the first child. The tree's click handler turns that
                    // node into a jump to the downloads page.
                    if (taskData.taskStatusDetail != "" && taskData.taskStatusDetail != null)
                    {

                        tnTaskNode.Text = String.Format(Resources.IDS_TaskText,
                            taskText,
                            taskObj.taskTimeString,
                            Resources.IDS_DStatusRunning);
                        taskObj = (TDeployObject)tnTaskNode.Tag;
                        taskObj.deploymentStatus = DeploymentTaskStatus.Running;
                        tnTaskNode.Tag = taskObj; // update tag
                        tnTaskNode.ImageIndex = (int)IconIndices.Deploying;
                        tnTaskNode.SelectedImageIndex = (int)IconIndices.Deploying;

                        string iconText = String.Format(Resources.IDS_TaskDetailStatus, taskData.taskStatusDetail);
                        TreeNode tnIconNode = new TreeNode(iconText);
                        tnIconNode.ImageIndex = (int)IconIndices.DeployToCancel;
                        tnIconNode.SelectedImageIndex = (int)IconIndices.DeployToCancel;
                        tnIconNode.ForeColor = Color.Blue;
                        tnIconNode.NodeFont = underlineFont;
                        tnTaskNode.Nodes.Add(tnIconNode);
                    }

                    // A computer, and its one Pending patch, are added only when the message names
                    // a computer. A patch caption without a computer adds nothing below the task.
                    if (taskData.compName != "" && taskData.compName != null)
                    {
                        tnCompNode = new TreeNode(taskData.compName);

                        tnCompNode.ImageIndex = (int)IconIndices.Computer;
                        tnCompNode.SelectedImageIndex = (int)IconIndices.Computer;
                        tnCompNode.Expand();
                        tnCompNode.Tag = CompDeployStatus.Incomplete; // use for canceling: on cancel, those marked as incomplete are to be marked as rescheduled
                        tnTaskNode.Nodes.Add(tnCompNode);

                        // Every change to the task object is followed by storing it back into Tag.
                        // The same read-change-store pattern is used throughout this page.
                        taskObj = (TDeployObject)tnTaskNode.Tag; // retrieve it again
                        taskObj.activeComputersCount++; // first computer
                        tnTaskNode.Tag = taskObj; //update tag

                        if (taskData.patchCaption != "" && taskData.patchCaption != null)
                        {
                            tnPatchNameNode = new TreeNode(taskData.patchCaption);
                            // The icon is chosen from the caption's leading type text. It is -1
                            // when no known prefix matches.
                            patchIconIndx = GetPatchIconFromTypeString(taskData.patchCaption);
                            tnPatchNameNode.ImageIndex = patchIconIndx;
                            tnPatchNameNode.SelectedImageIndex = patchIconIndx;
                            tnPatchNameNode.Expand();
                            tnCompNode.Nodes.Add(tnPatchNameNode);
                            
                            patchStatusString = GetPatchStatusString(PatchStatus.Pending);
                            tnPatchStatusNode = new TreeNode(patchStatusString);
                            tnPatchStatusNode.ImageIndex = (int)IconIndices.PendingPatch;
                            tnPatchStatusNode.SelectedImageIndex = (int)IconIndices.PendingPatch;
                            tnPatchNameNode.Nodes.Add(tnPatchStatusNode);
                        }
                    }

                    tnTaskNode.ExpandAll(); // to see patch
                    actionCollapseAll.Enabled = true;

                    GFILog.LogInfo("A new deployment task has been added <{0}>, for task {1}", taskText, taskData.taskId);
                }
                else
                {
                    // A task loaded from the database as Incomplete counts as live again as soon
                    // as a message for it arrives. Only its text and status change here, not its
                    // icon.
                    if (((TDeployObject)tnTaskNode.Tag).deploymentStatus == DeploymentTaskStatus.Incomplete)
                    {
                        GFILog.LogInfo("This task ({0}: {1}) is set to Incomplete because it was loaded from database. We'll set it to running", 
                            taskObj.taskId, tnTaskNode.Text);
                        tnTaskNode.Text = String.Format(Resources.IDS_TaskText,
                           taskText,
                           taskObj.taskTimeString,
                           Resources.IDS_DStatusRunning);
                        taskObj = (TDeployObject)tnTaskNode.Tag;
                        taskObj.deploymentStatus = DeploymentTaskStatus.Running;
                        tnTaskNode.Tag = taskObj; // update tag
                    }
                    // The detail node is recognised by its DeployToCancel icon at index 0.
                    if (taskData.taskStatusDetail != "" && taskData.taskStatusDetail != null)
                    {
                        // check if status icon was added
                        if (tnTaskNode.FirstNode != null && tnTaskNode.FirstNode.ImageIndex == (int)IconIndices.DeployToCancel)
                        {
                            if (tnTaskNode.FirstNode.Text != String.Format(Resources.IDS_TaskDetailStatus, taskData.taskStatusDetail))
                            {
                                //  update status text
                                tnTaskNode.FirstNode.Text = String.Format(Resources.IDS_TaskDetailStatus, taskData.taskStatusDetail);
                            }
                        }
                        else
                        {
                            // There is no detail node yet. The task becomes Running, and the
                            // detail node is inserted at index 0, ahead of the computers already
                            // listed.
                            tnTaskNode.Text = String.Format(Resources.IDS_TaskText,
                                taskText,
                                taskObj.taskTimeString,
                                Resources.IDS_DStatusRunning);
                            taskObj = (TDeployObject)tnTaskNode.Tag;
                            taskObj.deploymentStatus = DeploymentTaskStatus.Running;
                            tnTaskNode.Tag = taskObj; // update tag
                            tnTaskNode.ImageIndex = (int)IconIndices.Deploying;
                            tnTaskNode.SelectedImageIndex = (int)IconIndices.Deploying;

                            TreeNode tnIconNode = new TreeNode(String.Format(Resources.IDS_TaskDetailStatus, taskData.taskStatusDetail));
                            tnIconNode.ImageIndex = (int)IconIndices.DeployToCancel;
                            tnIconNode.SelectedImageIndex = (int)IconIndices.DeployToCancel;
                            tnIconNode.ForeColor = Color.Blue;
                            tnIconNode.NodeFont = underlineFont;
                            tnTaskNode.Nodes.Insert(0, tnIconNode);
                        }

                    }
                    else if (tnTaskNode.FirstNode != null && tnTaskNode.FirstNode.ImageIndex == (int)IconIndices.DeployToCancel)
                    {
                        // A message without status text removes an earlier detail node. The detail
                        // node therefore shows only while the client keeps sending a status.
                        tnTaskNode.FirstNode.Remove();
                    }
                    
                    if (taskData.compName != null && taskData.compName != "")
                    {
                        tnCompNode = null;
                        bool bNewComp = true;


                        // A computer matches by its exact name, or by the name followed by a
                        // space, which covers the "name (status)" form. The comparison is
                        // case-sensitive here, unlike StatusReport, and the last match wins
                        // because the loop does not stop.
                        foreach (TreeNode tNode in tnTaskNode.Nodes)
                        {
                            if (tNode.Text == taskData.compName || tNode.Text.StartsWith(taskData.compName + " "))
                            {
                                bNewComp = false;
                                tnCompNode = tNode;
                            }
                        }

                        if (bNewComp == true)
                        {
                            tnCompNode = new TreeNode(taskData.compName);
                            tnCompNode.ImageIndex = (int)IconIndices.Computer;
                            tnCompNode.SelectedImageIndex = (int)IconIndices.Computer;
                            tnCompNode.Tag = CompDeployStatus.Incomplete; // use for canceling: on cancel, those marked as incomplete are to be marked as rescheduled
                            tnTaskNode.Nodes.Add(tnCompNode);

                            taskObj = (TDeployObject)tnTaskNode.Tag; // retrieve it again
                            taskObj.activeComputersCount++; // first computer
                            tnTaskNode.Tag = taskObj; //update tag

                            if (taskData.patchCaption != "" && taskData.patchCaption != null)
                            {
                                tnPatchNameNode = new TreeNode(taskData.patchCaption);
                                patchIconIndx = GetPatchIconFromTypeString(taskData.patchCaption);
                                tnPatchNameNode.ImageIndex = patchIconIndx;
                                tnPatchNameNode.SelectedImageIndex = patchIconIndx;
                                tnPatchNameNode.Expand();
                                tnCompNode.Nodes.Add(tnPatchNameNode);

                                patchStatusString = GetPatchStatusString(PatchStatus.Pending);
                                tnPatchStatusNode = new TreeNode(patchStatusString);
                                tnPatchStatusNode.ImageIndex = (int)IconIndices.PendingPatch;
                                tnPatchStatusNode.SelectedImageIndex = (int)IconIndices.PendingPatch;
                                tnPatchNameNode.Nodes.Add(tnPatchStatusNode);
                            }

                            tnTaskNode.ExpandAll(); // to see patch
                            actionCollapseAll.Enabled = true;

                            GFILog.LogInfo("A new computer ({2}) was added to task <{0}>, for task id {1}", taskText, taskData.taskId, taskData.compName);
                        }
                        else
                        {
                            bool bNewPatch = true;

                            // Patch nodes match by exact caption. Finding an existing one means
                            // the message repeated, which is only logged.
                            foreach (TreeNode tNode in tnCompNode.Nodes)
                            {
                                if (tNode.Text == taskData.patchCaption)
                                {
                                    bNewPatch = false;
                                }
                            }
                            if (bNewPatch == true)
                            {
                                tnPatchNameNode = new TreeNode(taskData.patchCaption);
                                patchIconIndx = GetPatchIconFromTypeString(taskData.patchCaption);
                                tnPatchNameNode.ImageIndex = patchIconIndx;
                                tnPatchNameNode.SelectedImageIndex = patchIconIndx;
                                tnPatchNameNode.Expand();
                                tnCompNode.Nodes.Add(tnPatchNameNode);
                                
                                patchStatusString = GetPatchStatusString(PatchStatus.Pending);
                                tnPatchStatusNode = new TreeNode(patchStatusString);
                                tnPatchStatusNode.ImageIndex = (int)IconIndices.PendingPatch;
                                tnPatchStatusNode.SelectedImageIndex = (int)IconIndices.PendingPatch;
                                tnPatchNameNode.Nodes.Add(tnPatchStatusNode);

                                tnTaskNode.ExpandAll(); // to see patch
                                actionCollapseAll.Enabled = true;
                            }
                            else
                            {
                                GFILog.LogWarning("Same data received again, it shouldn't get here!");
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Applies a computer's status message to its task. A zero or positive icon id keeps the
        /// task Running. A negative id finishes the computer: it decrements the active count and
        /// folds the outcome into the final status, which is shown once the count reaches zero. The
        /// computer node then gets "name (status)" and a tag used by cancel decisions. An unknown
        /// task reloads the tree from the database.
        /// </summary>
        private void StatusReport()
        {
            TDeployStatus statusData = new TDeployStatus();
            bool taskFound;
            TreeNode taskNode = null;
            int compCounter;

            // As in TaskReport, the fields are copied and the slot is released before any tree
            // work.
            lock (deployStatusDataLock)
            {
                statusData.taskId = deployStatusData.taskId;
                statusData.compName = deployStatusData.compName;
                statusData.iconId = deployStatusData.iconId;
                statusData.compStatus = deployStatusData.compStatus;

                deployStatusData.bRead = true;
                Monitor.Pulse(deployStatusDataLock);
            }

            try
            {
                GFILog.LogInfo("Deployment status data received. TaskID: {0}, Msg: {1}, PcName: {2}, Icon: {3}",
                    statusData.taskId,
                    statusData.compStatus,
                    statusData.compName,
                    statusData.iconId);

                taskFound = false;
                // The loop ends at the first task with the id, whether or not the update was
                // applied.
                foreach (TreeNode node in treeViewDeploy.Nodes)
                {
                    if (((TDeployObject)node.Tag).taskId == statusData.taskId)
                    {
                        taskFound = true;
                        taskNode = node;
                        TDeployObject taskObj;
                        // Status changes are applied only while the task status is Scheduled,
                        // Incomplete or Running. For any other status, the warning below is logged
                        // and the message is ignored.
                        if (((TDeployObject)taskNode.Tag).deploymentStatus == DeploymentTaskStatus.Scheduled ||
                            ((TDeployObject)taskNode.Tag).deploymentStatus == DeploymentTaskStatus.Incomplete ||
                            ((TDeployObject)taskNode.Tag).deploymentStatus == DeploymentTaskStatus.Running)
                        {
                            if (statusData.iconId >= 0)
                            {
                                // the operation has marked the status as Cancelling, because
                                // the deployment was already started and the icon index was >= 0 (ie. 
                                // not downloading or in download queue)

                                if (((TDeployObject)taskNode.Tag).deploymentStatus != DeploymentTaskStatus.Canceling)
                                {
                                    taskNode.Text = String.Format(Resources.IDS_TaskText,
                                        ((TDeployObject)taskNode.Tag).taskTypeString,
                                        ((TDeployObject)taskNode.Tag).taskTimeString,
                                        Resources.IDS_DStatusRunning);
                                    taskNode.ImageIndex = (int)IconIndices.Deploying;
                                    taskNode.SelectedImageIndex = (int)IconIndices.Deploying;
                                    taskObj = (TDeployObject)taskNode.Tag;
                                    taskObj.deploymentStatus = DeploymentTaskStatus.Running;
                                    taskNode.Tag = taskObj; // update tag

                                    GFILog.LogInfo("New deploying status ({0}) received for task {1}",
                                        Resources.IDS_DStatusRunning,
                                        statusData.taskId);
                                }
                            }
                            else
                            {
                                // Example: two active computers, and a final status of Done. A
                                // Completed finish leaves 1 and Done. A later Failed finish leaves
                                // 0 and Failed, so the node then shows Failed text and the Failed
                                // icon.
                                taskObj = (TDeployObject)taskNode.Tag;
                                taskObj.activeComputersCount--; // one done
                                taskObj.deploymentStatusToBeSet = GetDtStatusToBeSet((DeploymentTaskIconStatus)statusData.iconId,
                                    taskObj.deploymentStatusToBeSet);
                                taskNode.Tag = taskObj; // update tag

                                // The folded status is shown and made the task status only when no
                                // computer is left working. Until then the node keeps its Running
                                // look.
                                if (((TDeployObject)taskNode.Tag).activeComputersCount == 0) // no more computers
                                {
                                    string statusString = GetDeployTaskStatusString(taskObj.deploymentStatusToBeSet);
                                    int iconIndex = (int)GetDeployTaskStatusIcon(taskObj.deploymentStatusToBeSet);
                                    taskNode.Text = String.Format(Resources.IDS_TaskText,
                                        ((TDeployObject)taskNode.Tag).taskTypeString,
                                        ((TDeployObject)taskNode.Tag).taskTimeString,
                                        statusString);
                                    taskNode.ImageIndex = iconIndex;
                                    taskNode.SelectedImageIndex = iconIndex;
                                    taskObj = (TDeployObject)taskNode.Tag;
                                    taskObj.deploymentStatus = taskObj.deploymentStatusToBeSet;
                                    taskNode.Tag = taskObj; // update tag

                                    GFILog.LogInfo("New done status ({0}) received for task {1}",
                                        statusString,
                                        statusData.taskId);
                                }
                            }

                            bool bCompFound = false;
                            foreach (TreeNode compNode in taskNode.Nodes)
                            {
                                // Computers match case-insensitively by name, or by name and a
                                // space. The node text is replaced here, so later lookups depend
                                // on that name prefix surviving.
                                if (compNode.Text.ToUpper() == statusData.compName.ToUpper() || compNode.Text.ToUpper().StartsWith(statusData.compName.ToUpper() + " "))
                                {
                                    bCompFound = true;

                                    // new comp status
                                    string statusString = String.Format("{0} ({1})", statusData.compName.Trim(), statusData.compStatus.Trim());

                                    // add the information
                                    GFILog.LogInfo("New comp status preview. Length: {3} Composed: {0} Comp name: {1} Comp status: {2}",
                                        statusString,
                                        statusData.compName,
                                        statusData.compStatus,
                                        statusData.compName.Length);
                                    compNode.Text = statusString;

                                    if (statusData.iconId == 0) // 0 for compCounter == rescheduled
                                    {
                                        compNode.Tag = CompDeployStatus.Rescheduled;
                                    }
                                    else if (statusData.iconId > 0)	// > 0 for patchCounter == incomplete (for cancel purpose)
                                    {
                                        compNode.Tag = CompDeployStatus.Incomplete;
                                    }

                                    // On failure, every patch whose single status child still
                                    // reads Pending becomes Failed. Patches already Completed keep
                                    // their status.
                                    if (statusData.iconId < 0) // there was an error
                                    {
                                        // also update patch status to failed
                                        for (compCounter = 0; compCounter < compNode.Nodes.Count; compCounter++)
                                        {
                                            if (compNode.Nodes[compCounter].Nodes.Count == 1)
                                            {
                                                if (compNode.Nodes[compCounter].Nodes[0].Text == Resources.IDS_PatchStatus_Pending)
                                                {
                                                    compNode.Nodes[compCounter].Nodes[0].Text = Resources.IDS_PatchStatus_Failed;
                                                    compNode.Nodes[compCounter].Nodes[0].ImageIndex = (int)IconIndices.FailedPatch;
                                                    compNode.Nodes[compCounter].Nodes[0].SelectedImageIndex = (int)IconIndices.FailedPatch;

                                                }
                                            }
                                            else
                                            {
                                                GFILog.LogError("Patch {1} with index ({0}) has no status child node!",
                                                    compCounter,
                                                    compNode.Nodes[compCounter].Text);
                                            }
                                        }
                                    }

                                    taskNode.ExpandAll();
                                    actionCollapseAll.Enabled = true;

                                    GFILog.LogInfo("New status ({0}) added on PC ({1}) for task {2}",
                                        statusData.compStatus,
                                        statusData.compName,
                                        statusData.taskId);

                                    break;
                                }
                            }

                            if (bCompFound == true)
                            {
                                break;
                            }

                            GFILog.LogWarning("Unable to find computer {0} in taks ({1}: {2}) list to update its status.",
                                statusData.compName,
                                statusData.taskId,
                                taskNode.Text);
                            break;
                        }
                        
                        GFILog.LogWarning("DeploymentNewStatus - Status: <{0}> recieved for task {1} which is already finished",
                            statusData.compStatus,
                            statusData.taskId);
                        break;
                    }
                }

                // An id that is not in the tree means the tree is behind the database, so the
                // whole tree is rebuilt from it. This message is not applied again after the
                // reload.
                if (taskFound == false)
                {
                    GFILog.LogWarning("Status received for unknown task: {0}. RELOADING PATCHES FROM DATABASE.",
                        statusData.taskId);
                    LoadOldDeployTasksFromDB();
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Marks the first patches of a computer as Completed, using the patch count in the last
        /// patch-status message. Example: index 2 with three patch nodes completes the first two
        /// and leaves the third. Index 5 with three nodes logs an error and completes all three.
        /// Unlike StatusReport, it scans every task and every computer without stopping.
        /// </summary>
        private void PatchStatusReport()
        {
            GFILog.LogInfo("PSR - Begin");
            TDeployPatchStatus patchStatusData = new TDeployPatchStatus();
            bool bTaskFound;
            TreeNode tnTaskNode = null;
            TDeployObject taskObj;
            int nrPatches;
            int patchIndx;

            lock (deployPatchStatusDataLock)
            {
                patchStatusData.taskId = deployPatchStatusData.taskId;
                patchStatusData.compName = deployPatchStatusData.compName;
                patchStatusData.patchIndex = deployPatchStatusData.patchIndex;

                deployPatchStatusData.bRead = true;
                Monitor.Pulse(deployPatchStatusDataLock);
            }

            try
            {
                GFILog.LogInfo("Patch status data received. ID: {0}, PcName: {1}, Patch index: {2}",
                    patchStatusData.taskId,
                    patchStatusData.compName,
                    patchStatusData.patchIndex);
                
                #region treeviewLookup
                bTaskFound = false;
                foreach (TreeNode n in treeViewDeploy.Nodes)
                {
                    if ( ((TDeployObject)n.Tag).taskId == patchStatusData.taskId )
                    {
                        bTaskFound = true;
                        tnTaskNode = n;

                        // A loaded Incomplete task gets Running text and status here, but its icon
                        // is not changed.
                        if (((TDeployObject)tnTaskNode.Tag).deploymentStatus == DeploymentTaskStatus.Incomplete)
                        {
                            taskObj = (TDeployObject)tnTaskNode.Tag;
                            GFILog.LogInfo("This taks ({0}: {1}) is set to Incomplete because it was loaded from database. We'll set it to running",
                                taskObj.taskId,
                                tnTaskNode.Text);
                            tnTaskNode.Text = String.Format(Resources.IDS_TaskText,
                               taskObj.taskTypeString,
                               taskObj.taskTimeString,
                               Resources.IDS_DStatusRunning);
                            taskObj.deploymentStatus = DeploymentTaskStatus.Running;
                            tnTaskNode.Tag = taskObj; // update tag
                        }

                        foreach (TreeNode cn in tnTaskNode.Nodes)
                        {
                            // Computer nodes are matched case-insensitively by the name, or the
                            // name and a space (the "name (status)" form), as in StatusReport.
                            if (cn.Text.ToUpper() == patchStatusData.compName.ToUpper() || cn.Text.ToUpper().StartsWith(patchStatusData.compName.ToUpper() + " "))
                            {
                                //must consider here, that PSR may be received again
                                //and 'get' tnPatchNameNode as last, but already updated
                                nrPatches = patchStatusData.patchIndex;

                                if (patchStatusData.patchIndex > cn.Nodes.Count)
                                {
                                    GFILog.LogError("Patch index ({0}) is bigger than total available patches ({1})!",
                                        nrPatches,
                                        cn.Nodes.Count);
                                    nrPatches = cn.Nodes.Count;
                                }

                                // Completing from the top every time means a repeated or lower
                                // index only re-marks nodes that are already Completed. Nothing is
                                // ever reset to Pending.
                                for (patchIndx = 0; patchIndx < (nrPatches); patchIndx++)
                                {
                                    if (cn.Nodes[patchIndx].Nodes.Count == 1)
                                    {
                                        cn.Nodes[patchIndx].Nodes[0].Text = Resources.IDS_PatchStatus_Completed;
                                        cn.Nodes[patchIndx].Nodes[0].ImageIndex = (int)IconIndices.CompletedComp;
                                        cn.Nodes[patchIndx].Nodes[0].SelectedImageIndex = (int)IconIndices.CompletedComp;
                                    }
                                    else
                                    {
                                        GFILog.LogError("Patch {1} with index ({0}) has no status child node!",
                                            patchIndx,
                                            cn.Nodes[patchIndx].Text);
                                    }
                                }
                            }
                        }

                    }
                }

                // As in StatusReport, a patch status for an unknown task rebuilds the tree from
                // the database.
                if (bTaskFound == false)
                {
                    GFILog.LogWarning("Patch status received for unknown task: {0}. RELOADING PATCHES FROM DATABASE.",
                        patchStatusData.taskId);
                    LoadOldDeployTasksFromDB();
                }
                #endregion
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Puts a download-errors link node at the top of each task node with the message's id,
        /// replacing a detail-status node that was there. The node has no tag, so computer lookups
        /// and cancel checks skip it. Clicking it sends the user to the downloads page.
        /// </summary>
        private void DownloadErrorsReport()
        {
            GFILog.LogInfo("Begin Download errors");
            TAutoRmdDownloadErros dErrors = new TAutoRmdDownloadErros();

            lock (deployDownloadErrorsLock)
            {
                dErrors.taskID = deployDownloadErrors.taskID;

                deployDownloadErrors.bRead = true;
                Monitor.Pulse(deployDownloadErrorsLock);
            }

            try
            {
                GFILog.LogInfo("Download errors messages received. ID: {0}",
                    dErrors.taskID);

                #region treeviewLookup
                bool bTaskFound = false;
                foreach (TreeNode n in treeViewDeploy.Nodes)
                {
                    // Every task with this id gets the node, because the loop does not stop at the
                    // first match.
                    if (((TDeployObject)n.Tag).taskId == dErrors.taskID)
                    {
                        bTaskFound = true;
                        GFILog.LogInfo("Task found adding download errors node");

                        // The detail-status node is removed first, so the errors node takes index
                        // 0.
                        if (n.FirstNode != null && n.FirstNode.ImageIndex == (int)IconIndices.DeployToCancel)
                        {
                            GFILog.LogInfo("Task detailed status node exits. Remove it.");
                            n.FirstNode.Remove();
                        }

                        TreeNode errLog = new TreeNode(Resources.IDS_DownloadErrros);
                        errLog.ImageIndex = (int)IconIndices.DownloadErrorsInAutoremediationTasks;
                        errLog.SelectedImageIndex = (int)IconIndices.DownloadErrorsInAutoremediationTasks;
                        errLog.ForeColor = Color.Blue;
                        errLog.NodeFont = underlineFont;
                        n.Nodes.Insert(0, errLog);

                        GFILog.LogInfo("Download errors added");
                    }
                }

                if (bTaskFound == false)
                {
                    GFILog.LogWarning("Download errors received for unknown task: {0}. RELOADING PATCHES FROM DATABASE.",
                        dErrors.taskID);
                    LoadOldDeployTasksFromDB();
                }
                #endregion
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Passes the scan session from a no-action message to the scan page with remediation id 0,
        /// since no deployment task exists for it. The tree is not touched.
        /// </summary>
        private void NoActionReport()
        {
            GFILog.LogInfo("Begin No action");
            TDeployNoActionRequired ssNoActionData = new TDeployNoActionRequired();

            lock (deployNoActionRequiredLock)
            {
                ssNoActionData.taskScanSessionID = deployNoActionRequired.taskScanSessionID;

                deployNoActionRequired.bRead = true;
                Monitor.Pulse(deployNoActionRequiredLock);
            }

            try
            {
                NotifySSOpOnAutoremediationId(ssNoActionData.taskScanSessionID, 0);
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Maps a stored patch type to its tree icon. NA, and any type without a case, gives -1.
        /// </summary>
        private static int GetPatchIconFromType(PatchDeployType patchType)
        {
            int patchIconIndx = -1;

            try
            {
                switch (patchType)
                {
                    case PatchDeployType.CustomSoftware:
                        patchIconIndx = (int)IconIndices.PatchNameCustomDep;
                        break;
                    case PatchDeployType.AppUninstall:
                        patchIconIndx = (int)IconIndices.PatchNameCustomUninst;
                        break;
                    case PatchDeployType.PatchInstall:
                    case PatchDeployType.SpInstall:
                        patchIconIndx = (int)IconIndices.PatchNameDepl;
                        break;
                    case PatchDeployType.PatchUninstall:
                    case PatchDeployType.SpUninstall:
                        patchIconIndx = (int)IconIndices.PatchNameUninst;
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return patchIconIndx;
        }

        /// <summary>
        /// Picks an icon from the caption's leading type text. LoadOldDeployTasksFromDB builds
        /// patch captions as GetPatchTypeString followed by the display name. The checks run in the
        /// order shown and the first matching prefix wins. A caption with no known prefix logs a
        /// warning and gives -1, and so does a null caption, through the caught exception.
        /// </summary>
        private static int GetPatchIconFromTypeString(string patchTypeString)
        {
            int patchIconIndx = -1;

            try
            {
                if (patchTypeString.StartsWith(Resources.IDS_PatchT_Custom))
                {
                    patchIconIndx = (int)IconIndices.PatchNameCustomDep;
                }
                else if (patchTypeString.StartsWith(Resources.IDS_PatchT_AppUninst))
                {
                    patchIconIndx = (int)IconIndices.PatchNameCustomUninst;
                }
                else if ((patchTypeString.StartsWith(Resources.IDS_PatchT_PatchUninst)) || (patchTypeString.StartsWith(Resources.IDS_PatchT_SPUninst)))
                {
                    patchIconIndx = (int)IconIndices.PatchNameUninst;
                }
                else if ((patchTypeString.StartsWith(Resources.IDS_PatchT_PatchIns)) || (patchTypeString.StartsWith(Resources.IDS_PatchT_SPInst)))
                {
                    patchIconIndx = (int)IconIndices.PatchNameDepl;
                }
                else
                {
                    GFILog.LogWarning("Failed to find icon for patch: {0}",
                        patchTypeString);
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return patchIconIndx;
        }

        /// <summary>
        /// Completed is kept as it is, since another computer may have completed it. Otherwise an
        /// Incomplete or Rescheduled computer makes the patch Pending, and any other computer
        /// status makes it Failed. iconIndex is changed only when patchStatus is.
        /// </summary>
        private static void UpdatePatchStatusFromCompStatus(CompDeployStatus compStatusCode, ref PatchStatus patchStatus, ref int iconIndex)
        {
            try
            {
                if (patchStatus != PatchStatus.Completed)	// completed colud be because of another comp
                {
                    if (compStatusCode == CompDeployStatus.Incomplete ||
                        compStatusCode == CompDeployStatus.Rescheduled)
                    {
                        patchStatus = PatchStatus.Pending;
                        iconIndex = (int)IconIndices.PendingPatch;
                    }
                    else
                    {
                        patchStatus = PatchStatus.Failed;
                        iconIndex = (int)IconIndices.FailedPatch;
                    }
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Gives the text for a task status, used in task titles. A status without a case gives an
        /// empty string.
        /// </summary>
        private static string GetDeployTaskStatusString(DeploymentTaskStatus dplTaskStatus)
        {
            string statusText = "";

            try
            {
                switch (dplTaskStatus)
                {
                    case DeploymentTaskStatus.Canceled:
                        statusText = Resources.IDS_DStatusCanceled;
                        break;
                    case DeploymentTaskStatus.Canceling:
                        statusText = Resources.IDS_DStatusCanceling;
                        break;
                    case DeploymentTaskStatus.Running:
                        statusText = Resources.IDS_DStatusRunning;
                        break;
                    case DeploymentTaskStatus.Done:
                        statusText = Resources.IDS_DStatusDone;
                        break;
                    case DeploymentTaskStatus.DoneWithErrors:
                        statusText = Resources.IDS_DStatusDoneErrors;
                        break;
                    case DeploymentTaskStatus.Scheduled:
                        statusText = Resources.IDS_DStatusScheduled;
                        break;
                    case DeploymentTaskStatus.Failed:
                        statusText = Resources.IDS_DStatusFailed;
                        break;
                    case DeploymentTaskStatus.Incomplete:
                        statusText = Resources.IDS_DStatusIncomplete;
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return statusText;
        }

        /// <summary>
        /// Gives the icon for a task status when a task finishes in StatusReport. Canceling shares
        /// the Scheduled icon. Incomplete, and any status without a case, keep the Done default.
        /// </summary>
        private static IconIndices GetDeployTaskStatusIcon(DeploymentTaskStatus dplTaskStatus)
        {
            IconIndices iconInd = IconIndices.Done;

            try
            {
                switch (dplTaskStatus)
                {
                    case DeploymentTaskStatus.Canceled:
                        iconInd = IconIndices.DeploymentCancel;
                        break;
                    case DeploymentTaskStatus.Canceling:
                        iconInd = IconIndices.Scheduled;
                        break;
                    case DeploymentTaskStatus.Running:
                        iconInd = IconIndices.Deploying;
                        break;
                    case DeploymentTaskStatus.Done:
                        iconInd = IconIndices.Done;
                        break;
                    case DeploymentTaskStatus.DoneWithErrors:
                        iconInd = IconIndices.DoneWithErrors;
                        break;
                    case DeploymentTaskStatus.Scheduled:
                        iconInd = IconIndices.Scheduled;
                        break;
                    case DeploymentTaskStatus.Failed:
                        iconInd = IconIndices.Failed;
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return iconInd;
        }

        /// <summary>
        /// Folds one computer's stored status into a task status during the database load.
        /// CompletedErrors only lowers Done to DoneWithErrors. Failed and TimedOut give Failed.
        /// Incomplete and Rescheduled give Incomplete. Anything else leaves the status unchanged.
        /// The last Failed or Incomplete computer wins: Done, then Failed, then Rescheduled ends as
        /// Incomplete.
        /// </summary>
        private static DeploymentTaskStatus UpdateDeployTaskStatus(CompDeployStatus compStatusCode, DeploymentTaskStatus dplTaskStatus)
        {
            try
            {
                switch (compStatusCode)
                {
                    case CompDeployStatus.CompletedErrors:
                        if (dplTaskStatus == DeploymentTaskStatus.Done)
                        {
                            dplTaskStatus = DeploymentTaskStatus.DoneWithErrors;
                        }
                        break;
                    case CompDeployStatus.Failed:
                    case CompDeployStatus.TimedOut:
                        dplTaskStatus = DeploymentTaskStatus.Failed;
                        break;
                    case CompDeployStatus.Incomplete:
                    case CompDeployStatus.Rescheduled:
                        dplTaskStatus = DeploymentTaskStatus.Incomplete;
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return dplTaskStatus;
        }

        /// <summary>
        /// Gives the leading caption text for a stored patch type. It must stay in step with the
        /// prefixes that GetPatchIconFromTypeString tests. NA is logged and still mapped.
        /// </summary>
        private static string GetPatchTypeString(PatchDeployType patchType)
        {
            string patchTypeString = "";

            try
            {
                switch (patchType)
                {
                    case PatchDeployType.NA:
                        GFILog.LogWarning("Patch type is NA it should never get here.");
                        patchTypeString = Resources.IDS_PatchT_NA;
                        break;
                    case PatchDeployType.PatchInstall:
                        patchTypeString = Resources.IDS_PatchT_PatchIns;
                        break;
                    case PatchDeployType.SpInstall:
                        patchTypeString = Resources.IDS_PatchT_SPInst;
                        break;
                    case PatchDeployType.AppUninstall:
                        patchTypeString = Resources.IDS_PatchT_AppUninst;
                        break;
                    case PatchDeployType.CustomSoftware:
                        patchTypeString = Resources.IDS_PatchT_Custom;
                        break;
                    case PatchDeployType.PatchUninstall:
                        patchTypeString = Resources.IDS_PatchT_PatchUninst;
                        break;
                    case PatchDeployType.SpUninstall:
                        patchTypeString = Resources.IDS_PatchT_SPUninst;
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return patchTypeString;
        }

        /// <summary>
        /// Gives the text for a patch status. StatusReport compares node text against these same
        /// resources to find Pending patches, so status nodes must hold exactly these strings.
        /// </summary>
        private static string GetPatchStatusString(PatchStatus patchStatus)
        {
            string statusText = "";

            try
            {
                switch (patchStatus)
                {
                    case PatchStatus.Pending:
                        statusText = Resources.IDS_PatchStatus_Pending;
                        break;
                    case PatchStatus.Completed:
                        statusText = Resources.IDS_PatchStatus_Completed;
                        break;
                    case PatchStatus.Failed:
                        statusText = Resources.IDS_PatchStatus_Failed;
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return statusText;
        }

        /// <summary>
        /// Gives the text shown in brackets after a loaded computer's name. An empty error message
        /// picks the wording without detail, and Failed with no message uses the unknown-error
        /// text. A status without a case gives an empty string, so the node reads "name ()".
        /// </summary>
        private static string GetCompStatusString(CompDeployStatus status, string errorMsg)
        {
            string statusMsg = "";

            try
            {
                switch (status)
                {
                    case CompDeployStatus.Completed:
                        statusMsg = Resources.IDS_CompStatus_Done;
                        break;
                    case CompDeployStatus.CompletedErrors:
                        if (errorMsg == "")
                        {
                            statusMsg = Resources.IDS_CompStatus_DoneErr;
                        }
                        else
                        {
                            statusMsg = String.Format(Resources.IDS_CompStatus_DoneErrDetail, errorMsg);
                        }
                        break;
                    case CompDeployStatus.Failed:
                        if (errorMsg == "")
                        {
                            statusMsg = String.Format(Resources.IDS_CompStatus_Failed, Resources.IDS_UnknownError);
                        }
                        else
                        {
                            statusMsg = String.Format(Resources.IDS_CompStatus_Failed, errorMsg);
                        }
                        break;
                    case CompDeployStatus.TimedOut:
                        statusMsg = Resources.IDS_CompStatus_Timeout;
                        break;
                    case CompDeployStatus.Rescheduled:
                        statusMsg = Resources.IDS_CompStatus_Rescheduled;
                        break;
                    case CompDeployStatus.Incomplete:
                        if (errorMsg == "")
                        {
                            statusMsg = Resources.IDS_CompStatus_IncompleteNoError;
                        }
                        else
                        {
                            statusMsg = String.Format(Resources.IDS_CompStatus_Incomplete, errorMsg);
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return statusMsg;
        }

        /// <summary>
        /// Gives the display name of a task type. UpdateActions also searches task titles for the
        /// auto-remediation name to allow the go-to-scan action, so those titles must contain it.
        /// </summary>
        private static string GetDeploymentTaskString(DeploymentTaskType taskType)
        {
            string taskString = "";

            try
            {
                switch (taskType)
                {
                    case DeploymentTaskType.PatchesInstall:
                        taskString = Resources.IDS_PatchesInstall;
                        break;
                    case DeploymentTaskType.PatchesUninstall:
                        taskString = Resources.IDS_PatchesUninstall;
                        break;
                    case DeploymentTaskType.SpsInstall:
                        taskString = Resources.IDS_SpsInstall;
                        break;
                    case DeploymentTaskType.SpsUninstall:
                        taskString = Resources.IDS_SpsUninstall;
                        break;
                    case DeploymentTaskType.CustomSoftware:
                        taskString = Resources.IDS_CustomSoftware;
                        break;
                    case DeploymentTaskType.ApplicationsUninstall:
                        taskString = Resources.IDS_ApplicationsUninstall;
                        break;
                    case DeploymentTaskType.Autoremediation:
                        taskString = Resources.IDS_AutoRemediation;
                        break;
                    case DeploymentTaskType.NonMsPatches:
                        taskString = Resources.IDS_NonMsPatches;
                        break;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return taskString;
        }
        
        /// <summary>
        /// Turns a compact yyyyMMddHHmmss string into date text in the local format. A string
        /// shorter than 14 characters throws in Substring and comes back unchanged. One with
        /// impossible values, such as month 13, fails ParseExact and comes back in the yyyy/MM/dd,
        /// HH:mm:ss form built first, because timeFormated has already been replaced.
        /// </summary>
        private static string FormatTimeString(string timeOrig)
        {
            string timeFormated = timeOrig;
            try
            {
                timeFormated = String.Format("{0}/{1}/{2}, {3}:{4}:{5}",
                    timeOrig.Substring(0, 4),
                    timeOrig.Substring(4, 2),
                    timeOrig.Substring(6, 2),
                    timeOrig.Substring(8, 2),
                    timeOrig.Substring(10, 2),
                    timeOrig.Substring(12, 2));
                // The string is built with "/" and ":", so it is parsed with the invariant culture's
                // separators and shown in the current culture.
                DateTime parsedTime = DateTime.ParseExact(timeFormated, "yyyy/MM/dd, HH:mm:ss", System.Globalization.CultureInfo.InvariantCulture);
                timeFormated = parsedTime.ToString();
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return timeFormated;
        }

        /// <summary>
        /// Cuts a decoded fixed-size buffer at its first NUL. Example: "PC01\0\0\0" gives "PC01",
        /// and an all-NUL buffer gives "". With no NUL, IndexOf returns -1, Substring throws, and
        /// the input comes back whole. A null input comes back null after the logged exception.
        /// </summary>
        private static String FixStringFromEncoder(string stringToBeFixed)
        {
            string stringFixed = stringToBeFixed;
            try
            {
                int indxEnd = stringToBeFixed.IndexOf('\0');
                stringFixed = stringToBeFixed.Substring(0, indxEnd);
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return stringFixed;
        }

        /// <summary>
        /// Folds a finished computer's live outcome into the final task status. Completed sets Done
        /// unless the status is already Failed or DoneWithErrors. CompletedWithErrors lowers only
        /// Done. Failed and TimedOut always give Failed. Example: Done, then CompletedWithErrors
        /// gives DoneWithErrors; a later Completed keeps it; TimedOut then gives Failed, which no
        /// later value undoes.
        /// </summary>
        private static DeploymentTaskStatus GetDtStatusToBeSet(DeploymentTaskIconStatus dtIconStatus, DeploymentTaskStatus dTaskStatusToBeSet)
        {
            switch (dtIconStatus)
            {
                case DeploymentTaskIconStatus.Completed:
                    if ((dTaskStatusToBeSet != DeploymentTaskStatus.Failed) &&
                        (dTaskStatusToBeSet != DeploymentTaskStatus.DoneWithErrors))
                    {
                        dTaskStatusToBeSet = DeploymentTaskStatus.Done;
                    }
                    break;
                case DeploymentTaskIconStatus.CompletedWithErrors:
                    if (dTaskStatusToBeSet == DeploymentTaskStatus.Done)
                    {
                        dTaskStatusToBeSet = DeploymentTaskStatus.DoneWithErrors;
                    }
                    break;
                case DeploymentTaskIconStatus.TimedOut:
                case DeploymentTaskIconStatus.Failed:
                    dTaskStatusToBeSet = DeploymentTaskStatus.Failed;
                    break;
            }

            return dTaskStatusToBeSet;
        }

        /// <summary>
        /// Reads a link setting from the COM configuration object and opens it through the shell,
        /// so the system's default handler shows it. Any failure, including an empty setting, is
        /// only logged.
        /// </summary>
        private static void LearnMoreAboutFullEdition()
        {
            try
            {
                System.Diagnostics.Process p = new System.Diagnostics.Process();
                CRMIMODULELib.InternalConfig config = new CRMIMODULELib.InternalConfigClass();
                string s;
                config.GetUpdateOption("LearnAboutFullEditionLink", out s);

                p.StartInfo.FileName = s;
                p.StartInfo.UseShellExecute = true;
                p.Start();
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Sends a link request for every task node that has a scan session, so the scan page can
        /// tie scans to their remediation tasks. Tasks with session 0 are skipped.
        /// </summary>
        private void ParseForAutoremediationNotifications()
        {
            try
            {
                TDeployObject taskObj;
                foreach (TreeNode node in treeViewDeploy.Nodes)
                {
                    taskObj = (TDeployObject)node.Tag;
                    if (taskObj.scanSessionId != 0)
                    {
                        NotifySSOpOnAutoremediationId(taskObj.scanSessionId, taskObj.taskId);
                    }
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Marks the selected task for cancelling, after some checks and a confirmation. Nothing is
        /// stopped here: the node becomes Canceling, and the cancel takes effect when the
        /// deployment process asks with a CancelTask message and IsTaskCaceling answers true.
        /// Scheduled, Incomplete and Failed tasks go straight to the question. Running tasks reach
        /// it only when some computer is Rescheduled and none is Incomplete.
        /// </summary>
        private void CancelSelected()
        {
            try
            {
                TreeNode selectedNode = treeViewDeploy.SelectedNode;

                if (selectedNode == null)
                {
                    GFILog.LogInfo("No node selected. Display message.");
                    MessageBox.Show(Resources.IDS_NoSelTask, ConstansID.DialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    
                    return;
                }

                // Any child node may be selected. Walking up to level 0 finds its task, and the
                // selection moves there so the user sees which task the question refers to.
                while (selectedNode.Level != 0)
                {
                    selectedNode = selectedNode.Parent;
                }
                treeViewDeploy.SelectedNode = selectedNode;

                TDeployObject taskObj;
                if (selectedNode.Tag != null)
                {
                    taskObj = (TDeployObject)selectedNode.Tag;
                }
                else
                {
                    GFILog.LogError("Tag object for task {0} is null!",
                        selectedNode.Text);
                    return;
                }

                // Finished, cancelled and cancelling tasks are refused with a message. The checks
                // for a running task come next.
                if (taskObj.deploymentStatus == DeploymentTaskStatus.Done ||
                    taskObj.deploymentStatus == DeploymentTaskStatus.DoneWithErrors)
                {
                    GFILog.LogInfo("Deployment: {0}  on task {1} already finished. Display message.",
                        selectedNode.Text,
                        taskObj.taskId);

                    MessageBox.Show(Resources.IDS_AlCanFin, ConstansID.DialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                    return;
                }
                else if (taskObj.deploymentStatus == DeploymentTaskStatus.Canceled ||
                    taskObj.deploymentStatus == DeploymentTaskStatus.Canceling)
                {
                    GFILog.LogInfo("Deployment: {0}  on task {1} already canceled. Display message.",
                        selectedNode.Text,
                        taskObj.taskId);

                    MessageBox.Show(Resources.IDS_AlCan, ConstansID.DialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                    return;
                }
                else if (taskObj.deploymentStatus == DeploymentTaskStatus.Running)
                {
                    bool bAtLeastOneRescheduled;
                    bool bAtLeastOneIncomplete;
                    // Example: computers tagged Rescheduled and Completed let the question
                    // through. A single Incomplete computer blocks it with the already-deploying
                    // message.
                    GetRescheduledAndIncompleteForTask(selectedNode, out bAtLeastOneRescheduled, out bAtLeastOneIncomplete);

                    if ( (bAtLeastOneRescheduled == true) && (bAtLeastOneIncomplete == false) )
                    {
                        //do nothing - maybe patch scan is on between
                    }
                    else
                    {
                        GFILog.LogInfo("Deployment: {0}  on task {1} is already deploying. Display message.",
                            selectedNode.Text,
                            taskObj.taskId);

                        MessageBox.Show(Resources.IDS_AlDeploying, ConstansID.DialogCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);

                        return;
                    }
                }

                DialogResult diagRes = MessageBox.Show(
                    String.Format(Resources.IDS_MsgCancelAskIfSure, taskObj.taskTypeString, taskObj.taskTimeString),
                    ConstansID.DialogCaption,
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question
                );
                // Any answer other than Yes leaves the task untouched.
                if (diagRes != DialogResult.Yes)
                {
                    GFILog.LogInfo("Cancellation for deployment {0}  on task {1} has been aborted.",
                        selectedNode.Text,
                        taskObj.taskId);
                    return;
                }

                taskObj.deploymentStatus = DeploymentTaskStatus.Canceling;
                selectedNode.Tag = taskObj;
                
                selectedNode.Text = String.Format(Resources.IDS_TaskText,
                   taskObj.taskTypeString,
                   taskObj.taskTimeString,
                   Resources.IDS_DStatusCanceling);

                // Disabled at once for the marked task. The next UpdateActions decides again from
                // the node text.
                actionCancelSelected.Enabled = false;

                GFILog.LogInfo("Action confirmed, Task {0} is marked for canceling and its text was changed to: {1}",
                            taskObj.taskId, selectedNode.Text);

                treeViewDeploy.Update();
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Sets which action links are enabled, from the current selection and tree. Expand and
        /// collapse follow the selected node's expanded state, and expand-all and collapse-all need
        /// at least one task. Cancel and go-to-scan read the selected task's title text rather than
        /// its tag. The tree's context menu copies these states when it opens.
        /// </summary>
        private void UpdateActions()
        {
            try
            {
                #region act_collapse
                if (treeViewDeploy.SelectedNode != null && treeViewDeploy.SelectedNode.Nodes != null && treeViewDeploy.SelectedNode.Nodes.Count > 0)
                {
                    TreeNode tn = treeViewDeploy.SelectedNode;
                    
                    if (tn.GetNodeCount(false) == 0)
                    {
                        actionExpand.Enabled = false;
                        actionCollapse.Enabled = false;
                    }
                    else if (tn.IsExpanded == true)
                    {
                        actionCollapse.Enabled = true;
                        actionExpand.Enabled = false;
                    }
                    else
                    {
                        actionCollapse.Enabled = false;
                        actionExpand.Enabled = true;
                    }

                }
                else
                {
                    actionCollapse.Enabled = false;
                    actionExpand.Enabled = false;
                }
                #endregion

                #region act_coll_all
                if (treeViewDeploy.Nodes != null && treeViewDeploy.Nodes.Count > 0)
                {
                    actionExpandAll.Enabled = true;
                    actionCollapseAll.Enabled = true;
                }
                else
                {
                    actionExpandAll.Enabled = false;
                    actionCollapseAll.Enabled = false;
                }
                #endregion

                #region cancel
                if (treeViewDeploy.SelectedNode != null)
                {
                    TreeNode tnTask = treeViewDeploy.SelectedNode;

                    while (tnTask.Level > 0)
                    {
                        tnTask = tnTask.Parent;
                    }

                    // The status is read from the title text, so these resource strings must stay
                    // distinct within task titles. A Scheduled title allows cancel. A Running or
                    // Incomplete title allows it only with at least one Rescheduled computer and
                    // no Incomplete one.
                    if (tnTask.Text.Contains(Resources.IDS_DStatusScheduled))
                    {
                        actionCancelSelected.Enabled = true;
                    }
                    else if (tnTask.Text.Contains(Resources.IDS_DStatusRunning) ||
                        tnTask.Text.Contains(Resources.IDS_DStatusIncomplete))
                    {
                        bool bAtLeastOneRescheduled;
                        bool bAtLeastOneIncomplete;
                        GetRescheduledAndIncompleteForTask(tnTask, out bAtLeastOneRescheduled, out bAtLeastOneIncomplete);

                        if ( (bAtLeastOneRescheduled == true) && (bAtLeastOneIncomplete == false) )
                        {
                            // enable
                            actionCancelSelected.Enabled = true;
                        }
                        else
                        {
                            // disable
                            actionCancelSelected.Enabled = false;
                        }
                    }
                    else
                    {
                        actionCancelSelected.Enabled = false;
                    }

                    // Go-to-scan is offered only for titles containing the auto-remediation task
                    // name, the only tasks that keep a scan session.
                    if (tnTask.Text.Contains(Resources.IDS_AutoRemediation))
                    {
                        actionGoToScheduledScan.Enabled = true;
                    }
                    else
                    {
                        actionGoToScheduledScan.Enabled = false;
                    }
                }
                else
                {
                    actionCancelSelected.Enabled = false;
                    actionGoToScheduledScan.Enabled = false;
                }
                #endregion
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        /// <summary>
        /// Asks the framework to open another module by id. It passes an XML text built from this
        /// module's name and that id, with the fixed "NOT_USED" text as the method.
        /// </summary>
        private void ModuleComm(string modCommID)
        {
            // creat sending string
            string sendingText = string.Format(ConstansID.MOD_COMM_XML, ConstansID.MODULE_NAME, modCommID);
            
            // send
            Framework.SendRequest(ConstansID.MODULE_ID, modCommID, "NOT_USED", true, sendingText);
        }

        /// <summary>
        /// Scans only the task's direct children, and skips untagged ones such as the detail and
        /// download-errors nodes. The scan stops at the first Incomplete computer, so
        /// atLeastOneRescheduled can miss later computers. Callers only test "rescheduled and not
        /// incomplete", which that early stop does not change.
        /// </summary>
        private static void GetRescheduledAndIncompleteForTask(TreeNode tnTaskNode, out bool atLeastOneRescheduled, out bool atLeastOneIncomplete)
        {
            atLeastOneRescheduled = false;
            atLeastOneIncomplete = false;
            try
            {
                foreach (TreeNode tn in tnTaskNode.Nodes)
                {
                    if (tn.Tag != null)
                    {
                        if ((CompDeployStatus)tn.Tag == CompDeployStatus.Incomplete)
                        {
                            atLeastOneIncomplete = true;
                            break;
                        }
                        else if ((CompDeployStatus)tn.Tag == CompDeployStatus.Rescheduled)
                        {
                            atLeastOneRescheduled = true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Runs on the UI thread through Invoke when the pipe asks about a task. For a task marked
        /// Canceling it returns true and completes the cancel in the tree: the task becomes
        /// Canceled with its icon, and each Rescheduled computer is relabelled and its patches
        /// marked Failed. Any other status, or an unknown id, returns false and leaves the tree
        /// unchanged.
        /// </summary>
        private bool IsTaskCaceling(int qTaskID)
        {
            bool bCancel = false;
            
            try
            {
                foreach (TreeNode tNode in treeViewDeploy.Nodes)
                {
                    TDeployObject taskObj = (TDeployObject)tNode.Tag;

                    if (taskObj.taskId == qTaskID)
                    {
                        if (taskObj.deploymentStatus == DeploymentTaskStatus.Canceling)
                        {
                            GFILog.LogInfo("Questioned task {0} found marked for canceling. Modifying state",
                                qTaskID);
                            tNode.ImageIndex = (int)IconIndices.DeploymentCancel;
                            tNode.SelectedImageIndex = (int)IconIndices.DeploymentCancel;

                            tNode.Text = String.Format(Resources.IDS_TaskText,
                               taskObj.taskTypeString,
                               taskObj.taskTimeString,
                               Resources.IDS_DStatusCanceled);

                            taskObj.deploymentStatus = DeploymentTaskStatus.Canceled;
                            tNode.Tag = taskObj;

                            foreach (TreeNode cNode in tNode.Nodes)
                            {
                                // Only Rescheduled computers are rewritten. Each one becomes
                                // CompletedErrors with its patches Failed, while other computers
                                // keep their status. Children without a Tag are not computers.
                                if (cNode.Tag != null && (CompDeployStatus)cNode.Tag == CompDeployStatus.Rescheduled)
                                {
                                    // not so pretty...
                                    int x = cNode.Text.IndexOf('(');
                                    // Strips an old " (status)" suffix from the computer name.
                                    // Example: "PC01 (Rescheduled)" has '(' at index 5, and
                                    // Remove(4) leaves "PC01". A '(' at index 0 is left alone.
                                    if (x > 0)
                                    {
                                        cNode.Text = cNode.Text.Remove(x - 1);
                                    }
                                    string statusString = String.Format("{0} ({1})", cNode.Text,
                                        String.Format(Resources.IDS_CompStatus_Incomplete, Resources.IDS_DStatusCanceled));
                                    GFILog.LogInfo("New comp status preview. Composed: {0} Comp name: {1}",
                                        statusString,
                                        cNode.Text);
                                    cNode.Text = statusString;
                                    // CompletedErrors takes the computer out of the Rescheduled
                                    // and Incomplete checks that later cancel decisions use.
                                    cNode.Tag = CompDeployStatus.CompletedErrors;

                                    for (int i = 0; i < cNode.Nodes.Count; i++)
                                    {
                                        if (cNode.Nodes[i].Nodes.Count == 1)
                                        {
                                            cNode.Nodes[i].Nodes[0].Text = Resources.IDS_PatchStatus_Failed;
                                            cNode.Nodes[i].Nodes[0].ImageIndex = (int)IconIndices.FailedPatch;
                                            cNode.Nodes[i].Nodes[0].SelectedImageIndex = (int)IconIndices.FailedPatch;
                                        }
                                        else
                                        {
                                            GFILog.LogError("Patch {1} with index ({0}) has no status child node!",
                                                i,
                                                cNode.Nodes[i].Text);
                                        }
                                    }
                                }
                            }

                            treeViewDeploy.Update();

                            bCancel = true;
                            break;
                        }
                        // The first task with the id ends the search, whether or not it was
                        // cancelling.
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }

            return bCancel;
        }

        /// <summary>
        /// Rebuilds the tree from the database. Each row names a task, a computer, a patch and
        /// their statuses. A task's first row creates its node, a computer's first row creates that
        /// computer, and every row adds one patch with one status child. The task status starts as
        /// Done and folds in each computer. The final status to be set counts only finished
        /// computers, while Incomplete and Rescheduled ones raise activeComputersCount for
        /// StatusReport to count down.
        /// </summary>
        private void LoadOldDeployTasksFromDB()
        {
            int deploymentsLoaded = 0;
            int expandableDeployments = 0;
            try
            {
                // The tree is cleared first, so an exception leaves a partly built tree. The catch
                // only logs the counts reached.
                treeViewDeploy.Nodes.Clear();

                GenericDbConnection conn = new GenericDbConnection();
                conn.Connect();
                DataSet ds;
                int tasksCount;
                CRMIMODULELib.MSPatchDeploymentClass deploymentOptions = new CRMIMODULELib.MSPatchDeploymentClass();
                string tasksCountS;
                // The number of deployments to load comes from a stored option. A non-numeric
                // value throws in the conversion, and the tree stays empty.
                deploymentOptions.GetOption("NumberOfDeploymentsToLoad", out tasksCountS);
                tasksCount = Convert.ToInt32(tasksCountS);

                // The count fills the stored query's placeholder and limits how many deployments
                // come back.
                string strQuery = string.Format(ConstansID.IDS_QRY_LoadOld, tasksCount);

                ds = conn.GetDataSet(strQuery);
                conn.Close();

                DataTable dtStatusInfo = ds.Tables[0];

                foreach (DataRow dr in dtStatusInfo.Rows)
                {
                    int taskID = Convert.ToInt32(dr["TaskID"].ToString());
                    bool bNewTask = true;
                    TreeNode tnTaskNode = null;
                    // The search starts from the last node, which is where this load appends the
                    // newest task, so consecutive rows of one task are found on the first check.
                    for (int i = treeViewDeploy.Nodes.Count - 1; i >= 0; i--)
                    {
                        TreeNode n = treeViewDeploy.Nodes[i];
                        if (((TDeployObject)n.Tag).taskId == taskID)
                        {
                            tnTaskNode = n;
                            bNewTask = false;
                            break;
                        }
                    }
                    if (bNewTask == true)
                    {
                        // Counts task nodes created, not rows.
                        deploymentsLoaded++;
                        TDeployObject taskObj = new TDeployObject();
                        taskObj.taskId = taskID;
                        // Only computers still Incomplete or Rescheduled are counted as active,
                        // as each is added below.
                        taskObj.activeComputersCount = 0;
                        taskObj.deploymentStatus = DeploymentTaskStatus.Done; // to be updated according to comp (see below)
                        taskObj.deploymentStatusToBeSet = DeploymentTaskStatus.Done; // to be updated according to comp (see below)
                        taskObj.taskTypeString = GetDeploymentTaskString((DeploymentTaskType)Convert.ToInt32(dr["Type"].ToString()));
                        // Loaded times are shown exactly as stored, without passing through
                        // FormatTimeString.
                        taskObj.taskTimeString = dr["DateStarted"].ToString();
                       
                        // A session is kept only for auto-remediation rows. An empty one is logged
                        // and stored as 0, so no link is sent for that task.
                        if (Convert.ToInt32(dr["Type"].ToString()) == (int)DeploymentTaskType.Autoremediation)
                        {
                            if (dr["Session"].ToString() != "")
                            {
                                taskObj.scanSessionId = Convert.ToInt32(dr["Session"].ToString());
                            }
                            else
                            {
                                GFILog.LogWarning("There is a missing scan session for auto remediation deployment {0}",
                                    taskID);
                                taskObj.scanSessionId = 0;
                            }
                        }
                        else
                        {
                            taskObj.scanSessionId = 0;
                        }

                        string compName = dr["Target"].ToString();

                        tnTaskNode = new TreeNode(String.Format(Resources.IDS_TaskText,
                            taskObj.taskTypeString,
                            taskObj.taskTimeString,
                            Resources.IDS_DStatusDone));
                        // A row with no Target makes a Failed task with no children. It counts as
                        // loaded but not as expandable.
                        if (compName == "")
                        {
                            // add the task...
                            tnTaskNode.Text = String.Format(Resources.IDS_TaskText,
                            taskObj.taskTypeString,
                            taskObj.taskTimeString,
                            Resources.IDS_DStatusFailed);
                            tnTaskNode.ImageIndex = (int)IconIndices.Failed;
                            tnTaskNode.SelectedImageIndex = (int)IconIndices.Failed;
                            taskObj.deploymentStatus = DeploymentTaskStatus.Failed;
                            taskObj.activeComputersCount = 0; // no active computer
                            tnTaskNode.Tag = taskObj;
                            treeViewDeploy.Nodes.Add(tnTaskNode);
                        }
                        else
                        {
                            // A loaded task with at least one computer can be expanded.
                            expandableDeployments++;
                            tnTaskNode.Tag = taskObj;
                            tnTaskNode.ImageIndex = (int)IconIndices.Done;
                            tnTaskNode.SelectedImageIndex = (int)IconIndices.Done;
                            treeViewDeploy.Nodes.Add(tnTaskNode);

                            DeploymentsScheduledType dSchedType = (DeploymentsScheduledType)Convert.ToInt32(dr["Scheduled"].ToString());
                            // A task stored with download errors gets the same untagged link node,
                            // at index 0, that DownloadErrorsReport inserts for live messages.
                            if (dSchedType == DeploymentsScheduledType.AutoRemediationWithDownloadErrors)
                            {
                                TreeNode errLog = new TreeNode(Resources.IDS_DownloadErrros);
                                errLog.ImageIndex = (int)IconIndices.DownloadErrorsInAutoremediationTasks;
                                errLog.SelectedImageIndex = (int)IconIndices.DownloadErrorsInAutoremediationTasks;
                                errLog.ForeColor = Color.Blue;
                                errLog.NodeFont = underlineFont;
                                tnTaskNode.Nodes.Insert(0, errLog);
                            }

                            // the first computer should be added as well
                            CompDeployStatus dCompStatus = (CompDeployStatus)Convert.ToInt32(dr["Completed"].ToString());
                            string compStatusString = GetCompStatusString(dCompStatus, dr["Error"].ToString());
                            // A finished computer folds into the final status that live results complete.
                            if (dCompStatus == CompDeployStatus.Incomplete || dCompStatus == CompDeployStatus.Rescheduled)
                            {
                                taskObj.activeComputersCount++;
                            }
                            else
                            {
                                taskObj.deploymentStatusToBeSet = UpdateDeployTaskStatus(dCompStatus, taskObj.deploymentStatusToBeSet);
                            }
                            tnTaskNode.Tag = taskObj;

                            // add comp name
                            TreeNode cNode = new TreeNode(String.Format("{0} ({1})",
                                compName,
                                compStatusString));
                            cNode.Tag = dCompStatus; // to be updated below
                            cNode.ImageIndex = (int)IconIndices.Computer;
                            cNode.SelectedImageIndex = (int)IconIndices.Computer;
                            tnTaskNode.Nodes.Add(cNode);

                            // update task tag
                            // This computer's status folds into the task status. The text and icon
                            // change only when the status changes, and Incomplete reuses the
                            // Deploying icon.
                            DeploymentTaskStatus deployTaskStatus = UpdateDeployTaskStatus(dCompStatus, taskObj.deploymentStatus);
                            if (deployTaskStatus != taskObj.deploymentStatus)
                            {
                                // status needs to be updated
                                taskObj.deploymentStatus = deployTaskStatus;
                                tnTaskNode.Tag = taskObj;
                                tnTaskNode.Text = String.Format(Resources.IDS_TaskText,
                                    taskObj.taskTypeString,
                                    taskObj.taskTimeString,
                                    GetDeployTaskStatusString(deployTaskStatus));
                                if (deployTaskStatus == DeploymentTaskStatus.DoneWithErrors)
                                {
                                    tnTaskNode.ImageIndex = (int)IconIndices.DoneWithErrors;
                                    tnTaskNode.SelectedImageIndex = (int)IconIndices.DoneWithErrors;
                                }
                                else if (deployTaskStatus == DeploymentTaskStatus.Failed)
                                {
                                    tnTaskNode.ImageIndex = (int)IconIndices.Failed;
                                    tnTaskNode.SelectedImageIndex = (int)IconIndices.Failed;
                                }
                                else if (deployTaskStatus == DeploymentTaskStatus.Incomplete)
                                {
                                    tnTaskNode.ImageIndex = (int)IconIndices.Deploying;
                                    tnTaskNode.SelectedImageIndex = (int)IconIndices.Deploying;
                                }
                            }

                            // add patch name
                            PatchDeployType pType = (PatchDeployType)Convert.ToInt32(dr["PatchType"].ToString());
                            // The caption is the type text followed by the display name, which is
                            // the prefix form that GetPatchIconFromTypeString tests.
                            string patchTypeString = GetPatchTypeString(pType);
                            patchTypeString += dr["DisplayName"].ToString();
                            TreeNode pNode = new TreeNode(patchTypeString);
                            
                            int patchIconIndx = GetPatchIconFromType(pType);
                            pNode.ImageIndex = patchIconIndx; // icon indx for patch
                            pNode.SelectedImageIndex = patchIconIndx; 
                            cNode.Nodes.Add(pNode);

                            // status
                            PatchStatus pStatus = (PatchStatus)Convert.ToInt32(dr["DeploymentDetailCompleted"].ToString());
                            // The icon starts as CompletedComp and changes only if
                            // UpdatePatchStatusFromCompStatus changes the status. Example: a
                            // stored Pending patch on an Incomplete computer stays Pending with
                            // the Pending icon, while a stored Failed patch on a Completed
                            // computer becomes Failed.
                            patchIconIndx = (int)IconIndices.CompletedComp;
                            UpdatePatchStatusFromCompStatus(dCompStatus, ref pStatus, ref patchIconIndx);
                            string statusString = GetPatchStatusString(pStatus);
                            TreeNode sNode = new TreeNode(statusString);
                            sNode.ImageIndex = patchIconIndx; // == CompletedComp on True, FailedPatch on False
                            sNode.SelectedImageIndex = patchIconIndx; // .CompletedComp or .FailedPatch
                            pNode.Nodes.Add(sNode);
                        }
                    }
                    else
                    {
                        // to update task (depending on pstatus)
                        CompDeployStatus dCompStatus = (CompDeployStatus)Convert.ToInt32(dr["Completed"].ToString());
                        // see if task exists

                        string compName = dr["Target"].ToString();
                        
                        TreeNode tnCompNode = null;
                        bool bNewComp = true;
                        
                        // Computers of a known task match by name, or by name and a space,
                        // case-sensitively, and the last match wins.
                        foreach (TreeNode tNode in tnTaskNode.Nodes)
                        {
                            if (tNode.Text == compName || tNode.Text.StartsWith(compName + " "))
                            {
                                bNewComp = false;
                                tnCompNode = tNode;
                            }
                        }

                        // A new computer on a known task is counted and folded in exactly as the
                        // first computer of a new task is.
                        if (bNewComp == true)
                        {
                            string compStatusString = GetCompStatusString(dCompStatus, dr["Error"].ToString());

                            // add comp name
                            tnCompNode = new TreeNode(String.Format("{0} ({1})",
                                compName,
                                compStatusString));
                            tnCompNode.ImageIndex = (int)IconIndices.Computer;
                            tnCompNode.SelectedImageIndex = (int)IconIndices.Computer;
                            tnCompNode.Tag = dCompStatus; // add: update later
                            tnTaskNode.Nodes.Add(tnCompNode);
                            
                            // task tag update
                            TDeployObject taskObj = (TDeployObject)tnTaskNode.Tag;
                            if (dCompStatus == CompDeployStatus.Incomplete || dCompStatus == CompDeployStatus.Rescheduled)
                            {
                                taskObj.activeComputersCount++;
                            }
                            else
                            {
                                taskObj.deploymentStatusToBeSet = UpdateDeployTaskStatus(dCompStatus, taskObj.deploymentStatusToBeSet);
                            }
                            tnTaskNode.Tag = taskObj; // update

                            // update status too..
                            DeploymentTaskStatus deployTaskStatus = UpdateDeployTaskStatus(dCompStatus, taskObj.deploymentStatus);
                            if (deployTaskStatus != taskObj.deploymentStatus)
                            {
                                // status needs to be updated
                                taskObj.deploymentStatus = deployTaskStatus;
                                tnTaskNode.Tag = taskObj;
                                tnTaskNode.Text = String.Format(Resources.IDS_TaskText,
                                    taskObj.taskTypeString,
                                    taskObj.taskTimeString,
                                    GetDeployTaskStatusString(deployTaskStatus));
                                if (deployTaskStatus == DeploymentTaskStatus.DoneWithErrors)
                                {
                                    tnTaskNode.ImageIndex = (int)IconIndices.DoneWithErrors;
                                    tnTaskNode.SelectedImageIndex = (int)IconIndices.DoneWithErrors;
                                }
                                else if (deployTaskStatus == DeploymentTaskStatus.Failed)
                                {
                                    tnTaskNode.ImageIndex = (int)IconIndices.Failed;
                                    tnTaskNode.SelectedImageIndex = (int)IconIndices.Failed;
                                }
                                else if (deployTaskStatus == DeploymentTaskStatus.Incomplete)
                                {
                                    tnTaskNode.ImageIndex = (int)IconIndices.Deploying;
                                    tnTaskNode.SelectedImageIndex = (int)IconIndices.Deploying;
                                }
                            }

                            // add patch name
                            PatchDeployType pType = (PatchDeployType)Convert.ToInt32(dr["PatchType"].ToString());
                            string patchTypeString = GetPatchTypeString(pType);
                            patchTypeString += dr["DisplayName"].ToString();
                            TreeNode pNode = new TreeNode(patchTypeString);
                            int patchIconIndx = GetPatchIconFromType(pType);
                            pNode.ImageIndex = patchIconIndx; // icon indx for patch
                            pNode.SelectedImageIndex = patchIconIndx;
                            tnCompNode.Nodes.Add(pNode);

                            // status
                            PatchStatus pStatus = (PatchStatus)Convert.ToInt32(dr["DeploymentDetailCompleted"].ToString());
                            patchIconIndx = (int)IconIndices.CompletedComp;
                            UpdatePatchStatusFromCompStatus(dCompStatus, ref pStatus, ref patchIconIndx);
                            string statusString = GetPatchStatusString(pStatus);
                            TreeNode sNode = new TreeNode(statusString);
                            sNode.ImageIndex = patchIconIndx;
                            sNode.SelectedImageIndex = patchIconIndx;
                            pNode.Nodes.Add(sNode);
                        }
                        else
                        {
                            // there's no need to update com status
                            // add patch name
                            PatchDeployType pType = (PatchDeployType)Convert.ToInt32(dr["PatchType"].ToString());
                            string patchTypeString = GetPatchTypeString(pType);
                            patchTypeString += dr["DisplayName"].ToString();
                            TreeNode pNode = new TreeNode(patchTypeString);
                            int patchIconIndx = GetPatchIconFromType(pType);
                            pNode.ImageIndex = patchIconIndx; // icon indx for patch
                            pNode.SelectedImageIndex = patchIconIndx;
                            tnCompNode.Nodes.Add(pNode);

                            // status
                            PatchStatus pStatus = (PatchStatus)Convert.ToInt32(dr["DeploymentDetailCompleted"].ToString());
                            patchIconIndx = (int)IconIndices.CompletedComp;
                            UpdatePatchStatusFromCompStatus(dCompStatus, ref pStatus, ref patchIconIndx);
                            string statusString = GetPatchStatusString(pStatus);
                            TreeNode sNode = new TreeNode(statusString);
                            sNode.ImageIndex = patchIconIndx; // == CompletedComp on True, FailedPatch on False
                            sNode.SelectedImageIndex = patchIconIndx; // .CompletedComp or .FailedPatch
                            pNode.Nodes.Add(sNode);
                        }
                    }
                }
                if (expandableDeployments != 0)
                {
                    actionExpandAll.Enabled = true;
                }
                // UpdateActions then sets every action state from the rebuilt tree, expand-all
                // included.
                UpdateActions();

                GFILog.LogInfo("Finished loading {0} deployments from database of which {1} are non-expandable.",
                    deploymentsLoaded, deploymentsLoaded - expandableDeployments);
            }
            catch (Exception ex)
            {
                GFILog.LogInfo("Data before exception: Finished loading {0} deployments from database of which {1} are non-expandable.",
                    deploymentsLoaded, deploymentsLoaded - expandableDeployments);

                GFILog.LogError("Exception caught: {0}", ex.Message);   
            }
        }

        private void commonTaskNewCustomSoftwareDeployment_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the custom software deployment module through ModuleComm.
            ModuleComm("custompatchesui");
        }

        /// <summary>
        /// Go to associate scheduled scan, notify on the use of the function.
        /// </summary>
        private void GoToAssocitateSS()
        {
            try
            {
                GFILog.LogInfo("A request was made to go to associated SS");

                TreeNode selectedNode = treeViewDeploy.SelectedNode;

                // From any selected child, walking up reaches the task. Its scan session id, which
                // is 0 for tasks that are not auto-remediation, is sent to the scan page to
                // select.
                while (selectedNode.Level != 0)
                {
                    selectedNode = selectedNode.Parent;
                }

                TDeployObject taskObj = (TDeployObject)selectedNode.Tag;
                int ssId = taskObj.scanSessionId;

                GFILog.LogInfo("Notifying ss to select scan {0} ", ssId);
                Framework.SendRequest(ConstansID.MODULE_ID, ConstansID.IDS_OpSSID, ConstansID.IDS_REQM_SelectScan, true, ssId);
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Tells the scan page that a scan session is tied to a remediation task. Remediation id 0
        /// is used for no-action notices.
        /// </summary>
        private void NotifySSOpOnAutoremediationId(int scanSessionID, int remediationID)
        {
            try
            {
                GFILog.LogInfo("Notifying scheduled scan {0} on the autoremediation {1}.",
                    scanSessionID,
                    remediationID);

                Framework.SendRequest(ConstansID.MODULE_ID, ConstansID.IDS_OpSSID, ConstansID.IDS_REQM_RemediationLink, false, scanSessionID, remediationID);
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Shows one task in response to another page. Everything is collapsed first, then the task
        /// with the id is selected, expanded and scrolled into view. Focus goes to the panel and
        /// then to the tree before the node is selected. An unknown id is only logged.
        /// </summary>
        private void SelectTask(int remediationID)
        {
            try
            {
                // Collapse all remediation tasks
                treeViewDeploy.CollapseAll();

                // Find proper task
                TreeNode taskNode = null;
                foreach (TreeNode node in treeViewDeploy.Nodes)
                {
                    if (((TDeployObject)node.Tag).taskId == remediationID)
                    {
                        taskNode = node;
                        break;
                    }
                }

                // Select Task
                if (taskNode != null)
                {
                    panelPageContent.Focus();
                    treeViewDeploy.Focus();

                    treeViewDeploy.SelectedNode = taskNode;
                    taskNode.ExpandAll();
                    taskNode.EnsureVisible();
                }
                else
                {
                    GFILog.LogWarning("Failed to find remediation task with ID: {0}",
                        remediationID);
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Expands the whole subtree of the selected node and sets the two link states directly.
        /// AfterExpand then runs UpdateActions as well.
        /// </summary>
        private void ExpandSelected()
        {
            try
            {
                if (treeViewDeploy.SelectedNode != null)
                {
                    treeViewDeploy.SelectedNode.ExpandAll();
                    actionCollapse.Enabled = true;
                    actionExpand.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        /// <summary>
        /// Collapses only the selected node and sets the two link states directly. AfterCollapse
        /// then runs UpdateActions as well.
        /// </summary>
        private void CollapseSelected()
        {
            try
            {
                if (treeViewDeploy.SelectedNode != null)
                {
                    treeViewDeploy.SelectedNode.Collapse();
                    actionExpand.Enabled = true;
                    actionCollapse.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        private void treeViewDeploy_AfterSelect(object sender, TreeViewEventArgs e)
        {
            this.UpdateActions();
        }

        private void actionCancelSelected_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            this.CancelSelected();
        }

        private void cancelSelectedDeploymentToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.CancelSelected();
        }

        private void actionExpandAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            treeViewDeploy.ExpandAll();
        }

        private void expandAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            treeViewDeploy.ExpandAll();
        }

        private void actionCollapseAll_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            treeViewDeploy.CollapseAll();
        }

        private void collapseAllToolStripMenuItem_Click(object sender, EventArgs e)
        {
            treeViewDeploy.CollapseAll();
        }

        private void treeViewDeploy_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            UpdateActions();
        }

        private void treeViewDeploy_AfterExpand(object sender, TreeViewEventArgs e)
        {
            UpdateActions();
        }

        /// <summary>
        /// Copies the action link states into the tree's menu, so both stay in step with
        /// UpdateActions.
        /// </summary>
        private void contextMenuDeploy_Opening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            mniExpand.Enabled = actionExpand.Enabled;
            mniCollapse.Enabled = actionCollapse.Enabled;
            collapseAllToolStripMenuItem.Enabled = actionCollapseAll.Enabled;
            expandAllToolStripMenuItem.Enabled = actionExpandAll.Enabled;
            cancelSelectedDeploymentToolStripMenuItem.Enabled = actionCancelSelected.Enabled;
            goToAssociatedScheduledScanToolStripMenuItem.Enabled = actionGoToScheduledScan.Enabled;
        }

        private void actionGoToScheduledScan_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            GoToAssocitateSS();
        }

        private void goToAssociatedScheduledScanToolStripMenuItem_Click(object sender, EventArgs e)
        {
            GoToAssocitateSS();
        }

        /// <summary>
        /// Any click selects the node under the pointer. On a detail-status or download-errors node
        /// it also asks the framework to open the downloads page. Detail nodes are recognised by
        /// starting with the detail text formatted with an empty argument, the same test MouseMove
        /// uses for the hand cursor.
        /// </summary>
        private void treeViewDeploy_MouseClick(object sender, MouseEventArgs e)
        {
            try
            {
                TreeViewHitTestInfo hti = treeViewDeploy.HitTest(e.X, e.Y);
                if (hti.Node != null)
                {
                    treeViewDeploy.SelectedNode = hti.Node;

                    if (hti.Node.Text.StartsWith(String.Format(Resources.IDS_TaskDetailStatus, "")) ||
                        hti.Node.Text == Resources.IDS_DownloadErrros)
                    {
                        // send
                        Framework.SendRequest(ID, "idOperationsDownloads", "NOT_USED", true, null);
                    }
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        private void helpAutoDeployMsPatches_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Each help link opens its own help topic through the shared launcher.
            Utils.HelpLauncher.Launch(this, Resources.IDS_HelpTopicID_1);
        }

        private void helpAutoUninstallApplications_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Utils.HelpLauncher.Launch(this, Resources.IDS_HelpTopicID_2);
        }

        private void helpMonitorScheduledOperations_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Utils.HelpLauncher.Launch(this, Resources.IDS_HelpTopicID_0);
        }

        private void mniNewCustomSoftwareDeployment_Click(object sender, EventArgs e)
        {
            ModuleComm("custompatchesui");
        }

        /// <summary>
        /// Shows a hand cursor over the two clickable node kinds and the default cursor everywhere
        /// else, including after an error.
        /// </summary>
        private void treeViewDeploy_MouseMove(object sender, MouseEventArgs e)
        {
            try
            {
                TreeViewHitTestInfo hti = treeViewDeploy.HitTest(e.Location);
                if (hti.Node != null)
                {
                    if (hti.Node.Text.StartsWith(String.Format(Resources.IDS_TaskDetailStatus, "")) ||
                        hti.Node.Text == Resources.IDS_DownloadErrros)
                    {
                        treeViewDeploy.Cursor = Cursors.Hand;
                    }
                    else
                    {
                        treeViewDeploy.Cursor = Cursors.Default;
                    }
                }
                else
                {
                    treeViewDeploy.Cursor = Cursors.Default;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
                treeViewDeploy.Cursor = Cursors.Default;
            }
        }

        private void mniExpand_Click(object sender, EventArgs e)
        {
            ExpandSelected();
        }

        private void actionExpand_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ExpandSelected();
        }

        private void mniCollapse_Click(object sender, EventArgs e)
        {
            CollapseSelected();
        }

        private void actionCollapse_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            CollapseSelected();
        }

        private void ctLearnAboutFull_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            LearnMoreAboutFullEdition();
        }

        private void mniLearnMore_Click(object sender, EventArgs e)
        {
            LearnMoreAboutFullEdition();
        }

        /// <summary>
        /// A link in the lite page carrying this fragment is handled in the application. The
        /// full-edition page opens through the shell and the browser stays where it is.
        /// </summary>
        private void webBrowserLite_Navigating(object sender, WebBrowserNavigatingEventArgs e)
        {
            try
            {
                GFILog.LogInfo("Navigating to: {0}", e.Url.OriginalString);
                if (e.Url.OriginalString.Contains("#LINKID_InformationAboutFullVersion"))
                {
                    LearnMoreAboutFullEdition();
                    e.Cancel = true;
                }
            }
            catch (Exception ex)
            {
                GFILog.LogError("Exception caught: {0}", ex.Message);
            }
        }

        #endregion

        #region InitializeComponent

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The underline font is created and owned by this page, so it is disposed along with
            // the designer components.
            if (disposing && (underlineFont != null))
            {
                underlineFont.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer-built layout: it creates every control, applies resource texts and sizes, and
        /// wires the tree, link, menu and worker events. backgroundSchedDeploy is set to report
        /// progress and to accept cancellation, which DoWork and the ProgressChanged handler depend
        /// on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SchedDeploys));
            this.imageListMain = new System.Windows.Forms.ImageList(this.components);
            this.navActions = new GfiAppFramework.UI.ActionsNavigationPanel();
            this.actionGoToScheduledScan = new GfiAppFramework.UI.ActionLinkLabel();
            this.actionCancelSelected = new GfiAppFramework.UI.ActionLinkLabel();
            this.actionExpand = new GfiAppFramework.UI.ActionLinkLabel();
            this.actionCollapse = new GfiAppFramework.UI.ActionLinkLabel();
            this.actionExpandAll = new GfiAppFramework.UI.ActionLinkLabel();
            this.actionCollapseAll = new GfiAppFramework.UI.ActionLinkLabel();
            this.ctLearnAboutFull = new GfiAppFramework.UI.ActionLinkLabel();
            this.panelContentMain = new System.Windows.Forms.Panel();
            this.treeViewDeploy = new System.Windows.Forms.TreeView();
            this.contextMenuDeploy = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mniExpand = new System.Windows.Forms.ToolStripMenuItem();
            this.mniCollapse = new System.Windows.Forms.ToolStripMenuItem();
            this.cancelSelectedDeploymentToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.goToAssociatedScheduledScanToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
            this.expandAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.collapseAllToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.backgroundSchedDeploy = new System.ComponentModel.BackgroundWorker();
            this.commonTaskNewScheduledScan = new GfiAppFramework.UI.ActionLinkLabel();
            this.pageHeaderPatches = new gfiappframeworkex.PageHeaderEx();
            this.navHelp = new GfiAppFramework.UI_Controls.ActionsNavigationPanelEx();
            this.helpMonitorScheduledOperations = new GfiAppFramework.UI.ActionLinkLabel();
            this.helpAutoDeployMsPatches = new GfiAppFramework.UI.ActionLinkLabel();
            this.helpAutoUninstallApplications = new GfiAppFramework.UI.ActionLinkLabel();
            this.contextMenuNode = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mniNewCustomSoftwareDeployment = new System.Windows.Forms.ToolStripMenuItem();
            this.mniLearnMore = new System.Windows.Forms.ToolStripMenuItem();
            this.webBrowserLite = new System.Windows.Forms.WebBrowser();
            this.navCommonTasks = new GfiAppFramework.UI.ActionsNavigationPanel();
            this.navigationControl.SuspendLayout();
            this.panelPageContent.SuspendLayout();
            this.panelContentMain.SuspendLayout();
            this.contextMenuDeploy.SuspendLayout();
            this.contextMenuNode.SuspendLayout();
            this.SuspendLayout();
            // 
            // navigationControl
            // 
            this.navigationControl.Controls.Add(this.navCommonTasks);
            this.navigationControl.Controls.Add(this.navActions);
            this.navigationControl.Controls.Add(this.navHelp);
            resources.ApplyResources(this.navigationControl, "navigationControl");
            this.navigationControl.Controls.SetChildIndex(this.navHelp, 0);
            this.navigationControl.Controls.SetChildIndex(this.panelPlaceHolder, 0);
            this.navigationControl.Controls.SetChildIndex(this.navActions, 0);
            this.navigationControl.Controls.SetChildIndex(this.navCommonTasks, 0);
            // 
            // panelPageContent
            // 
            this.panelPageContent.Controls.Add(this.panelContentMain);
            this.panelPageContent.Controls.Add(this.pageHeaderPatches);
            this.panelPageContent.Controls.Add(this.webBrowserLite);
            resources.ApplyResources(this.panelPageContent, "panelPageContent");
            // 
            // panelPlaceHolder
            // 
            resources.ApplyResources(this.panelPlaceHolder, "panelPlaceHolder");
            // 
            // splitter
            // 
            resources.ApplyResources(this.splitter, "splitter");
            // 
            // imageListMain
            // 
            this.imageListMain.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageListMain.ImageStream")));
            this.imageListMain.TransparentColor = System.Drawing.Color.Transparent;
            this.imageListMain.Images.SetKeyName(0, "7_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(1, "_9_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(2, "_11_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(3, "1_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(4, "3_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(5, "3_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(6, "_10_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(7, "3arrow_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(8, "4_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(9, "5_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(10, "2_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(11, "8_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(12, "14_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(13, "8_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(14, "10_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(15, "_8_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(16, "10_16x16_16m.ico");
            this.imageListMain.Images.SetKeyName(17, "PatchDeployment16x16.png");
            this.imageListMain.Images.SetKeyName(18, "PatchUninstall16x16.png");
            this.imageListMain.Images.SetKeyName(19, "DeployCustomSoftware16x16.png");
            this.imageListMain.Images.SetKeyName(20, "UninstallCustomSoftware16x16.png");
            this.imageListMain.Images.SetKeyName(21, "stopped_ss_16x16.ico");
            // 
            // navActions
            // 
            this.navActions.ActionsList.Add(this.actionGoToScheduledScan);
            this.navActions.ActionsList.Add(this.actionCancelSelected);
            this.navActions.ActionsList.Add(this.actionExpand);
            this.navActions.ActionsList.Add(this.actionCollapse);
            this.navActions.ActionsList.Add(this.actionExpandAll);
            this.navActions.ActionsList.Add(this.actionCollapseAll);
            this.navActions.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.navActions, "navActions");
            this.navActions.Name = "navActions";
            // 
            // actionGoToScheduledScan
            // 
            resources.ApplyResources(this.actionGoToScheduledScan, "actionGoToScheduledScan");
            this.actionGoToScheduledScan.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.actionGoToScheduledScan.LinkColor = System.Drawing.Color.RoyalBlue;
            this.actionGoToScheduledScan.Name = "actionGoToScheduledScan";
            this.actionGoToScheduledScan.StartsGroup = false;
            this.actionGoToScheduledScan.TabStop = true;
            this.actionGoToScheduledScan.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.actionGoToScheduledScan.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.actionGoToScheduledScan_LinkClicked);
            // 
            // actionCancelSelected
            // 
            resources.ApplyResources(this.actionCancelSelected, "actionCancelSelected");
            this.actionCancelSelected.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.actionCancelSelected.LinkColor = System.Drawing.Color.RoyalBlue;
            this.actionCancelSelected.Name = "actionCancelSelected";
            this.actionCancelSelected.StartsGroup = false;
            this.actionCancelSelected.TabStop = true;
            this.actionCancelSelected.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.actionCancelSelected.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.actionCancelSelected_LinkClicked);
            // 
            // actionExpand
            // 
            resources.ApplyResources(this.actionExpand, "actionExpand");
            this.actionExpand.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.actionExpand.LinkColor = System.Drawing.Color.RoyalBlue;
            this.actionExpand.Name = "actionExpand";
            this.actionExpand.StartsGroup = false;
            this.actionExpand.TabStop = true;
            this.actionExpand.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.actionExpand.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.actionExpand_LinkClicked);
            // 
            // actionCollapse
            // 
            resources.ApplyResources(this.actionCollapse, "actionCollapse");
            this.actionCollapse.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.actionCollapse.LinkColor = System.Drawing.Color.RoyalBlue;
            this.actionCollapse.Name = "actionCollapse";
            this.actionCollapse.StartsGroup = false;
            this.actionCollapse.TabStop = true;
            this.actionCollapse.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.actionCollapse.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.actionCollapse_LinkClicked);
            // 
            // actionExpandAll
            // 
            resources.ApplyResources(this.actionExpandAll, "actionExpandAll");
            this.actionExpandAll.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.actionExpandAll.LinkColor = System.Drawing.Color.RoyalBlue;
            this.actionExpandAll.Name = "actionExpandAll";
            this.actionExpandAll.StartsGroup = false;
            this.actionExpandAll.TabStop = true;
            this.actionExpandAll.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.actionExpandAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.actionExpandAll_LinkClicked);
            // 
            // actionCollapseAll
            // 
            resources.ApplyResources(this.actionCollapseAll, "actionCollapseAll");
            this.actionCollapseAll.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.actionCollapseAll.LinkColor = System.Drawing.Color.RoyalBlue;
            this.actionCollapseAll.Name = "actionCollapseAll";
            this.actionCollapseAll.StartsGroup = false;
            this.actionCollapseAll.TabStop = true;
            this.actionCollapseAll.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.actionCollapseAll.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.actionCollapseAll_LinkClicked);
            // 
            // ctLearnAboutFull
            // 
            resources.ApplyResources(this.ctLearnAboutFull, "ctLearnAboutFull");
            this.ctLearnAboutFull.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.ctLearnAboutFull.LinkColor = System.Drawing.Color.RoyalBlue;
            this.ctLearnAboutFull.Name = "ctLearnAboutFull";
            this.ctLearnAboutFull.StartsGroup = false;
            this.ctLearnAboutFull.TabStop = true;
            this.ctLearnAboutFull.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.ctLearnAboutFull.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ctLearnAboutFull_LinkClicked);
            // 
            // panelContentMain
            // 
            this.panelContentMain.Controls.Add(this.treeViewDeploy);
            resources.ApplyResources(this.panelContentMain, "panelContentMain");
            this.panelContentMain.Name = "panelContentMain";
            // 
            // treeViewDeploy
            // 
            resources.ApplyResources(this.treeViewDeploy, "treeViewDeploy");
            this.treeViewDeploy.ContextMenuStrip = this.contextMenuDeploy;
            this.treeViewDeploy.ImageList = this.imageListMain;
            this.treeViewDeploy.Name = "treeViewDeploy";
            this.treeViewDeploy.StateImageList = this.imageListMain;
            this.treeViewDeploy.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.treeViewDeploy_AfterCollapse);
            this.treeViewDeploy.MouseClick += new System.Windows.Forms.MouseEventHandler(this.treeViewDeploy_MouseClick);
            this.treeViewDeploy.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeViewDeploy_AfterSelect);
            this.treeViewDeploy.MouseMove += new System.Windows.Forms.MouseEventHandler(this.treeViewDeploy_MouseMove);
            this.treeViewDeploy.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.treeViewDeploy_AfterExpand);
            // 
            // contextMenuDeploy
            // 
            this.contextMenuDeploy.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniExpand,
            this.mniCollapse,
            this.cancelSelectedDeploymentToolStripMenuItem,
            this.goToAssociatedScheduledScanToolStripMenuItem,
            this.toolStripMenuItem1,
            this.expandAllToolStripMenuItem,
            this.collapseAllToolStripMenuItem});
            this.contextMenuDeploy.Name = "contextMenuDeploy";
            resources.ApplyResources(this.contextMenuDeploy, "contextMenuDeploy");
            this.contextMenuDeploy.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuDeploy_Opening);
            // 
            // mniExpand
            // 
            this.mniExpand.Name = "mniExpand";
            resources.ApplyResources(this.mniExpand, "mniExpand");
            this.mniExpand.Click += new System.EventHandler(this.mniExpand_Click);
            // 
            // mniCollapse
            // 
            this.mniCollapse.Name = "mniCollapse";
            resources.ApplyResources(this.mniCollapse, "mniCollapse");
            this.mniCollapse.Click += new System.EventHandler(this.mniCollapse_Click);
            // 
            // cancelSelectedDeploymentToolStripMenuItem
            // 
            this.cancelSelectedDeploymentToolStripMenuItem.Name = "cancelSelectedDeploymentToolStripMenuItem";
            resources.ApplyResources(this.cancelSelectedDeploymentToolStripMenuItem, "cancelSelectedDeploymentToolStripMenuItem");
            this.cancelSelectedDeploymentToolStripMenuItem.Click += new System.EventHandler(this.cancelSelectedDeploymentToolStripMenuItem_Click);
            // 
            // goToAssociatedScheduledScanToolStripMenuItem
            // 
            this.goToAssociatedScheduledScanToolStripMenuItem.Name = "goToAssociatedScheduledScanToolStripMenuItem";
            resources.ApplyResources(this.goToAssociatedScheduledScanToolStripMenuItem, "goToAssociatedScheduledScanToolStripMenuItem");
            this.goToAssociatedScheduledScanToolStripMenuItem.Click += new System.EventHandler(this.goToAssociatedScheduledScanToolStripMenuItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            resources.ApplyResources(this.toolStripMenuItem1, "toolStripMenuItem1");
            // 
            // expandAllToolStripMenuItem
            // 
            this.expandAllToolStripMenuItem.Name = "expandAllToolStripMenuItem";
            resources.ApplyResources(this.expandAllToolStripMenuItem, "expandAllToolStripMenuItem");
            this.expandAllToolStripMenuItem.Click += new System.EventHandler(this.expandAllToolStripMenuItem_Click);
            // 
            // collapseAllToolStripMenuItem
            // 
            this.collapseAllToolStripMenuItem.Name = "collapseAllToolStripMenuItem";
            resources.ApplyResources(this.collapseAllToolStripMenuItem, "collapseAllToolStripMenuItem");
            this.collapseAllToolStripMenuItem.Click += new System.EventHandler(this.collapseAllToolStripMenuItem_Click);
            // 
            // backgroundSchedDeploy
            // 
            this.backgroundSchedDeploy.WorkerReportsProgress = true;
            this.backgroundSchedDeploy.WorkerSupportsCancellation = true;
            this.backgroundSchedDeploy.DoWork += new System.ComponentModel.DoWorkEventHandler(this.backgroundScheduleDeploy_DoWork);
            this.backgroundSchedDeploy.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.backgroundScheduleScanPipeThread_ProgressChanged);
            // 
            // commonTaskNewScheduledScan
            // 
            resources.ApplyResources(this.commonTaskNewScheduledScan, "commonTaskNewScheduledScan");
            this.commonTaskNewScheduledScan.Name = "commonTaskNewScheduledScan";
            this.commonTaskNewScheduledScan.StartsGroup = false;
            // 
            // pageHeaderPatches
            // 
            this.pageHeaderPatches.BackColor = System.Drawing.Color.Transparent;
            resources.ApplyResources(this.pageHeaderPatches, "pageHeaderPatches");
            this.pageHeaderPatches.DescriptionFont = new System.Drawing.Font("Microsoft Sans Serif", 8F);
            this.pageHeaderPatches.ImageMain = global::OperationsDeploys.Properties.Resources.Auto_remediate_settings48x48;
            this.pageHeaderPatches.MinimumSize = new System.Drawing.Size(100, 50);
            this.pageHeaderPatches.Name = "pageHeaderPatches";
            this.pageHeaderPatches.TitleColor = System.Drawing.SystemColors.ControlText;
            this.pageHeaderPatches.TitleFont = new System.Drawing.Font("Microsoft Sans Serif", 14F);
            // 
            // navHelp
            // 
            this.navHelp.ActionsList.Add(this.helpMonitorScheduledOperations);
            this.navHelp.ActionsList.Add(this.helpAutoDeployMsPatches);
            this.navHelp.ActionsList.Add(this.helpAutoUninstallApplications);
            this.navHelp.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.navHelp, "navHelp");
            this.navHelp.Image = ((System.Drawing.Image)(resources.GetObject("navHelp.Image")));
            this.navHelp.Name = "navHelp";
            // 
            // helpMonitorScheduledOperations
            // 
            resources.ApplyResources(this.helpMonitorScheduledOperations, "helpMonitorScheduledOperations");
            this.helpMonitorScheduledOperations.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.helpMonitorScheduledOperations.LinkColor = System.Drawing.Color.RoyalBlue;
            this.helpMonitorScheduledOperations.Name = "helpMonitorScheduledOperations";
            this.helpMonitorScheduledOperations.StartsGroup = false;
            this.helpMonitorScheduledOperations.TabStop = true;
            this.helpMonitorScheduledOperations.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.helpMonitorScheduledOperations.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpMonitorScheduledOperations_LinkClicked);
            // 
            // helpAutoDeployMsPatches
            // 
            resources.ApplyResources(this.helpAutoDeployMsPatches, "helpAutoDeployMsPatches");
            this.helpAutoDeployMsPatches.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.helpAutoDeployMsPatches.LinkColor = System.Drawing.Color.RoyalBlue;
            this.helpAutoDeployMsPatches.Name = "helpAutoDeployMsPatches";
            this.helpAutoDeployMsPatches.StartsGroup = false;
            this.helpAutoDeployMsPatches.TabStop = true;
            this.helpAutoDeployMsPatches.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.helpAutoDeployMsPatches.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpAutoDeployMsPatches_LinkClicked);
            // 
            // helpAutoUninstallApplications
            // 
            resources.ApplyResources(this.helpAutoUninstallApplications, "helpAutoUninstallApplications");
            this.helpAutoUninstallApplications.LinkBehavior = System.Windows.Forms.LinkBehavior.AlwaysUnderline;
            this.helpAutoUninstallApplications.LinkColor = System.Drawing.Color.RoyalBlue;
            this.helpAutoUninstallApplications.Name = "helpAutoUninstallApplications";
            this.helpAutoUninstallApplications.StartsGroup = false;
            this.helpAutoUninstallApplications.TabStop = true;
            this.helpAutoUninstallApplications.VisitedLinkColor = System.Drawing.Color.RoyalBlue;
            this.helpAutoUninstallApplications.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.helpAutoUninstallApplications_LinkClicked);
            // 
            // contextMenuNode
            // 
            this.contextMenuNode.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mniNewCustomSoftwareDeployment,
            this.mniLearnMore});
            this.contextMenuNode.Name = "contextMenuRemediationOperations";
            resources.ApplyResources(this.contextMenuNode, "contextMenuNode");
            // 
            // mniNewCustomSoftwareDeployment
            // 
            this.mniNewCustomSoftwareDeployment.Name = "mniNewCustomSoftwareDeployment";
            resources.ApplyResources(this.mniNewCustomSoftwareDeployment, "mniNewCustomSoftwareDeployment");
            this.mniNewCustomSoftwareDeployment.Click += new System.EventHandler(this.mniNewCustomSoftwareDeployment_Click);
            // 
            // mniLearnMore
            // 
            this.mniLearnMore.Name = "mniLearnMore";
            resources.ApplyResources(this.mniLearnMore, "mniLearnMore");
            this.mniLearnMore.Click += new System.EventHandler(this.mniLearnMore_Click);
            // 
            // webBrowserLite
            // 
            resources.ApplyResources(this.webBrowserLite, "webBrowserLite");
            this.webBrowserLite.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowserLite.Name = "webBrowserLite";
            this.webBrowserLite.Navigating += new System.Windows.Forms.WebBrowserNavigatingEventHandler(this.webBrowserLite_Navigating);
            // 
            // navCommonTasks
            // 
            this.navCommonTasks.ActionsList.Add(this.ctLearnAboutFull);
            this.navCommonTasks.BackColor = System.Drawing.SystemColors.Window;
            resources.ApplyResources(this.navCommonTasks, "navCommonTasks");
            this.navCommonTasks.Name = "navCommonTasks";
            // 
            // SchedDeploys
            // 
            this.Caption = "Scheduled Scans Operations";
            this.ID = "idOperationsDeploy";
            this.Name = "SchedDeploys";
            resources.ApplyResources(this, "$this");
            this.Controls.SetChildIndex(this.navigationControl, 0);
            this.Controls.SetChildIndex(this.splitter, 0);
            this.Controls.SetChildIndex(this.panelPageContent, 0);
            this.navigationControl.ResumeLayout(false);
            this.panelPageContent.ResumeLayout(false);
            this.panelContentMain.ResumeLayout(false);
            this.contextMenuDeploy.ResumeLayout(false);
            this.contextMenuNode.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region InitializeComponent
        private System.ComponentModel.IContainer components;
        private GfiAppFramework.UI.ActionsNavigationPanel navActions;
        private GfiAppFramework.UI.ActionLinkLabel actionCancelSelected;
        /// <summary>
        /// Feeds the tree's node icons, so every IconIndices value assigned to a node is an index
        /// into this list.
        /// </summary>
        private System.Windows.Forms.ImageList imageListMain;
        private System.Windows.Forms.Panel panelContentMain;
        /// <summary>
        /// Runs the pipe loop. It is started in the constructor and its progress events drive the
        /// report methods.
        /// </summary>
        private System.ComponentModel.BackgroundWorker backgroundSchedDeploy;
        private GfiAppFramework.UI.ActionLinkLabel commonTaskNewScheduledScan;
        /// <summary>
        /// Holds the task tree that every report, load and action method reads and writes.
        /// </summary>
        private System.Windows.Forms.TreeView treeViewDeploy;
        private System.Windows.Forms.ContextMenuStrip contextMenuDeploy;
        private System.Windows.Forms.ToolStripMenuItem cancelSelectedDeploymentToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem expandAllToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem collapseAllToolStripMenuItem;
        private GfiAppFramework.UI.ActionLinkLabel actionExpandAll;
        private GfiAppFramework.UI.ActionLinkLabel actionCollapseAll;
        private gfiappframeworkex.PageHeaderEx pageHeaderPatches;
        private GfiAppFramework.UI.ActionLinkLabel actionGoToScheduledScan;
        private GfiAppFramework.UI.ActionLinkLabel ctLearnAboutFull;
        private System.Windows.Forms.ToolStripMenuItem goToAssociatedScheduledScanToolStripMenuItem;
        private GfiAppFramework.UI_Controls.ActionsNavigationPanelEx navHelp;
        private GfiAppFramework.UI.ActionLinkLabel helpAutoDeployMsPatches;
        private GfiAppFramework.UI.ActionLinkLabel helpAutoUninstallApplications;
        private GfiAppFramework.UI.ActionLinkLabel helpMonitorScheduledOperations;
        private System.Windows.Forms.ContextMenuStrip contextMenuNode;
        private System.Windows.Forms.ToolStripMenuItem mniNewCustomSoftwareDeployment;
        private GfiAppFramework.UI.ActionLinkLabel actionExpand;
        private GfiAppFramework.UI.ActionLinkLabel actionCollapse;
        private System.Windows.Forms.ToolStripMenuItem mniExpand;
        private System.Windows.Forms.ToolStripMenuItem mniCollapse;
        private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
        private System.Windows.Forms.WebBrowser webBrowserLite;
        private GfiAppFramework.UI.ActionsNavigationPanel navCommonTasks;
        private System.Windows.Forms.ToolStripMenuItem mniLearnMore;

        #endregion
    }
}
