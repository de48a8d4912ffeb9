namespace Torritix.Tuning.SQLSvr.Applications.Common.DataModels
{
    using System;
    using System.Waf.Applications;
    using Torritix.Tuning.SQLSvr.Domain.Common;
    using System.Windows.Input;

    /// <summary>
    /// this object is the model for the filter criteria control.
    /// </summary>
    public class FilterCriteriaDataModel : DataModel
    {
        /// <summary>
        /// The FFilterCriteria is to display the query action information exclude the New and Remove buttion functions.
        /// </summary>
        private FilterCriteria FFilterCriteria;

        /// <summary>
        /// The FAddFilterCriteriaCommand is to contain the command that get add new criteria function.
        /// </summary>
        private ICommand FAddFilterCriteriaCommand;

        /// <summary>
        /// The FRemoveFilterCriteriaCommand is to contain the command that get to remove the current search creteria function.
        /// </summary>
        private ICommand FRemoveFilterCriteriaCommand;

        /// <summary>
        /// Gets filter critera model of control
        /// </summary>
        public FilterCriteria FilterCritera
        {
            get { return FFilterCriteria; }
        }

        /// <summary>
        /// Initializes a new instance of the FilterCriteriaDataModel class
        /// </summary>
        public FilterCriteriaDataModel()
        {
            // The parameterless path always leaves a FilterCriteria in place, so every wrapped
            // property below can read it without a null check; the other constructors replace it
            // after this runs.
            this.FFilterCriteria = new FilterCriteria();
        }

        /// <summary>
        /// Initializes a new instance of the FilterCriteriaDataModel class
        /// </summary>
        /// <param name="aActionName">The action name of action list control to initial,the param is require .</param>
        /// <param name="addFilterCriteriaCommand">The add filter criteria command to initial, the param is required.</param>
        public FilterCriteriaDataModel(string aActionName, ICommand addFilterCriteriaCommand)
            : this()
        {
            // The add command is required here because a row built from an action name is the one
            // that offers adding; the remove command stays null on this path.
            if (addFilterCriteriaCommand == null)
            {
                throw new ArgumentNullException("addFilterCriteriaCommand");
            }

            // Assigned through the property so a change notification is raised, though no binding
            // can be attached yet during construction.
            this.AddFilterCriteiaCommand = addFilterCriteriaCommand;
            // Replaces the empty criteria created by this(), so any state set on that first
            // instance is discarded.
            this.FFilterCriteria = new FilterCriteria(aActionName);
        }

        /// <summary>
        /// Initializes a new instance of the FilterCriteriaDataModel class
        /// </summary>
        /// <param name="aOperatorName">The operator name to initial, the param is required.</param>
        /// <param name="aOperatorType">The operator type to initial, the param is required.</param>
        /// <param name="aOperatorValue">The operator value to initial, the param is required.</param>
        /// <param name="aRemoveCriteriaCommand">The remove filter criteria command to initial, the param is required.</param>
        public FilterCriteriaDataModel(string aOperatorName, string aOperatorType, string aOperatorValue, ICommand aRemoveCriteriaCommand)
            : this()
        {
            // A row built from operator name, type and value is the one that offers removal, so
            // its remove command must exist; the add command stays null on this path.
            if (aRemoveCriteriaCommand == null)
            {
                throw new ArgumentNullException("aRemoveCriteriaCommand");
            }

            this.RemoveFilterCriteriaCommand = aRemoveCriteriaCommand;
            // As with the action-name constructor, this discards the criteria made by this() and
            // keeps only the one built from the three operator strings.
            this.FFilterCriteria = new FilterCriteria(aOperatorName, aOperatorType, aOperatorValue);
        }

        /// <summary>
        /// Gets or sets the AddFilterCriteiaCommond
        /// </summary>
        public ICommand AddFilterCriteiaCommand
        {
            get
            {
                return this.FAddFilterCriteriaCommand;
            }

            set
            {
                // Skipping equal assignments keeps bound controls from refreshing when the same
                // command is set again; reference comparison is used for commands.
                if (this.FAddFilterCriteriaCommand != value)
                {
                    this.FAddFilterCriteriaCommand = value;
                    this.RaisePropertyChanged("AddFilterCriteiaCommand");
                }
            }
        }

        /// <summary>
        /// Gets or sets the RemoveFilterCriteriaCommand
        /// </summary>
        public ICommand RemoveFilterCriteriaCommand
        {
            get
            {
                return this.FRemoveFilterCriteriaCommand;
            }

            set
            {
                if (this.FRemoveFilterCriteriaCommand != value)
                {
                    this.FRemoveFilterCriteriaCommand = value;
                    this.RaisePropertyChanged("RemoveFilterCriteriaCommand");
                }
            }
        }

        /// <summary>
        /// Gets or sets the ID of filter criteria
        /// </summary>
        public string ID
        {
            get
            {
                return this.FFilterCriteria.ID;
            }

            set
            {
                // Every wrapped property writes straight through to the shared FilterCriteria and
                // only notifies for this model, so changes made directly on FilterCritera raise no
                // event here.
                if (this.FFilterCriteria.ID != value)
                {
                    this.FFilterCriteria.ID = value;
                    this.RaisePropertyChanged(() => this.ID);
                }
            }
        }

        /// <summary>
        /// Gets or sets the parent ID of filter criteria
        /// </summary>
        public string ParentID
        {
            get
            {
                return this.FFilterCriteria.ParentID;
            }

            set
            {
                if (this.FFilterCriteria.ParentID != value)
                {
                    this.FFilterCriteria.ParentID = value;
                    this.RaisePropertyChanged(() => this.ParentID);
                }
            }
        }

        /// <summary>
        /// Gets or sets the IsRootNood of filter criteria
        /// </summary>
        public bool IsRootNood
        {
            get
            {
                return this.FFilterCriteria.IsRootNood;
            }

            set
            {
                if (this.FFilterCriteria.IsRootNood != value)
                {
                    this.FFilterCriteria.IsRootNood = value;
                    this.RaisePropertyChanged(() => this.IsRootNood);
                }
            }
        }

        /// <summary>
        /// Gets or sets the action name of action list control use in filter criteria processing
        /// </summary>
        public FilterDisplay ActionName
        {
            get
            {
                return this.FFilterCriteria.ActionName;
            }

            set
            {
                // FilterDisplay is compared with the != operator, so whether an unchanged value is
                // skipped depends on how FilterDisplay defines equality.
                if (this.FFilterCriteria.ActionName != value)
                {
                    this.FFilterCriteria.ActionName = value;
                    this.RaisePropertyChanged(() => this.ActionName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the operator name of filter processing
        /// </summary>
        public FilterDisplay OperatorName
        {
            get
            {
                return this.FFilterCriteria.OperatorName;
            }

            set
            {
                if (this.FFilterCriteria.OperatorName != value)
                {
                    this.FFilterCriteria.OperatorName = value;
                    this.RaisePropertyChanged(() => this.OperatorName);
                }
            }
        }

        /// <summary>
        /// Gets or sets the operator type 
        /// </summary>
        public FilterDisplay OperatorType
        {
            get
            {
                return this.FFilterCriteria.OperatorType;
            }

            set
            {
                if (this.FFilterCriteria.OperatorType != value)
                {
                    this.FFilterCriteria.OperatorType = value;
                    this.RaisePropertyChanged(() => this.OperatorType);
                }
            }
        }

        /// <summary>
        /// Gets or sets the operator value 
        /// </summary>
        public string OperatorValue
        {
            get
            {
                return this.FFilterCriteria.OperatorValue;
            }

            set
            {
                if (this.FFilterCriteria.OperatorValue != value)
                {
                    this.FFilterCriteria.OperatorValue = value;
                    this.RaisePropertyChanged(() => this.OperatorValue);
                }
            }
        }

        /// <summary>
        /// Gets the action names of action list control use in filter criteria processing
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FilterDisplay> ActionNames
        {
            get
            {
                // The collections are handed out by reference, so callers that add or remove items
                // change the FilterCriteria lists directly.
                return this.FFilterCriteria.ActionNames;
            }
        }

        /// <summary>
        /// Gets the operator names of filter processing
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FilterDisplay> OperatorNames
        {
            get
            {
                return this.FFilterCriteria.OperatorNames;
            }
        }

        /// <summary>
        /// Gets the operator types 
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<FilterDisplay> OperatorTypes
        {
            get
            {
                return this.FFilterCriteria.OperatorTypes;
            }
        }

        /// <summary>
        /// Gets the hash code to the filter criteria
        /// </summary>
        /// <returns> the wrapped criteria's hash code </returns>
        public override int GetHashCode()
        {
            // Hashes the wrapped criteria, as Equals compares them.
            return FilterCritera.GetHashCode();
        }

        /// <summary>
        /// Determine whether the object equals FilterCriteriaDataModel
        /// </summary>
        /// <param name="obj">The obj to compare</param>
        /// <returns>  true if the obj is the FilterCriteriaDataModel, else false. </returns>
        public override bool Equals(object obj)
        {
            FilterCriteriaDataModel lData = obj as FilterCriteriaDataModel;
            // Equality is delegated to the wrapped criteria, so two separate models over matching
            // criteria count as equal in list lookups such as Contains or Remove.
            return lData != null && lData.FilterCritera.Equals(this.FilterCritera);
        }
    }
}
