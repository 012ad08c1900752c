/*
 * Shows the current panel library in a modal dialog whose control is bound to the library object
 * itself.
 */
using EGSolar;
using EGSolarUI;
using System.Windows;

namespace TorreMex
{
    internal class EGCmdAllPanels : EGCmdFormsDlgModal
    {
        private UCPanelLibrary UCPanelLib = null;

        public EGCmdAllPanels()
        {
        }

        protected override void Excute()
        {
            SetupUI();
            base.Excute();
        }

        private void SetupUI()
        {
            UCPanelLib = new UCPanelLibrary();
            UCPanelLib.DataContext = EGSolarApp.Instance().TheDocument.CurrentPanelLibrary;
            MainUserControl = UCPanelLib;
        }

        /// <summary>
        /// OK only closes the dialog; this command saves nothing itself.
        /// </summary>
        protected override void OKClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        protected override void CancelClicked(object sender, RoutedEventArgs e)
        {
        }

        protected override string Title
        {
            get
            {
                return "All Panels";
            }
        }
    }
}
