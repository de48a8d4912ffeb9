/*
 * View model for the filter control view, exported by MEF as a new instance for each import and
 * built with the view it binds to; it holds the filter criteria rows shown in that view.
 */
using System.ComponentModel.Composition;
using System.Waf.Applications;
using Quest.Tuning.SQLSvr.Applications.Common.Views;
using System.Collections.ObjectModel;
using Quest.Tuning.SQLSvr.Applications.Common.DataModels;

namespace Quest.Tuning.SQLSvr.Applications.Common.ViewModels
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FilterControlViewModel : ViewModel<IFilterControl>
    {
        private ObservableCollection<FilterCriteriaDataModel> FActualFilterCriteriaCollection;
        [ImportingConstructor]
        public FilterControlViewModel(IFilterControl aView)
            : base(aView)
        {
        }
        public ObservableCollection<FilterCriteriaDataModel> ActualFilterCriteriaCollection
        {
            get { return FActualFilterCriteriaCollection; }
            set 
            {
                // Notifies only when a different collection instance is assigned; adding or
                // removing items inside the collection is reported by the collection itself.
                if (FActualFilterCriteriaCollection != value)
                {
                    FActualFilterCriteriaCollection = value;
                    RaisePropertyChanged(() => ActualFilterCriteriaCollection);
                }
            }
        }

    }
}
