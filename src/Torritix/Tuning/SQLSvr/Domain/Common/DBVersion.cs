using System;

namespace Torritix.Tuning.SQLSvr.Domain.Common
{
    /// <summary>
    /// The groups of server versions that change which features can be used.
    /// </summary>
    public enum DBVersionCategories
    {
        SQLAzure,
        NoPlanGuideSupport,
        NoVirtualIndexSupport,
        StandardEditionSysAdmin
    }

    /// <summary>
    /// A server's version, edition and engine edition, as SERVERPROPERTY reports them.
    /// </summary>
    public class DBVersion
    {
        private const int C_EngineEdition_SQLAzure = 5;

        public DBVersion(string aProductVersion, string aEdition, int aEngineEdition)
        {
            ProductVersion = aProductVersion;
            Edition = aEdition;
            EngineEdition = aEngineEdition;
            MajorVersion = int.Parse(aProductVersion.Split('.')[0]);
        }

        public string ProductVersion { get; private set; }

        public int MajorVersion { get; private set; }

        public string Edition { get; private set; }

        public int EngineEdition { get; private set; }

        /// <summary>
        /// SQL Azure is engine edition 5. Plan guides and virtual indexes need version 9 or later,
        /// and SQL Azure has no virtual indexes either.
        /// </summary>
        public bool MatchVersionCategory(DBVersionCategories aCategory)
        {
            switch (aCategory)
            {
                case DBVersionCategories.SQLAzure:
                    return EngineEdition == C_EngineEdition_SQLAzure;
                case DBVersionCategories.NoPlanGuideSupport:
                    return MajorVersion < 9;
                case DBVersionCategories.NoVirtualIndexSupport:
                    return MajorVersion < 9 || EngineEdition == C_EngineEdition_SQLAzure;
                case DBVersionCategories.StandardEditionSysAdmin:
                    return Edition.StartsWith("Standard", StringComparison.OrdinalIgnoreCase);
                default:
                    return false;
            }
        }
    }
}
