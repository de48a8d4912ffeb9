using System.ComponentModel.Composition;

namespace Torritix.Tuning.SQLSvr.ConnectionPoolWrapper
{
    /// <summary>
    /// The connection layer's settings shared with the WPF application; one instance for the
    /// whole container.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class TWpfQSOI
    {
        /// <summary>
        /// Whether the connection layer writes its debug output.
        /// </summary>
        public bool DebugOn { get; set; }
    }
}
