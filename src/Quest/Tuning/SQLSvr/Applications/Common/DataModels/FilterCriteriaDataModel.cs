/*
 * Wraps a FilterCriteria domain object for binding. Each property reads and writes the wrapped
 * object and raises PropertyChanged only when the new value differs, and the choice lists are
 * passed through as the domain object's own observable collections. One constructor builds an
 * action row that carries an add command, and another builds an operator row that carries a remove
 * command. Both first run the default constructor, whose criteria object is then replaced.
 * Equality and hashing follow the wrapped criteria.
 */
using System;
using System.Windows.Input;
using System.Waf.Applications;
using System.Collections.ObjectModel;
using Quest.Tuning.SQLSvr.Domain.Common;

namespace Quest.Tuning.SQLSvr.Applications.Common.DataModels
{
    public class FilterCriteriaDataModel : DataModel
    {
        private FilterCriteria FFilterCritera;
        public FilterCriteria FilterCritera
        {
            get { return this.FFilterCritera; }
        }

        private ICommand FAddFilterCriteiaCommand;
        private ICommand FRemoveFilterCriteriaCommand;

        public FilterCriteriaDataModel()
        {
            FFilterCritera = new FilterCriteria();
        }

        public FilterCriteriaDataModel(string aActionName, ICommand addFilterCriteriaCommand)
            : this()
        {
            if (addFilterCriteriaCommand == null)
            {
                // A null command throws before any criteria is built, so an action row always
                // carries an add command.
                throw new ArgumentNullException("addFilterCriteriaCommand");
            }
            AddFilterCriteiaCommand = addFilterCriteriaCommand;
            FFilterCritera = new FilterCriteria(aActionName);
        }

        public FilterCriteriaDataModel(string aOperatorName, string aOperatorType,string aOperatorValue,ICommand aRemoveCriteriaCommand):this()
        {
            if (aRemoveCriteriaCommand == null)
            {
                throw new ArgumentNullException("aRemoveCriteriaCommand");
            }
            RemoveFilterCriteriaCommand = aRemoveCriteriaCommand;
            // Replaces the empty criteria created by this() with one holding the operator name,
            // type and value.
            FFilterCritera = new FilterCriteria(aOperatorName, aOperatorType, aOperatorValue);

        }

        public ICommand AddFilterCriteiaCommand
        {
            get { return FAddFilterCriteiaCommand; }
            set
            {
                // ICommand values are compared by reference, so assigning the same command
                // instance again raises no notification.
                if (FAddFilterCriteiaCommand != value)
                {
                    FAddFilterCriteiaCommand = value;
                    // This string must match the property name exactly for bindings to update.
                    RaisePropertyChanged("AddFilterCriteiaCommand");
                }
            }
        }
        public ICommand RemoveFilterCriteriaCommand
        {
            get { return FRemoveFilterCriteriaCommand; }
            set
            {
                if (FRemoveFilterCriteriaCommand != value)
                {
                    FRemoveFilterCriteriaCommand = value;
                    RaisePropertyChanged("RemoveFilterCriteriaCommand");
                }
            }
        }
        
        #region FilterCriteria Member
        /// <summary>
        /// Each setter writes straight into the wrapped FilterCriteria, so changes made here are
        /// also visible through FilterCritera.
        /// </summary>
        public string ID
        {
            get { return FFilterCritera.ID; }
            set { if (FFilterCritera.ID != value) { FFilterCritera.ID = value; RaisePropertyChanged(() => ID); } }
        }
        public string ParentID
        {
            get { return FFilterCritera.ParentID; }
            set { if (FFilterCritera.ParentID != value) { FFilterCritera.ParentID = value; RaisePropertyChanged(() => ParentID); } }
        }
        public bool IsRootNood
        {
            get { return FFilterCritera.IsRootNood; }
            set { if (FFilterCritera.IsRootNood != value) { FFilterCritera.IsRootNood = value; RaisePropertyChanged(() => IsRootNood); } }
        }

        /// <summary>
        /// FilterDisplay values are compared with !=, which is reference equality unless
        /// FilterDisplay overloads that operator.
        /// </summary>
        public FilterDisplay ActionName
        {
            get { return FFilterCritera.ActionName; }
            set { if (FFilterCritera.ActionName != value) { FFilterCritera.ActionName = value; RaisePropertyChanged(() => ActionName); } }
        }
        public FilterDisplay OperatorName
        {
            get { return FFilterCritera.OperatorName; }
            set { if (FFilterCritera.OperatorName != value) { FFilterCritera.OperatorName = value; RaisePropertyChanged(() => OperatorName); } }
        }
        public FilterDisplay OperatorType
        {
            get { return FFilterCritera.OperatorType; }
            set { if (FFilterCritera.OperatorType != value) { FFilterCritera.OperatorType = value; RaisePropertyChanged(() => OperatorType); } }
        }
        public string OperatorValue
        {
            get { return FFilterCritera.OperatorValue; }
            set { if (FFilterCritera.OperatorValue != value) { FFilterCritera.OperatorValue = value; RaisePropertyChanged(() => OperatorValue); } }
        }

        /// <summary>
        /// No change notification is raised here; the lists raise their own collection events.
        /// </summary>
        public ObservableCollection<FilterDisplay> ActionNames
        {
            get { return FFilterCritera.ActionNames; }
        }
        public ObservableCollection<FilterDisplay> OperatorNames
        {
            get { return FFilterCritera.OperatorNames; }
        }
        public ObservableCollection<FilterDisplay> OperatorTypes
        {
            get { return FFilterCritera.OperatorTypes; }
        }


       #endregion
        /// <summary>
        /// Hashes the wrapped criteria, as Equals compares them.
        /// </summary>
        public override int GetHashCode()
        {
            return FilterCritera.GetHashCode();
        }
        public override bool Equals(object obj)
        {
            // Null or any other type compares unequal; otherwise two wrappers are equal when their
            // criteria's Equals says so, which is what collection Contains and Remove will match
            // on.
            FilterCriteriaDataModel lOtherCriteria = obj as FilterCriteriaDataModel;
            return (lOtherCriteria != null) && lOtherCriteria.FilterCritera.Equals(FilterCritera);
        }


    }
}
