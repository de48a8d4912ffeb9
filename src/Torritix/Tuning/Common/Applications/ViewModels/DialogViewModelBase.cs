using System.Waf.Applications;
using Torritix.Tuning.Common.Applications.DataModels;

namespace Torritix.Tuning.Common.Applications.ViewModels
{
    /// <summary>
    /// A view model shown as a dialog. Its close buttons live in OpenCloseDataModel, which a
    /// derived class may build with its own gates by overriding InitializeOpenCloseDataModel.
    /// </summary>
    public abstract class DialogViewModelBase<TView> : ViewModel<TView> where TView : IView
    {
        protected DialogViewModelBase(TView aView)
            : base(aView)
        {
            InitializeOpenCloseDataModel();
        }

        public DialogBaseDataModel OpenCloseDataModel { get; protected set; }

        /// <summary>
        /// By default both OK and Cancel are always enabled.
        /// </summary>
        protected virtual void InitializeOpenCloseDataModel()
        {
            OpenCloseDataModel = new DialogBaseDataModel(() => true, () => true);
        }
    }
}
