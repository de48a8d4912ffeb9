using System.Waf.Applications;

namespace Torritix.Tuning.SQLSvr.Applications.Common.Views
{
    /// <summary>
    /// The message dialog that names an invalid trace source.
    /// </summary>
    public interface IErrorMessage : IView
    {
    }
}
