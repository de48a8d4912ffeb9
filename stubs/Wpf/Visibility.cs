// Stand-in for WPF's System.Windows.Visibility (PresentationCore), which Mono does not ship.
// Only this enum is provided, so the view models that hold it load; no other WPF type is here.
namespace System.Windows
{
    public enum Visibility : byte
    {
        Visible = 0,
        Hidden = 1,
        Collapsed = 2
    }
}
