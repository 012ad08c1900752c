using System.Windows.Forms;
using EGBase;

namespace EGSolarUI
{
    /// <summary>
    /// Answers the application's yes/no questions with a WinForms message box (WinForms only, so
    /// it also runs where WPF is absent).
    /// </summary>
    public class EGMessageboxResponse : IEGUserResponse
    {
        public UserResponseResult GetYesNoConfirmation(string message, string caption)
        {
            DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            return result == DialogResult.Yes ? UserResponseResult.YES : UserResponseResult.NO;
        }
    }
}
