/*
 * Opens a modal dialog listing the solar arrays, with its control bound directly to the current
 * solar document.
 */
using EGSolar;
using EGSolarUI;
using System.Windows;

namespace TorreMex
{
    internal class EGCmdAllArrays : EGCmdFormsDlgModal
    {
        private UCAllArrays UCAllArrays = null;

        public EGCmdAllArrays()
        {
        }

        protected override void Excute()
        {
            // SetupUI must come before base.Excute, which builds the dialog host from
            // MainUserControl.
            SetupUI();
            base.Excute();
        }

        private void SetupUI()
        {
            UCAllArrays = new UCAllArrays();
            UCAllArrays.DataContext = EGSolarApp.Instance().TheDocument;
            MainUserControl = UCAllArrays;
        }

        protected override string Title
        {
            get
            {
                return "All Arrays";
            }
        }
    }
}
