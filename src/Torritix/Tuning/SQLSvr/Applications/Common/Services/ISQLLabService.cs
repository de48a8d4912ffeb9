/*
 * Declares one call that takes SQL text and returns nothing.
 */
namespace Torritix.Tuning.SQLSvr.Applications.Common.Services
{
    public interface ISQLLabService
    {
        void Rewrite(string aSQLText);
    }
}
