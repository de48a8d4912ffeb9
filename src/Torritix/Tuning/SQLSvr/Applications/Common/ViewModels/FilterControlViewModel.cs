namespace Torritix.Tuning.SQLSvr.Applications.Common.ViewModels
{
    using System.Collections.ObjectModel;
    using System.ComponentModel.Composition;
    using System.Waf.Applications;
    using Applications.Common.Views;
    using DataModels;

    /// <summary>
    /// refinebar filter control view model
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class FilterControlViewModel : ViewModel<IFilterControl>
    {
        /// <summary>
        /// contains the all filter criteria  of actual plan result including items user added
        /// </summary>
        private ObservableCollection<FilterCriteriaDataModel> FActualFilterCriteriaCollection;

        /// <summary>
        /// Initializes a new instance of the FilterControlViewModel class
        /// </summary>
        /// <param name="aView">the filter control view</param>
        [ImportingConstructor]
        public FilterControlViewModel(IFilterControl aView)
            : base(aView)
        {
        }

        /// <summary>
        /// Gets or sets actual plan filter criteria collection
        /// </summary>
        public ObservableCollection<FilterCriteriaDataModel> ActualFilterCriteriaCollection
        {
            get
            {
                return this.FActualFilterCriteriaCollection;
            }

            set
            {
                // The whole collection instance is swapped and notified; item changes inside it
                // are reported by the ObservableCollection itself, not by this property.
                if (this.FActualFilterCriteriaCollection != value)
                {
                    this.FActualFilterCriteriaCollection = value;
                    this.RaisePropertyChanged(() => this.ActualFilterCriteriaCollection);
                }
            }
        }
    }
}
