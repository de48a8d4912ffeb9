/*
 * Declares one contract: take a profile string, return a string.
 */
namespace Quest.Tuning.SQLSvr.Applications.Common.Interfaces
{
    public interface IConnectionProcService
    {
        string ReverseConnectionString(string aProfile);
    }
}
