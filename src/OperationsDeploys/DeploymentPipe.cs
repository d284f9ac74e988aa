/*
 * Gathers what the deployment pipe code shares: string identifiers and templates for module
 * messages, one parameterized SQL query, report identifiers, status and type enumerations, small
 * structs that each hold one decoded item, and a fixed-layout struct matching the native pipe
 * buffer. Nothing here runs logic except the Clean methods and the static initializers. The buffer
 * struct puts every payload group side by side, so any one instance carries the task, status,
 * patch-status, cancellation and result fields together with the message type.
 */
using System;
using System.Runtime.InteropServices;

namespace OperationsDeploys
{
    /// <summary>
    /// Redefines the necessary constants defined in DeploymentPipe.h
    /// </summary>
    public class ConstansID
    {
        #region Constants
        /// <summary>
        /// These are static readonly rather than const, so other assemblies read the current values
        /// at run time instead of copying them in at compile time.
        /// </summary>
        public static readonly string MODULE_NAME = "OperationsDeployments";
        public static readonly string MODULE_ID = "idOperationsDeploys";
        public static readonly string IDS_OperationsID = "idOperations";
        public static readonly string IDS_OpSSID = "idOperationsScans";
        public static readonly string IDS_REQM_INC = "INC";
        public static readonly string IDS_REQM_DEC = "DEC";
        public static readonly string IDS_REQM_RequestLinks = "ReqLinks";
        public static readonly string IDS_REQM_WakeUp = "WAKEUP";
        public static readonly string IDS_REQM_RemediationLink = "remediationlink";
        public static readonly string IDS_REQM_SelectScan = "selectscan";
        public static readonly string IDS_REQM_SelectRemediation = "selectremediation";
        /// <summary>
        /// A composite format string: String.Format with a count fills TOP {0}, so a value of 10
        /// keeps the ten newest scheduled deployments in [T]. [A] expands every scheduled
        /// deployment into one row per deployment detail, and the inner join keeps only the details
        /// of those ten. Rows come out newest deployment first and, within one deployment, by
        /// ascending detail ID, so each deployment's rows stay together. Any brace added to this
        /// text must be doubled, or String.Format will reject it.
        /// </summary>
        public static readonly string IDS_QRY_LoadOld = "SELECT " +
                                        "[T].[DeploymentsID], " +
                                        "[T].[Scheduled], " +
                                        "[T].[Type], " +
                                        "[T].[DateStarted], " +
                                        "[T].[Session], " +
                                        "[T].[TaskID], " +
                                        "[A].[Target], " +
                                        "[A].[Completed], " +
                                        "[A].[Error], " +
                                        "[A].[DisplayName], " +
                                        "[A].[Type] AS [PatchType], " +
                                        "[A].[DeploymentDetailCompleted] " +
                                        "FROM " +
                                        "(SELECT " +
                                            "[Deployments].[DeploymentsID], " +
                                            "[Deployment].[Target], " +
                                            "[Deployment].[Completed], " +
                                            "[Deployment].[Error], " +
                                            "[DeploymentDetails].[DisplayName], " +
                                            "[DeploymentDetails].[Type], " +
                                            "[DeploymentDetails].[Completed] AS [DeploymentDetailCompleted], " +
                                            "[DeploymentDetailsID] FROM " +
                                        "(" +
                                            "[Deployments] " +
                                            "INNER JOIN " +
                                            "(" +
                                                "[Deployment] " +
                                                "INNER JOIN " +
                                                "[DeploymentDetails] " +
                                            "ON " +
                                                "[Deployment].[DeploymentID] = [DeploymentDetails].[DeploymentID]" +
                                            ") " +
                                        "ON " +
                                            "[Deployments].[DeploymentsID] = [Deployment].[DeploymentsID]" +
                                        ") " +
                                        "WHERE ([Deployments].[Scheduled] <> 0) " +
                                        ") " +
                                        "AS [A] INNER JOIN " +
                                        "(SELECT " +
                                            "TOP {0} " +
                                        "[DeploymentsID], " +
                                        "[Scheduled], " +
                                        "[Type], " +
                                        "[DateStarted], " +
                                        "[Session], " +
                                        "[TaskID] " +
                                        "FROM " +
                                        "[Deployments] " +
                                        "LEFT OUTER JOIN " +
                                        "[Scans] " +
                                        "ON " +
                                        "[Deployments].[ScansID] = [Scans].[ScansID] " +
                                        "WHERE (([Deployments].[Scheduled])<>0) " +
                                        "ORDER BY " +
                                        "[DateStarted] DESC " +
                                        ") AS [T] " +
                                        "ON " +
                                        "[A].[DeploymentsID] = [T].[DeploymentsID] " +
                                        "ORDER BY " +
                                        "[T].[DateStarted] DESC, " +
                                        "[A].[DeploymentDetailsID] ASC";

