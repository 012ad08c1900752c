using Bricscad.ApplicationServices;
using EGSolar;
using Licence;

namespace TorreMex
{
    /// <summary>
    /// Activates the licence through the licence service; when the service refuses, the
    /// application runs in trial mode and the user is told so on the command line.
    /// </summary>
    public class EGCmdLicActivate
    {
        public void Run()
        {
            if (!LicenceService.Activate())
            {
                EGSolarApp.Instance().TrialMode = true;
                Application.DocumentManager.MdiActiveDocument.Editor.WriteMessage(
                    "\n" + LicenceService.RefusalReason + " EGSolar runs in trial mode: arrays added now are removed when the drawing is saved.\n");
            }
        }
    }
}
