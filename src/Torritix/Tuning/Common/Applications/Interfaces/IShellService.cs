namespace Torritix.Tuning.Common.Applications.Interfaces
{
    /// <summary>
    /// The host program's main window.
    /// </summary>
    public interface IShellService
    {
        object ShellView { get; }
    }
}
