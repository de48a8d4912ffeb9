/*
 * Gives the refine bar's filter rows and drop-down texts value equality, so they can be compared
 * and found by content rather than by reference. FilterDisplay wraps one text and compares by it.
 * FilterCriteria holds either an action name or an operator name, type and value, and each single
 * display it is built with is also placed in its matching collection.
 */
using System.Collections.ObjectModel;

namespace Torritix.Tuning.SQLSvr.Domain.Common
{
    /// <summary>
    /// One text shown in a filter drop-down. Two displays with the same text are equal.
    /// </summary>
    public class FilterDisplay
    {
        public FilterDisplay(string aName)
        {
            Name = aName;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }

        public override bool Equals(object obj)
        {
            FilterDisplay lOther = obj as FilterDisplay;
            return lOther != null && lOther.Name == Name;
        }

        public override int GetHashCode()
        {
            // A null Name hashes to 0, which is consistent with Equals treating two null names as
            // equal.
            return Name == null ? 0 : Name.GetHashCode();
        }

        public static bool operator ==(FilterDisplay aLeft, FilterDisplay aRight)
        {
            // object.Equals handles nulls: two nulls are equal, one null is not, and otherwise the
            // overridden Equals compares the names.
            return object.Equals(aLeft, aRight);
        }

        public static bool operator !=(FilterDisplay aLeft, FilterDisplay aRight)
        {
            return !object.Equals(aLeft, aRight);
        }
    }

    /// <summary>
    /// One row of the refine bar's filter: either an action row, or a criterion of an operator,
    /// an operator type and a value. Two criteria with the same ids and texts are equal.
    /// </summary>
    public class FilterCriteria
    {
        public FilterCriteria()
        {
            ActionNames = new ObservableCollection<FilterDisplay>();
            OperatorNames = new ObservableCollection<FilterDisplay>();
            OperatorTypes = new ObservableCollection<FilterDisplay>();
        }

        public FilterCriteria(string aActionName)
            : this()
        {
            ActionName = new FilterDisplay(aActionName);
            // The same instance goes into the list, so the selection and the list item match both
            // by reference and by text.
            ActionNames.Add(ActionName);
        }

        public FilterCriteria(string aOperatorName, string aOperatorType, string aOperatorValue)
            : this()
        {
            OperatorName = new FilterDisplay(aOperatorName);
            OperatorNames.Add(OperatorName);
            OperatorType = new FilterDisplay(aOperatorType);
            OperatorTypes.Add(OperatorType);
            OperatorValue = aOperatorValue;
        }

        public string ID { get; set; }

        public string ParentID { get; set; }

        public bool IsRootNood { get; set; }

        public FilterDisplay ActionName { get; set; }

        public FilterDisplay OperatorName { get; set; }

        public FilterDisplay OperatorType { get; set; }

        public string OperatorValue { get; set; }

        public ObservableCollection<FilterDisplay> ActionNames { get; private set; }

        public ObservableCollection<FilterDisplay> OperatorNames { get; private set; }

        public ObservableCollection<FilterDisplay> OperatorTypes { get; private set; }

        public override bool Equals(object obj)
        {
            FilterCriteria lOther = obj as FilterCriteria;
            // The FilterDisplay fields are compared through the overloaded ==, that is, by text;
            // the three collections are not compared.
            return lOther != null
                && lOther.ID == ID
                && lOther.ParentID == ParentID
                && lOther.IsRootNood == IsRootNood
                && lOther.ActionName == ActionName
                && lOther.OperatorName == OperatorName
                && lOther.OperatorType == OperatorType
                && lOther.OperatorValue == OperatorValue;
        }

        public override int GetHashCode()
        {
            // Only ID and OperatorValue are hashed, a subset of the fields Equals compares, so
            // equal criteria always share a hash; null is hashed as an empty string.
            return (ID ?? string.Empty).GetHashCode() ^ (OperatorValue ?? string.Empty).GetHashCode();
        }
    }
}
