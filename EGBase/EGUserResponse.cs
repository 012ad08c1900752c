namespace EGBase
{
    public enum UserResponseResult
    {
        YES,
        NO
    }

    /// <summary>
    /// Asks the user a question; the application holds one and the UI supplies it.
    /// </summary>
    public interface IEGUserResponse
    {
        UserResponseResult GetYesNoConfirmation(string message, string caption);
    }
}
