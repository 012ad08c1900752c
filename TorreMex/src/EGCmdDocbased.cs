/*
 * Lets a command run only when the base check passes and a current solar document exists; without
 * one it logs an error and the command is refused.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using EGSolar;
using EGBase;

namespace TorreMex
{
    public abstract class EGCmdDocbased : EGCmdTrialMode
    {
        protected override bool CanExcute()
        {
            return base.CanExcute() && IsValidEGDocument();
        }

        private bool IsValidEGDocument()
        {
            bool status = EGSolarApp.Instance().TheDocument != null;
            if (!status)
            {
                EGLogger.Instance().Log.Error("No Current SolarDocument");
            }
            return status;
        }
    }
}
