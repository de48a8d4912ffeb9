/*
 * Declares one call that shows a help topic chosen by integer identifier.
 */
namespace Torritix.Tuning.SQLSvr.Applications.Common.Interfaces
{
    public interface IHelpService
    {
        void ShowSqlHelpTopic(int aID);
    }
}
