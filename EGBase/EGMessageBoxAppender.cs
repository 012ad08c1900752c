using System.Windows.Forms;
using log4net.Appender;
using log4net.Core;

namespace EGBase
{
    /// <summary>
    /// Shows each user-log message in a WinForms message box.
    /// </summary>
    public class EGMessageBoxAppender : AppenderSkeleton
    {
        protected override void Append(LoggingEvent loggingEvent)
        {
            MessageBoxIcon icon = loggingEvent.Level >= Level.Error ? MessageBoxIcon.Error : MessageBoxIcon.Information;
            MessageBox.Show(loggingEvent.RenderedMessage, "EGSolar", MessageBoxButtons.OK, icon);
        }
    }
}
