/*
 * Command that asks the user to pick one solar array and shows its details in a modal dialog bound
 * to that array.
 */
using EGBase;
using EGSolar;
using EGSolarUI;
using System;
using System.Windows.Controls;

namespace TorreMex
{
    public class EGArrayInfo : EGCmdFormsDlgModal
    {
        protected override string Title => "Array Information";

        protected override void Excute()
        {
            EGSPanelsArray array = EGSolarBcadHelper.SelectSingleArray();
            // The dialog opens only when an array was picked.
            if (array != null)
            {
                UCArrayInfo uc = new UCArrayInfo();
                uc.DataContext = array;
                MainUserControl = uc;
                base.Excute();
            }
            else
            {
                EGLogger.Instance().Log.Error("Selected Entity is not a Solar Array");
            }
        }
    }
}
