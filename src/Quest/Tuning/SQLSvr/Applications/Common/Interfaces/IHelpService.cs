/*
 * Declares one contract that takes an integer identifier and returns nothing.
 */
namespace Quest.Tuning.SQLSvr.Applications.Common.Interfaces
{
    public interface IHelpService
    {
        void ShowSqlHelpTopic(int aID);
    }
}
