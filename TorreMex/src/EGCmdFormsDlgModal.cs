/*
 * Base for document commands shown in a modal dialog. Excute builds an EGFormsDlgHost from Title
 * and MainUserControl, routes its OK, Cancel and Closing events to virtual handlers, and blocks in
 * ShowDialog until the dialog closes. Subclasses set MainUserControl and then call base.Excute.
 */
using Microsoft.Win32;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using EGSolar;
using EGSolarUI;
using ERXBase;

namespace TorreMex
{
    public abstract class EGCmdFormsDlgModal : EGCmdDocbased
    {
        protected abstract string Title { get; }
        protected UserControl MainUserControl { get; set; }
        protected EGFormsDlgHost FormsDlgHost { get; private set; }

        /// <summary>
        /// MainUserControl is read here, so it must be set before this runs.
        /// </summary>
        protected override void Excute()
        {
            FormsDlgHost = new EGFormsDlgHost(Title, MainUserControl);
            FormsDlgHost.OKClicked += m_theDlgHost_OKClicked;
            FormsDlgHost.CancelClicked += m_theDlgHost_CancelClicked;
            FormsDlgHost.Closing += m_theDlgHost_Closing;

            FormsDlgHost.ShowDialog();
        }

        private void m_theDlgHost_ApplyClicked(object sender, RoutedEventArgs e)
        {
            ApplyClicked(sender, e);
        }

        /// <summary>
        /// On close, WindowClosing runs first and CloseClicked after it.
        /// </summary>
        private void m_theDlgHost_Closing(object sender, CancelEventArgs e)
        {
            WindowClosing(sender, e);
            CloseClicked(sender, e);
        }

        /// <summary>
        /// The default close behaviour cancels the pending CAD interaction; the overrides in these
        /// commands call it themselves as well.
        /// </summary>
        protected virtual void WindowClosing(object sender, CancelEventArgs e)
        {
            ERXBcadHelper.CancelLastBricsCADInteraction();
        }

        private void m_theDlgHost_CancelClicked(object sender, RoutedEventArgs e)
        {
            CancelClicked(sender, e);
        }

        protected virtual void ApplyClicked(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void CancelClicked(object sender, RoutedEventArgs e)
        {
        }

        protected virtual void CloseClicked(object sender, CancelEventArgs e)
        {

        }

        private void m_theDlgHost_OKClicked(object sender, RoutedEventArgs e)
        {
            OKClicked(sender, e);
        }

        protected virtual void OKClicked(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Does nothing before Excute has created FormsDlgHost.
        /// </summary>
        protected void Close()
        {
            FormsDlgHost?.Close();
        }
    }
}