        /// <summary>
        /// Because these are static readonly rather than const, they cannot serve as case labels in
        /// a switch; callers must compare them with if statements.
        /// </summary>
        public static readonly int ID_TASK_REPORT = 1;
        public static readonly int ID_STATUS_REPORT = 2;
        public static readonly int ID_PATCHSTATUS_REPORT = 3;
        public static readonly int ID_NO_ACTION = 4;
        public static readonly int ID_DOWNLOAD_ERRORS = 5;
        /// <summary>
        /// Evaluated once, in the type initializer, and joined as "a b.c". If a branding call
        /// throws, the initializer fails and every member of ConstansID then throws
        /// TypeInitializationException.
        /// </summary>
        public static readonly string DialogCaption = LsapiDotnet.BrandingLsapi.LoadBrandingString(4) + " " + LsapiDotnet.BrandingLsapi.LoadBrandingString(8) + "." + LsapiDotnet.BrandingLsapi.LoadBrandingString(9);


        /// <summary>
        /// {0} fills both the name and caller attributes and {1} fills module, so
        /// String.Format(MOD_COMM_XML, "A", "B") gives name="A", caller="A" and module="B". The
        /// method is fixed to Select, and run_in_background and broadcast are 0.
        /// </summary>
        public static readonly string MOD_COMM_XML = "<module name=\"{0}\" ID=\"1\"><call caller=\"{0}\" module=\"{1}\" run_in_background=\"0\" method=\"Select\" broadcast=\"0\"></call></module>";
        #endregion

    }

    /// <summary>
    /// Values are explicit and 5 is skipped, so casting 5 to this enum gives a value that has no
    /// name.
    /// </summary>
    public enum DPipeMessageType
    {
        InitializeTree = 1,
        UpdateTree = 2,
        NewStatus = 3,
        CancelTask = 4,
        RequestTasks = 6,
        NewPatchStatus = 7,
        NoActionRequired = 8,
        DownloadErrors = 9

    }

    

    public enum CompDeployStatus
    {
        Completed = 0,
        CompletedErrors = 1,
        Failed = 2,
        TimedOut = 3,
        Incomplete = 4,
        Rescheduled  =5
    }

    /// <summary>
    /// The values are positional, starting with Scheduled at 0 and ending with
    /// RunningWithRescheduled at 8, so inserting a member shifts every later value.
    /// </summary>
    public enum DeploymentTaskStatus
    {
        Scheduled,           
        Running,            
        Canceling,         
        Canceled,           
        Done,               
        DoneWithErrors,     
        Failed,           
        Incomplete,
        RunningWithRescheduled      
    }

    public enum DeploymentsScheduledType
    {
        NotScheduled,
        Schduled,
        AutoRemediation,
        AutoRemediationWithDownloadErrors
    }

    public enum DeploymentTaskType
    {
        CustomSoftware,
        PatchesInstall,
        SpsInstall,
        PatchesUninstall,
        SpsUninstall,
        ApplicationsUninstall,
        Autoremediation,
        NonMsPatches
    }

    //0 -  illegal
    //1 -  MS_PATCH    
    //2 -  SP_INSTALL
    //3 -  APP_UNINSTALL
    //4 -  CUSTOM_SOFTWARE
    //5 -  MS_PATCH_UNINSTALL
    //6 -  SP_UNINSTALL
    public enum PatchDeployType
    {
        /// <summary>
        /// Positional values run from NA at 0 to SpUninstall at 6 and match the numbered list
        /// above, so the order of the members must not change.
        /// </summary>
        NA, //Fields need to display - N/A, this means, not appliable
        PatchInstall, //DPI_PATCH_INSTALL
        SpInstall, //DPI_SP_INSTALL
        AppUninstall, //DPI_APP_UNINSTALL
        CustomSoftware, //DPI_CUSTOM_SOFTWARE
        PatchUninstall, //DPI_PATCH_UNINSTALL
        SpUninstall  //DPI_SP_UNINSTALL
    };


    //0 – pending, 
    //1 – completed,
    //2 failed
    public enum PatchStatus
    {
        Pending,        //DPS_PENDING
        Completed,      //DPS_COMPLETED
        Failed          //DPS_FAILED
    };

    public enum DeploymentTaskIconStatus
    {
        /// <summary>
        /// All of these values are negative, so none of them equals any IconIndices value, which
        /// are all zero or greater.
        /// </summary>
        Completed = -1,
        CompletedWithErrors = -2,
        Failed = -3,        
        TimedOut = -4        
    }

    public enum IconIndices
    {
        Done = 0,
        Scheduled = 1,
        DeploymentTime = 2,
        Computers = 3,
        Computer = 4,
        Patch = 5,
        Deploying = 6,
        StatusBase = 7,
        StatusPlay = 8,
        StatusCheck = 9,
        StatusError = 10,
        StatusWarning = 11,
        StatusFiles = 12,
        DeployToCancel = 13,
        DeploymentCancel = 14,
        DoneWithErrors = 15,
        Failed = 16,
        /// <summary>
        /// The patch states reuse existing images: PendingPatch shares 8 with StatusPlay,
        /// CompletedComp shares 9 with StatusCheck, and FailedPatch shares 16 with Failed.
        /// Enum.ToString on these values may return either name.
        /// </summary>
        PendingPatch = 8,
        CompletedComp = 9,
        FailedPatch = 16,
        /// <summary>
        /// These numbers continue after 16, the highest value used by any earlier member.
        /// </summary>
        PatchNameDepl = 17,
        PatchNameUninst = 18,
        PatchNameCustomDep = 19,
        PatchNameCustomUninst = 20,
        DownloadErrorsInAutoremediationTasks = 21
    }

