using System;
using System.Runtime.InteropServices;
using System.Diagnostics;

namespace NorveRio
{
     ///---------------------------------------------------------------------

     /// <summary>
     /// Standard event logger.
     /// 
     /// NOTE: This class calls unsafe code in LANDETRO_Log.DLL
     /// </summary>
     ///---------------------------------------------------------------------

    // C# implementation of static LANDETRO_Log.DLL interface
    partial class LANDETROLog
    {
        // logging levels
        private const Int32 GFILOG_OUTPUT_NTEVENTS = 0x01;
        private const Int32 GFILOG_OUTPUT_CSVFILE = 0x02;
        private const Int32 GFILOG_OUTPUT_USERDEFINED = 0x04;

        // types of entries to log
        private const UInt32 GFILOG_TYPE_ERROR = 0x0;
        private const UInt32 GFILOG_TYPE_WARNING = 0x1;
        private const UInt32 GFILOG_TYPE_INFORMATION = 0x2;

        // verbosity levels
        private const Int32 GFILOG_LEVEL_0 = 0;
        private const Int32 GFILOG_LEVEL_1 = 1;
        private const Int32 GFILOG_LEVEL_2 = 2;
        private const Int32 GFILOG_LEVEL_3 = 3;
        /// <summary>
        /// All bits are set (0xFFFFFFFF), and this is passed with level 2 on each call-stack line.
        /// </summary>
        private const UInt32 GFILOG_LEVEL_REFRESH = 0xFFFFFFFF;

        // locking levels
        private const Int32 GFILOG_LOCK_NONE = 0;
        private const Int32 GFILOG_LOCK_THREAD_SAFE = 1;
        private const Int32 GFILOG_LOCK_PROCESS_SAFE = 2;
        private const Int32 GFILOG_LOCK_NETWORK_SAFE = 3;   // naming pipe; mailslot

        // log file request up indicators
        private const String RequestWithReg = "%Source; %Locking; %CSV Log Name; %Product Registry;  %Output Type; %CSV Limit;";
        private const String RequestWithDir = "%Source; %Locking; %CSV Log Name; %Product Directory; %Output Type; %CSV Limit;";
        private const String RequestSimple = "%Source; %Locking; %CSV Log Name; %Output Type; %CSV Limit;";

        // gfilog requests for indicated fields for logging
        private const Int32 PRODUCTNAME_EXTRASHORT = 6;

        private const Int32 PRODUCTNAME_MAJORVER = 8;
        private const Int32 PRODUCTNAME_MINORVER = 9;

        // constants used in this context
        private const Int32 PRODUCT_REGISTRY_KEY = 23;

        // All our properties/members are Key == value pairs
        private static string m_strSource = null;
        private static int m_nLocking = GFILOG_LOCK_PROCESS_SAFE;

        private static string m_strLogFile = null;

        private static string m_strRegistryKey = null;

        private static int m_nOutputType = GFILOG_OUTPUT_CSVFILE;
        /// <summary>
        /// 5 * 1024 * 1024 = 5,242,880 bytes, passed as the CSV size limit on every start call.
        /// </summary>
        private static int m_nLogFileLimit = 5 * 1024 * 1024;     // 5MB

        private static readonly object m_lockInit = new object();


        ///---------------------------------------------------------------------

