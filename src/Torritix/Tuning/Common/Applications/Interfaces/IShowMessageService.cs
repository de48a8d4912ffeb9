namespace Torritix.Tuning.Common.Applications.Interfaces
{
    /// <summary>
    /// Message boxes of the host program.
    /// </summary>
    public interface IShowMessageService
    {
        void ShowError(object aOwner, string aMessage);

        void ShowError(object aOwner, string aCaption, string aMessage);

        bool ShowYesNoQuestion(object aOwner, string aMessage);
    }
}
