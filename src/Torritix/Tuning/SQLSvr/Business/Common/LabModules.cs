namespace Torritix.Tuning.SQLSvr.Business.Common
{
    /// <summary>
    /// The modules of the host program, each shown in its own tab.
    /// </summary>
    public enum LabModules
    {
        SupportBundle
    }

    /// <summary>
    /// The actions the main tab bar can be asked to run.
    /// </summary>
    public enum MainTabActions
    {
    }
}
