/*
 * Backs an IErrorMessage dialog view with two bindable values, a source string and a flag. Each
 * raises a property change notification only when the assigned value differs from the stored one.
 */
namespace Torritix.Tuning.SQLSvr.Applications.Common.ViewModels
{
    using Torritix.Tuning.Common.Applications.ViewModels;
    using Torritix.Tuning.SQLSvr.Applications.Common.Interfaces;
    using Torritix.Tuning.SQLSvr.Applications.Common.Views;

    /// <summary>
    /// view model of the frmMessage form
    /// </summary>
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    [System.ComponentModel.Composition.Export()]
    public class frmMessageViewModel : DialogViewModelBase<IErrorMessage>
    {
        /// <summary>
        /// Both fields start at their defaults, null and false, until a caller assigns them.
        /// </summary>
        private string FInvalidTraceSource;
        private bool FIsTraceTableSource;

        /// <summary>
        /// Initializes a new instance of the frmMessageViewModel class
        /// </summary>
        /// <param name="aView">the view objcet</param>
        [System.ComponentModel.Composition.ImportingConstructor]
        public frmMessageViewModel(IErrorMessage aView)
            : base(aView)
        {
        }

        /// <summary>
        /// Gets or sets the InvalidTraceSource.
        /// </summary>
        public string InvalidTraceSource
        {
            get
            {
                return this.FInvalidTraceSource;
            }

            set
            {
                // String equality compares by value, so assigning an equal string raises no
                // notification, while null and an empty string count as different.
                if (this.FInvalidTraceSource != value)
                {
                    this.FInvalidTraceSource = value;
                    this.RaisePropertyChanged(() => this.InvalidTraceSource);
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsTraceTableSource.
        /// </summary>
        public bool IsTraceTableSource
        {
            get
            {
                return this.FIsTraceTableSource;
            }

            set
            {
                // Reassigning the same flag value raises no notification.
                if (this.FIsTraceTableSource != value)
                {
                    this.FIsTraceTableSource = value;
                    this.RaisePropertyChanged(() => this.IsTraceTableSource);
                }
            }
        }
    }
}
