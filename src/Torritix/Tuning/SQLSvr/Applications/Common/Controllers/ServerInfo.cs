using System;
using System.Net;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Controllers
{
    /// <summary>
    /// Holds the basic details of one server found while browsing the network.
    /// </summary>
    public struct ServerInfo
    {
        public PlatformID Platform;
        public string ServerName;						// L"\\\\SRVNAME" (Unicode on Windows NT/2000)
        public UInt32 MajorVersion;
        public UInt32 MinorVersion;
        public UInt32 Type;
        public string Comment;							// L"Server comment"(Unicode on Windows NT/2000)
    }

    /// <summary>
    /// Same fields as ServerInfo, plus domain, address, visibility flag and version text used to
    /// filter and show browsed servers.
    /// </summary>
    public struct ServerInfo2
    {
        public PlatformID Platform;
        public string ServerName;						// L"\\\\SRVNAME" (Unicode on Windows NT/2000)
        public UInt32 MajorVersion;
        public UInt32 MinorVersion;
        public UInt32 Type;
        public string Comment;							// L"Server comment"(Unicode on Windows NT/2000)
        public string DomainName;
        public string IPAddress;
        public bool RowVisiable;
        public string Version;
    }
}
