/*
 * Two plain structs carrying server facts: platform, name, major and minor version numbers, a
 * numeric type and a comment.
 */
using System;
using System.ComponentModel.Composition;
using Quest.Tuning.SQLSvr.Business.Common.ConnecProfile;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;

namespace Quest.Tuning.SQLSvr.Applications.Common.Controllers
{
    public struct ServerInfo
    {
        public PlatformID Platform;
        public string ServerName;
        public uint MajorVersion;
        public uint MinorVersion;
        public uint Type;
        public string Comment;
    };
    /// <summary>
    /// Has the same fields as ServerInfo plus domain, IP address, a row visibility flag and version
    /// text; the two structs are unrelated types.
    /// </summary>
    public struct ServerInfo2
    {
        public PlatformID Platform;
        public string ServerName;
        public uint MajorVersion;
        public uint MinorVersion;
        public uint Type;
        public string Comment;
        public string DomainName;
        public string IPAddress;
        public bool RowVisiable;
        public string Version;
    };
}
