namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    using System.Waf.Applications;

    /// <summary>The IConnectionManagerView interface provides all methods of the Connection Manager view.</summary>
    public interface IConnectionManagerView : IView
    {
        /// <summary>
        /// Returns the underlying view object, so it can be hosted by its caller.
        /// </summary>
        object GetView();
    }
}
