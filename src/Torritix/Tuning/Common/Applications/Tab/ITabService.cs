using Torritix.Tuning.SQLSvr.Business.Common;

namespace Torritix.Tuning.Common.Applications.Tab
{
    /// <summary>
    /// The host program's module tabs.
    /// </summary>
    public interface ITabService
    {
        ITabItem FindTabItem(LabModules aModule);

        void SetTabVisibility(ITabItem aTabItem, bool aVisible);

        void PerformSelectTabModule(LabModules aModule);
    }

    /// <summary>
    /// One module tab of the host program.
    /// </summary>
    public interface ITabItem
    {
        bool Visible { get; }

        LabModules Tag { get; }
    }
}
