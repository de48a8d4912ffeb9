/*
 * Covers the filter-criteria rows, the equality that criteria rows use, and the message dialog's
 * OK flow. In the first test, an add command on the root row appends child rows. Each child gets a
 * remove command that takes itself out of the same collection, and the filter view model is given
 * that collection to hold. The equality test shows that Remove on a collection matches a row by
 * its criteria, not by instance. The message test counts which property-change events are raised
 * while the dialog is set up and closed with OK.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Waf.Applications;
using Torritix.Tuning.SQLSvr.Applications.Common.DataModels;
using Torritix.Tuning.SQLSvr.Applications.Common.ViewModels;
using Torritix.Tuning.SQLSvr.Domain.Common;
using Xunit;

namespace Torritix.Tests
{
    public class FilterAndMessageTests
    {
        [Fact]
        public void FilterCriteriaRowsAreAddedAndRemoved()
        {
            using (TestHost lHost = new TestHost())
            {
                FilterControlViewModel lFilter = lHost.Container.GetExportedValue<FilterControlViewModel>();
                // The container wires the view model in as its own view's DataContext.
                Assert.Same(lFilter, lFilter.View.DataContext);
                List<string> lChanged = new List<string>();
                lFilter.PropertyChanged += (s, e) => lChanged.Add(e.PropertyName);

                ObservableCollection<FilterCriteriaDataModel> lRows = new ObservableCollection<FilterCriteriaDataModel>();
                // Each click adds a child whose value is ten times the row count at that moment,
                // and whose ParentID is the root's ID.
                DelegateCommand lAdd = new DelegateCommand(() =>
                {
                    // lRow is declared before it is assigned so the remove lambda can capture it
                    // and later remove this very row.
                    FilterCriteriaDataModel lRow = null;
                    lRow = new FilterCriteriaDataModel("Cost", ">", (lRows.Count * 10).ToString(), new DelegateCommand(() => lRows.Remove(lRow)));
                    lRow.ParentID = lRows[0].ID;
                    lRows.Add(lRow);
                });
                lRows.Add(new FilterCriteriaDataModel("Statement", lAdd) { ID = "root", IsRootNood = true });
                lFilter.ActualFilterCriteriaCollection = lRows;
                // Assigning the collection raises exactly one change event.
                Assert.Equal(new[] { "ActualFilterCriteriaCollection" }, lChanged);
                // ActionName compares equal to a new FilterDisplay holding the same name.
                Assert.Equal(new FilterDisplay("Statement"), lRows[0].ActionName);
                // The root row has no remove command.
                Assert.Null(lRows[0].RemoveFilterCriteriaCommand);

                lRows[0].AddFilterCriteiaCommand.Execute(null);
                // The row count is 1 and then 2, so the values are "10" and "20".
                lRows[0].AddFilterCriteiaCommand.Execute(null);
                Assert.Equal(3, lFilter.ActualFilterCriteriaCollection.Count);
                Assert.Equal("Cost", lRows[1].OperatorName.Name);
                Assert.Equal(">", lRows[2].OperatorType.ToString());
                Assert.Equal("20", lRows[2].OperatorValue);
                Assert.Equal("root", lRows[2].ParentID);
                // Child rows get no add command.
                Assert.Null(lRows[1].AddFilterCriteiaCommand);

                lRows[1].RemoveFilterCriteriaCommand.Execute(null);
                // Only the root gets an ID; the "20" child left at index 1 has none.
                Assert.Equal(new[] { "root", null }, new[] { lRows[0].ID, lRows[1].ID });
                Assert.Equal("20", lRows[1].OperatorValue);
            }
        }

        [Fact]
        public void CriteriaRowsCompareByTheirCriteria()
        {
            DelegateCommand lRemove = new DelegateCommand(() => { });
            FilterCriteriaDataModel lFirst = new FilterCriteriaDataModel("Cost", ">", "10", lRemove);
            FilterCriteriaDataModel lSame = new FilterCriteriaDataModel("Cost", ">", "10", lRemove);
            FilterCriteriaDataModel lOther = new FilterCriteriaDataModel("Cost", "<", "10", lRemove);
            // Rows with the same name, operator and value are equal, even as separate instances.
            Assert.Equal(lFirst, lSame);
            Assert.NotEqual(lFirst, lOther);
            ObservableCollection<FilterCriteriaDataModel> lRows = new ObservableCollection<FilterCriteriaDataModel> { lOther, lSame };
            // Remove goes by equality, so it takes out lSame, which equals lFirst.
            Assert.True(lRows.Remove(lFirst));
            Assert.Same(lOther, Assert.Single(lRows));
        }

        [Fact]
        public void TheMessageDialogShowsItsTraceSourceAndClosesWithOK()
        {
            using (TestHost lHost = new TestHost())
            {
                frmMessageViewModel lMessage = lHost.Container.GetExportedValue<frmMessageViewModel>();
                Assert.Same(lMessage, ((MessageView)lMessage.View).DataContext);
                List<string> lChanged = new List<string>();
                lMessage.PropertyChanged += (s, e) => lChanged.Add(e.PropertyName);
                lMessage.OpenCloseDataModel.PropertyChanged += (s, e) => lChanged.Add(e.PropertyName);

                lMessage.InvalidTraceSource = @"C:\traces\night.trc";
                lMessage.IsTraceTableSource = true;
                // Setting the same value again raises no second event.
                lMessage.IsTraceTableSource = true;
                // The dialog has no result until OK.
                Assert.Null(lMessage.OpenCloseDataModel.WindowCloseResult);
                Assert.True(lMessage.OpenCloseDataModel.OKCommand.CanExecute(null));
                lMessage.OpenCloseDataModel.OKCommand.Execute(null);

                Assert.True(lMessage.OpenCloseDataModel.WindowCloseResult);
                // OK sets WindowCloseResult to true, and the change is raised on
                // OpenCloseDataModel.
                Assert.Equal(new[] { "InvalidTraceSource", "IsTraceTableSource", "WindowCloseResult" }, lChanged);
            }
        }
    }
}
