using Bricscad.ApplicationServices;
using log4net.Appender;
using log4net.Core;

namespace ERXBase
{
    /// <summary>
    /// Writes each log message to the command line of the active drawing.
    /// </summary>
    public class ERXBcadLogger : AppenderSkeleton
    {
        public ERXBcadLogger(string name)
        {
            Name = name;
        }

        protected override void Append(LoggingEvent loggingEvent)
        {
            Document doc = Application.DocumentManager.MdiActiveDocument;
            if (doc != null)
            {
                doc.Editor.WriteMessage("\n" + loggingEvent.RenderedMessage);
            }
        }
    }
}
