/*
 * Base for document commands whose dialog stays open without blocking. ShowDialogModeless builds a
 * host from Title, MainUserControl and DialogButtonStyle, routes its OK, Cancel, Apply and Closing
 * events to virtual handlers, and shows it. Subclasses set MainUserControl before that call and
 * override only the handlers they need. The defaults do nothing, except WindowClosing, which
 * cancels the pending CAD interaction.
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
    public abstract class EGCmdDlgModeless : EGCmdDocbased
    {
        /// <summary>
        /// Static, so one host is shared by every instance; each ShowDialogModeless call overwrites
        /// it with the newest dialog.
        /// </summary>
        public static EGDlgHost m_theDlgHost;

        protected abstract string Title { get; }
        protected abstract DlgButtonStyle DialogButtonStyle { get; }
        protected UserControl MainUserControl { get; set; }
        protected void ShowDialogModeless()
        {
            m_theDlgHost = new EGDlgHost(Title, MainUserControl, DialogButtonStyle);
            m_theDlgHost.OKClicked += m_theDlgHost_OKClicked;
            m_theDlgHost.CancelClicked += m_theDlgHost_CancelClicked;
            m_theDlgHost.ApplyClicked += m_theDlgHost_ApplyClicked;
            m_theDlgHost.Closing += m_theDlgHost_Closing;
            EGUIHelper.ShowDialogModeless(m_theDlgHost);
        }

        private void m_theDlgHost_ApplyClicked(object sender, RoutedEventArgs e)
        {
            ApplyClicked(sender, e);
        }

        /// <summary>
        /// WindowClosing runs before CloseClicked on every close.
        /// </summary>
        private void m_theDlgHost_Closing(object sender, CancelEventArgs e)
        {
            WindowClosing(sender, e);
            CloseClicked(sender, e);
        }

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
        /// Closes the newest host, if there is one, and clears the field so a second call does
        /// nothing.
        /// </summary>
        public static void CloseDialogHost()
        {
            if (m_theDlgHost != null)
            {
                m_theDlgHost.Close();
            }

            m_theDlgHost = null;
        }
    }
}
