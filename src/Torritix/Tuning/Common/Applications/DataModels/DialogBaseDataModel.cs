using System;
using System.Waf.Applications;
using System.Windows.Input;

namespace Torritix.Tuning.Common.Applications.DataModels
{
    /// <summary>
    /// The close buttons of a dialog. OK sets WindowCloseResult to true and Cancel sets it to
    /// false, each only while its gate allows; the view closes when the result is set.
    /// </summary>
    public class DialogBaseDataModel : DataModel
    {
        private readonly DelegateCommand FOKCommand;
        private readonly DelegateCommand FCancelCommand;
        private bool? FWindowCloseResult;

        public DialogBaseDataModel(Func<bool> aCanCancel, Func<bool> aCanOK)
        {
            FCancelCommand = new DelegateCommand(() => WindowCloseResult = false, aCanCancel);
            FOKCommand = new DelegateCommand(() => WindowCloseResult = true, aCanOK);
        }

        public ICommand OKCommand
        {
            get { return FOKCommand; }
        }

        public ICommand CancelCommand
        {
            get { return FCancelCommand; }
        }

        public bool? WindowCloseResult
        {
            get { return FWindowCloseResult; }
            set
            {
                if (FWindowCloseResult != value)
                {
                    FWindowCloseResult = value;
                    RaisePropertyChanged(() => WindowCloseResult);
                }
            }
        }
    }
}