        /// <summary>
        /// Make sure this module gets cleaned up so we don't hose the
        /// LANDETRO_Log
        /// </summary>
        ///
        ///---------------------------------------------------------------------
        [DllImport("landetro_log.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern void gfilog_stop(UInt32 hndl);

        [DllImport("landetro_log.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool gfilog_start_ex_w(
                ref UIntPtr     phndl,
                string          strRequest,
                string          strSource,
                Int32           nLocking,
                string          strLogFile,
                string          strRegistryKey,
                Int32           nOutputType,
                Int32           nLogFileLimit
            );

        [DllImport("landetro_log.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool gfilog_log_w(
                UInt32          phndl,
                Int32           nLevel,
                UInt32          nMask,
                IntPtr          pReserved,
                UInt32          nReserved,
                string          strMessage,
                string          strDetail
            );

        [DllImport("landetro_log.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
        private static extern bool gfilog_AddLogEntry(
                 UInt32         phndl,
                UInt32          EntryType,
                 string strSource,
                 string strMessage
            );


        //This function is used to obtain branding string from ApiStr dll
        //Path for ApiStrings dll is considered from the system path 
        //as this can be in any System32 or Syswow64 folder
        [DllImport("apistrings.dll", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.StdCall)]
        private static extern int LoadBrandingString(
                 int StringID,
                 IntPtr BUFFER,
                 int BUFFERMAX
            );

        public static string Source
        {
            get
            {
                return m_strSource;
            }

            set
            {
                m_strSource = value;
            }
        }

        ///---------------------------------------------------------------------

        /// <summary>
        /// static constructor for class to setup static class params
        /// </summary>
        ///
        ///---------------------------------------------------------------------
        static LANDETROLog()
        {
            //Default log is set to LANDETRO Log            
            m_strSource = null;
            m_nLocking = GFILOG_LOCK_PROCESS_SAFE;

            m_strLogFile = null;
            m_strRegistryKey = null;

            m_nOutputType = GFILOG_OUTPUT_CSVFILE;
            m_nLogFileLimit = 5 * 1024 * 1024;     // 5MB

            //Specified EXE which will be using this library
            string strModulename = System.Reflection.Assembly.GetCallingAssembly().GetName().ToString();
            strModulename = strModulename.Substring(0, strModulename.IndexOf(","));

            //Set the source name
            m_strSource = strModulename;

            string strProductShortName = LoadBrandingString(PRODUCTNAME_EXTRASHORT); 
            string strProductMajorVersion = LoadBrandingString(PRODUCTNAME_MAJORVER);
            // A non-empty short name selects the branded file name; otherwise the fixed fallback
            // name is used.
            if (System.String.Empty != strProductShortName)
            {
                string strProductMinorVersion = LoadBrandingString(PRODUCTNAME_MINORVER);
                // A minor version of "0" is dropped, so major "9" with minor "0" gives "_v9_",
                // while minor "1" gives "_v91_" with no separator between the parts.
                if (!strProductMinorVersion.Equals("0"))
                {
                    strProductMajorVersion += strProductMinorVersion;
                }
                m_strLogFile = strProductShortName+ "_v" + strProductMajorVersion + "_" + strModulename + ".csv";
                // The file name is lower-cased, so a short name "ABC" and module "Deploys" give
                // "abc_v9_deploys.csv".
                m_strLogFile = m_strLogFile.ToLower();                 
            }
            else
            {
                m_strLogFile = "lanss_v9_" + strModulename + ".csv";
            }
            // When the branding string is empty, the built-in key is used. LoadBrandingString
            // returns "" rather than null when it fails, so Length is safe here.
            string strProductRegistry = LoadBrandingString(PRODUCT_REGISTRY_KEY);
            if (strProductRegistry.Length != 0)
                m_strRegistryKey = "HKLM\\"+strProductRegistry;
            else
                m_strRegistryKey = "HKLM\\Software\\LANDETRO\\LNSS9";            
         }

        ///---------------------------------------------------------------------

        /// <summary>
        /// Start Logging
        /// </summary>
        ///
        ///---------------------------------------------------------------------
        public static void InitializeLogging(string Source, string LogFile)
        {
            lock (m_lockInit)
            {


                // A null or empty argument leaves the current value unchanged, so passing null for
                // either argument keeps what the static constructor set.
                if ((Source != null) && (Source.Length > 0))
                {
                    m_strSource = Source;
                }

                if ((LogFile != null) && (LogFile.Length > 0))
                {                  
                    string strProductShortName = LoadBrandingString(PRODUCTNAME_EXTRASHORT); 
                    string strProductMajorVersion = LoadBrandingString(PRODUCTNAME_MAJORVER);
                    if (System.String.Empty != strProductShortName)
                    {
                        string strProductMinorVersion = LoadBrandingString(PRODUCTNAME_MINORVER);
                        if (!strProductMinorVersion.Equals("0"))
                        {
                            strProductMajorVersion += strProductMinorVersion;
                        }
                        // Unlike the static constructor, this uses the caller's LogFile text in
                        // place of the module name. Lower-casing happens after both branches, so
                        // the fallback name is lowered too.
                        m_strLogFile = strProductShortName + "_v" + strProductMajorVersion + "_" + LogFile + ".csv";
                    }
                    else
                    {
                        m_strLogFile = "lanss_v9_" + LogFile + ".csv";
                    }
                    m_strLogFile = m_strLogFile.ToLower();
                }
            }
        }

        ///---------------------------------------------------------------------

        /// <summary>
        /// Log the indicated message with 'INFO' type 
        /// </summary>
        ///
        ///---------------------------------------------------------------------
        public static void LogInfo(string Message, params object[] Params)
        {
        // Send the log message
        LogEntry(GFILOG_TYPE_INFORMATION,
                    String.Format(Message, Params));
        }

        ///---------------------------------------------------------------------

        /// <summary>
        /// Log the indicated message with 'WARNING' type 
        /// </summary>
        ///
        ///---------------------------------------------------------------------
        public static void LogWarning(string Message, params object[] Params)
        {
            // Send the log message
            LogEntry(GFILOG_TYPE_WARNING,
                      String.Format(Message, Params));
        }

        ///---------------------------------------------------------------------

        /// <summary>
        /// Log the indicated message with 'ERROR' type 
        /// </summary>
        ///
        ///---------------------------------------------------------------------
        public static void LogError(string Message, params object[] Params)
        {
            // Send the log message
            LogEntry(GFILOG_TYPE_ERROR,
                      String.Format(Message, Params));
        }

        ///---------------------------------------------------------------------

        /// <summary>
        /// Log the indicated at the specified level 
        /// </summary>
        ///
        ///---------------------------------------------------------------------
        private static void LogEntry(UInt32 p_nLogLevel,
                                      string p_strMessage)
        {
            // Nothing is written until both source and file name are set. The static constructor
            // always sets both, so this only skips logging if Source is later assigned null.
            if ((m_strSource != null) && (m_strLogFile != null))
            {
                UIntPtr landetro_handle = UIntPtr.Zero;
                string strSource = m_strSource;
                // The log is opened and closed on every entry and nothing is cached, so a change
                // to file name, key or limit applies to the next entry.
                if (gfilog_start_ex_w(ref landetro_handle,
                                       RequestWithReg,
                                       strSource,
                                       m_nLocking,
                                       m_strLogFile,
                                       m_strRegistryKey,
                                       m_nOutputType,
                                       m_nLogFileLimit))
                {
                    // Get the calling scope
                    System.Reflection.MethodBase method =
                         (new StackFrame(2)).GetMethod();
                    // The entry reads "Class.Method: message", or "Method: message" for a global or
                    // dynamic method, which has no ReflectedType.
                    string strOneEntry = (method.ReflectedType == null ? "" : method.ReflectedType.Name + ".") + method.Name + ": " + p_strMessage;

                    gfilog_AddLogEntry(landetro_handle.ToUInt32(), p_nLogLevel, strSource, strOneEntry);

                    // Only errors get a call stack listing, framed by start and end marker lines
                    // at level 2.
                    if (p_nLogLevel == GFILOG_TYPE_ERROR)
                    {
                        gfilog_log_w(landetro_handle.ToUInt32(),
                                    GFILOG_LEVEL_2,
                                    GFILOG_LEVEL_REFRESH,
                                    IntPtr.Zero,
                                    0,
                                    "CALL STACK LISTING :",
                                    "");
                        // The trace also skips two frames, so the listing starts at the same
                        // caller that was named in the entry.
                        StackTrace st = new StackTrace(2);
                        StackFrame[] frames = st.GetFrames();
                        foreach (StackFrame e in frames)
                        {
                            String strStackLog = "";
                            System.Reflection.MethodBase frameMethod = e.GetMethod();
                            if (frameMethod != null)
                            {
                                strStackLog = (frameMethod.ReflectedType == null ? "" : frameMethod.ReflectedType.Name + ".") + frameMethod.Name;
                            }
                            gfilog_log_w(landetro_handle.ToUInt32(),
                                        GFILOG_LEVEL_2,
                                        GFILOG_LEVEL_REFRESH,
                                        IntPtr.Zero,
                                        0,
                                        strStackLog,
                                        "");
                        }

                        gfilog_log_w(landetro_handle.ToUInt32(),
                            GFILOG_LEVEL_2,
                                    GFILOG_LEVEL_REFRESH,
                                    IntPtr.Zero,
                                    0,
                                    "CALL STACK LISTING END.",
                                    "");
                    }

                    // safe to just call. will exit w/o impact if no resources in
                    // use. used to free up locks if no other outstanding calls or
                    // to free log files of out pipe handles
                    gfilog_stop(landetro_handle.ToUInt32());
                }
            }
        }

        ///---------------------------------------------------------------------

        /// <summary>
        /// to load branding string from ApiStr DLL
        /// </summary>
        ///
        ///---------------------------------------------------------------------		
        static string LoadBrandingString(int StringID)
        {
            IntPtr buffer = IntPtr.Zero;
            try
            {
                // The buffer holds 1024 UTF-16 characters (2048 bytes), which matches the count
                // passed as the maximum.
                buffer = Marshal.AllocHGlobal(1024 * 2);
                LoadBrandingString(StringID, buffer, 1024);

                // This reads up to the first null character.
                string strValue = Marshal.PtrToStringUni(buffer);

                return strValue;
            }
            catch (Exception)
            {
                // Any failure, including a missing apistrings.dll, gives an empty string, which
                // callers treat as meaning no branding.
                return "";
            }
            finally
            {
                // FreeHGlobal ignores IntPtr.Zero, left when the allocation itself failed.
                Marshal.FreeHGlobal(buffer);
            }
        }


    }
}
