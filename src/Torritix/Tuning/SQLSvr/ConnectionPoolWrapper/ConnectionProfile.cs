using System;

namespace Torritix.Tuning.SQLSvr.ConnectionPoolWrapper
{
    /// <summary>
    /// A saved connection: server, sign-in, database and what was learnt when it last connected.
    /// ProfileString identifies it by server, authentication and login.
    /// </summary>
    public class ConnectionProfile : ICloneable
    {
        /// <summary>
        /// A field, not a property, so it can be parsed into directly.
        /// </summary>
        public DateTime LastConnectionTime;

        public ConnectionProfile()
        {
        }

        public ConnectionProfile(ConnectionProfile aProfile)
        {
            ServerName = aProfile.ServerName;
            LoginName = aProfile.LoginName;
            Pin = aProfile.Pin;
            SavePin = aProfile.SavePin;
            AuthMode = aProfile.AuthMode;
            ConnectToDatabase = aProfile.ConnectToDatabase;
            LookupDisplay = aProfile.LookupDisplay;
            ProfileString = aProfile.ProfileString;
            ErrorMessage = aProfile.ErrorMessage;
            PrivilegeUser = aProfile.PrivilegeUser;
            LastConnectionTime = aProfile.LastConnectionTime;
        }

        public string ServerName { get; set; }

        public string LoginName { get; set; }

        /// <summary>
        /// The password.
        /// </summary>
        public string Pin { get; set; }

        /// <summary>
        /// Whether the password is saved with the profile.
        /// </summary>
        public bool SavePin { get; set; }

        public SQLSvrAuthMode AuthMode { get; set; }

        public string ConnectToDatabase { get; set; }

        public string LookupDisplay { get; set; }

        public string ProfileString { get; set; }

        public string ErrorMessage { get; set; }

        /// <summary>
        /// The privilege class of the login: PowerUser, LimitedUser, SQLAzureUser or Not Connected.
        /// </summary>
        public string PrivilegeUser { get; set; }

        public object Clone()
        {
            return new ConnectionProfile(this);
        }
    }
}