    public struct TDeployTask
    {
        public int taskId;
        public int taskType;
        public string taskTime;
        public string taskStatusDetail;
        public string compName;
        public string patchCaption;
        public int taskScanSessionID;
        public bool bRead;
        /// <summary>
        /// A new TDeployTask or default(TDeployTask) leaves its string fields null, while Clean
        /// sets them to empty strings, so string methods can be called on the fields after Clean
        /// without a null check. Because this is a struct, Clean resets only the copy it is called
        /// on.
        /// </summary>
        public void Clean()
        {
            // No this is not an empty implementation, it represents how a empty TDeployTask appears.
            taskId = 0;
            taskTime = "";
            taskStatusDetail = "";
            taskType = 0;
            taskScanSessionID = 0;
            compName = "";
            patchCaption = "";
            bRead = false;
        }
    }

    public struct TDeployStatus
    {
        public int taskId;
        public string compName;
        public int iconId;
        public string compStatus;
        public bool bRead;
        /// <summary>
        /// Like TDeployTask.Clean, this sets the strings to "" instead of leaving the null of a
        /// default instance.
        /// </summary>
        public void Clean()
        {
            taskId = 0;
            compName = "";
            iconId = 0;
            compStatus = "";
            bRead = false;
        }
    }

    public struct TDeployPatchStatus
    {
        public int taskId;
        public string compName;
        public int patchIndex;
        public bool bRead;
        public void Clean()
        {
            taskId = 0;
            compName = "";
            patchIndex = 0;
            bRead = false;
        }
    }

    public struct TDeployNoActionRequired
    {
        public int taskScanSessionID;
        public bool bRead;
        public void Clean()
        {
            taskScanSessionID = 0;
            bRead = false;
        }
    }
    public struct TAutoRmdDownloadErros
    {
        public int taskID;
        public bool bRead;
        public void Clean()
        {
            taskID = 0;
            bRead = false;
        }
    }

    /// <summary>
    /// There is no Clean method; a default instance has deploymentStatus and
    /// deploymentStatusToBeSet both set to Scheduled, since that member is 0.
    /// </summary>
    public struct TDeployObject
    {
        public DeploymentTaskStatus deploymentStatus;
        public DeploymentTaskStatus deploymentStatusToBeSet;    
        public int taskId;
        public int activeComputersCount;
        public int scanSessionId;
        public string taskTypeString;
        public string taskTimeString;
    };

    //--------------                        TDeploymentPipeBuffer ------------------------------------
    
    #region data pipe struct

    
    [StructLayoutAttribute(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    public struct TDeploymentPipeBuffer
    {
        // refer to DeploymentPipe.h for the sturcture of this object
        public Int32 dwMessageType; //int		

        // constituent deployment data fields for deployment_task
        public Int32 deploymenttask_id;
        /// <summary>
        /// LayoutKind.Sequential keeps the declared order, and every field is 4 bytes or a multiple
        /// of 4, so there is no padding: dwMessageType sits at offset 0, deploymenttask_id at 4,
        /// this field at 8 and deploymenttask_dTime at 12.
        /// </summary>
        public Int32 deploymenttask_dtype;

        /// <summary>
        /// Each array is 512 bytes inline, which holds 256 UTF-16 characters including the
        /// terminator. CharSet.Ansi affects only string fields, so the code that fills these byte
        /// arrays decides their text encoding.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)] //since Unicode
        public byte[] deploymenttask_dTime;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] deploymenttask_dTaskStatus;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] deploymenttask_compName;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] deploymenttask_compStatus;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] deploymenttask_patchName;

        /// <summary>
        /// This field ends at offset 3084, where status_taskId begins; it is stored as bytes,
        /// unlike the integer session IDs in the structs above.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] deploymenttask_sessionID;

        // Status Condensed object
        public Int32 status_taskId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] status_compName;

        /// <summary>
        /// This integer sits at offset 3600, between two 512-byte arrays, so moving it would shift
        /// status_compStatus and every later field.
        /// </summary>
        public Int32 status_iconId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] status_compStatus;

        // PatchStatus condensed object
        public Int32 patchstatus_taskId;

        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
        public byte[] patchstatus_compName;

        /// <summary>
        /// The layout then ends with patchstatus_patchIndex at 4632, cancellation_taskid at 4636
        /// and result_dwValue at 4640, so Marshal.SizeOf gives 4644 bytes, which must equal the
        /// native buffer size.
        /// </summary>
        public Int32 patchstatus_patchIndex;

        // cancllation data for the pipe -- the taskid of the item to cancel
        public Int32 cancellation_taskid;

        // result data for the pipe -- result of operation performed
        public Int32 result_dwValue;
    }
    #endregion
}
