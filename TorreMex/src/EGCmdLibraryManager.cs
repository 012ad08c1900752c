/*
 * Runs the library manager dialog; it derives from EGCmdTrialMode, not EGCmdDocbased, so it needs
 * no open solar document.
 */
using Microsoft.Win32;
using System.Windows;
using System.Windows.Controls;
using EGSolar;
using EGSolarUI;
using ERXBase;
using EGBase;

namespace TorreMex
{
    public class EGCmdLibraryManager : EGCmdTrialMode
    {
        protected override void Excute()
        {
            UCLibraryManager libMngr = new UCLibraryManager();
            libMngr.DataContext = EGSolarApp.Instance().LibManager;
            EGFormsDlgHost diag = new EGFormsDlgHost("Library Manager", libMngr);

            // OK publishes the libraries added in the dialog, and any other result discards them;
            // deleted libraries are then merged with the outcome passed in.
            var isOK = diag.ShowDialog() == System.Windows.Forms.DialogResult.OK;
            if (isOK)
            {
                EGSolarApp.Instance().LibManager.PublishPanelLibraries(libMngr.AddedLiberiesInMemory);
            }
            else
            {
                EGSolarApp.Instance().LibManager.RemoveLibs(libMngr.AddedLiberiesInMemory);
            }
            EGSolarApp.Instance().LibManager.MergeDeletedLibraries(isOK);
        }
    }
}
