/*
 * Allows the command to run when the base license check passes or trial mode is on.
 */
using EGBase;
using EGSolar;

namespace TorreMex
{
    public abstract class EGCmdTrialMode : EGCmdLicCheck
    {
        protected override bool CanExcute()
        {
            return base.CanExcute() || EGSolarApp.Instance().TrialMode;

        }
    }
}
