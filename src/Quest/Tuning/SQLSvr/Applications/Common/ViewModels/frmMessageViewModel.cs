/*
 * Dialog view model for an error-message view, created by MEF as a new instance per import
 * together with its view. It holds the invalid trace source text and a flag for whether that
 * source is a trace table, and each raises PropertyChanged only when its value actually changes.
 */
using System.ComponentModel.Composition;
using Quest.Tuning.Common.Applications.ViewModels;
using Quest.Tuning.SQLSvr.Applications.Common.Interfaces;

namespace Quest.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class frmMessageViewModel:DialogViewModelBase<IErrorMessage>
    {
        string FInvalidTraceSource;
        bool FIsTraceTableSource;
        [ImportingConstructor]
        public frmMessageViewModel(IErrorMessage aView) : base(aView) { }

        public string InvalidTraceSource
        {
            get { return FInvalidTraceSource; }
            set
            {
                if (FInvalidTraceSource != value)
                {
                    FInvalidTraceSource = value;
                    RaisePropertyChanged(() => InvalidTraceSource);
                }
            }
        }

        public bool IsTraceTableSource
        {
            get { return FIsTraceTableSource; }
            set
            {
                if (FIsTraceTableSource != value)
                {
                    FIsTraceTableSource = value;
                    RaisePropertyChanged(() => IsTraceTableSource);
                }
            }
        }
    }
}
