/*
 * Declares one call that maps a profile string to a string.
 */
namespace Torritix.Tuning.SQLSvr.Applications.Common.Interfaces
{
    public interface IConnectionProcService
    {
        string ReverseConnectionString(string aProfile);
    }
}
