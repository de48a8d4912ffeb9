namespace Torritix.Tuning.SQLSvr.Applications.Common.Controllers 
{
    using System;
    using System.Runtime.InteropServices;

    using Torritix.Tuning.Common.Business.DebugLog;

    internal class NetApi32
    {
        public const uint ERROR_SUCCESS = 0;
        public const uint ERROR_MORE_DATA = 234;
        /// <summary>
        /// Same value as ServerType.SV_TYPE_SQLSERVER, the flag both GetSQLServerInfo overloads
        /// pass.
        /// </summary>
        private const uint SV_TYPE_SQLSERVER = 4;
        public enum ServerType : uint
        {
            // Def: All workstation
            SV_TYPE_WORKSTATION = 0x00000001,
            // Def: All machines running Server
            SV_TYPE_SERVER= 0x00000002,
            // Def: Any server running with Microsoft SQL Server
            SV_TYPE_SQLSERVER = 0x00000004,
            // Def: Primary domain controller
            SV_TYPE_DOMAIN_CTRL = 0x00000008,

            // Def: Backup domain controller
            SV_TYPE_DOMAIN_BAKCTRL = 0x00000010,
            // Def: Server running the timesource service
            SV_TYPE_TIME_SOURCE = 0x00000020,
           
            //Def: Apple File Protocol servers
            SV_TYPE_AFP = 0x00000040,
            //Def: Novel servers
            SV_TYPE_NOVELL = 0x00000080,
            // Def: Domain Member
            SV_TYPE_DOMAIN_MEMBER = 0x00000100,

            // Def: Server sharing print queue
            SV_TYPE_PRINTQ_SERVER = 0x00000200,
            // Def: Server running dialin service.
            SV_TYPE_DIALIN_SERVER = 0x00000400,
            // Def: Xenix server
            SV_TYPE_XENIX_SERVER = 0x00000800,
            // Def: Xenix server
            SV_TYPE_SERVER_UNIX = SV_TYPE_XENIX_SERVER,
            // Def: Windows NT server
            SV_TYPE_NT = 0x00001000,
            // Def: All server types
            SV_TYPE_ALL = 0xFFFFFFFF,
        }

        /// <summary>
        /// Field order and types mirror the native level 101 layout, since each entry is read
        /// straight out of native memory.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVER_INFO_101
        {
            /// <summary>
            /// Constant that indentifies the platform id.
            /// </summary>
            public uint sv101_platform_id;
            /// <summary>
            /// null terminated string that identifies the server.
            /// </summary>
            public IntPtr sv101_name;
            /// <summary>
            /// Major version of the software.
            /// </summary>
            public uint sv101_version_major;
            /// <summary>
            /// Minor version number of the software.
            /// </summary>
            public uint sv101_version_minor;
            /// <summary>
            /// Flags that describe the server. 
            /// </summary>
            public uint sv101_type;
            /// <summary>
            /// Null terminated string that describes the server.
            /// </summary>
            public IntPtr sv101_comment;
        } 
        [DllImport("netapi32.dll")]
        public static extern int NetServerEnum(
            [MarshalAs(UnmanagedType.LPWStr)]
            string servername,
            int level,
            out IntPtr bufptr,
            int prefmaxlen,
            ref int entriesread,
            ref int totalentries,
            uint servertype,
            [MarshalAs(UnmanagedType.LPWStr)]
            string domain, 
            ref int resume_handle
            );
        /// <summary>
        /// As a uint this is the same bit pattern as the -1 used for the preferred length.
        /// </summary>
        public const uint MAX_PREFERRED_LENGTH = 0xFFFFFFFF;

        /// <summary>
        /// Frees the buffer allocated by other APIs.
        /// </summary>
        /// <param name="buffer">Buffer.</param>
        [DllImport("netapi32.dll")]
        public static extern int NetApiBufferFree(IntPtr buffer);
        [DllImport("Netapi32", CharSet = CharSet.Unicode)]
        private static extern int NetMessageBufferSend(
                 string servername,
                 string msgname,
                 string fromname,
                 string buf,
                 int buflen);
        public static ServerInfo[] GetServerInfo(string domain, ServerType stype)
        {
            // A null server name makes the enumeration run on the local computer.
            string pszServer = null;
            ServerInfo[] returnstatus = null;
            int dwLevel = 101;
            IntPtr lpBuffer;
            // -1 passed as an int is the MAX_PREFERRED_LENGTH bit pattern, asking the API to
            // allocate as much as the whole list needs.
            int dwPrefMaxLen = -1;
            int dwEntriesRead = 0;
            int dwTotalEntries = 0;
            uint dwServerType = (uint)stype;
            // The resume handle starts at zero and is never passed back, so only the first batch
            // returned is ever read.
            int dwResumeHandle = 0;
            int retVal = NetApi32.NetServerEnum(
                             pszServer,             //name of target server
                              dwLevel,               //sv_101 level
                              out lpBuffer,          // buffer to recieve data 
                              dwPrefMaxLen,          // prefered max len 
                              ref dwEntriesRead,     //entries read out of total entries available
                              ref dwTotalEntries,    //total number of servers available
                              dwServerType,          // servers to Enumerate 
                              domain,                //Domain parameter
                              ref dwResumeHandle);
            TBaseLogMessage.SendLog(LogCategory.TraceInfo, "NetServerEnum ? " + retVal);
            // Partial data still yields results: ERROR_MORE_DATA, or any code with entries read,
            // is treated as success and only the entries actually read are copied.
            if (retVal == NetApi32.ERROR_SUCCESS || retVal == NetApi32.ERROR_MORE_DATA || dwEntriesRead > 0)
            {
                Type t = typeof(SERVER_INFO_101);
                int offset = Marshal.SizeOf(t);
                // Elements are assigned field by field in place, which relies on ServerInfo being
                // a value type; an array of a reference type would hold nulls here.
                returnstatus  = new ServerInfo[dwEntriesRead];
                for (int i = 0; i < dwEntriesRead; i++)
                {
                    // Entries sit back to back in one native buffer, so entry i starts at i times
                    // the struct size; the 64-bit arithmetic keeps the address from overflowing on
                    // 64-bit processes.
                    System.IntPtr newItemPtr = new System.IntPtr(lpBuffer.ToInt64() + (long)i * offset);
                    // now get the structure 
                    SERVER_INFO_101 Server_Info = (SERVER_INFO_101)Marshal.PtrToStructure(newItemPtr, t);
                    // The name and comment pointers point into the same native buffer, so both
                    // strings must be copied out before the buffer is freed below.
                    returnstatus[i].ServerName = Marshal.PtrToStringUni(Server_Info.sv101_name);
                    // The platform id is cast straight to PlatformID, so values outside that enum
                    // are kept as unnamed numbers.
                    returnstatus[i].Platform = (PlatformID)Server_Info.sv101_platform_id;
                    returnstatus[i].MajorVersion = Server_Info.sv101_version_major;
                    returnstatus[i].MinorVersion = Server_Info.sv101_version_minor;
                    returnstatus[i].Type = Server_Info.sv101_type;
                    returnstatus[i].Comment = Marshal.PtrToStringUni(Server_Info.sv101_comment);
                }
            }
            // The buffer is freed on every path, including failure; the result stays null when the
            // call fails and nothing was read.
            NetApi32.NetApiBufferFree(lpBuffer);
            return returnstatus;
        } 
        public static ServerInfo[] GetSQLServerInfo(string domain)
        {
            return NetApi32.GetServerInfo(domain, ServerType.SV_TYPE_SQLSERVER);
        }
        public static ServerInfo[] GetSQLServerInfo()
        {
            // A null domain enumerates the primary domain of the local computer.
            return NetApi32.GetServerInfo(null, ServerType.SV_TYPE_SQLSERVER);
        }

    }
}
