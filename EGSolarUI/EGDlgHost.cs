/*
 * Wraps a code-built user control in a WPF window whose bottom row holds the buttons chosen by
 * DlgButtonStyle, and passes their clicks on as events with the window as the sender. Callers
 * subscribe to the events, then show the window through EGUIHelper either modally or modelessly.
 */
using System.Windows;
using System.Windows.Controls;

namespace EGSolarUI
{
    /// <summary>
    /// Each value adds one button to the previous one: OK alone, then Cancel, then Apply.
    /// </summary>
    public enum DlgButtonStyle
    {
        OK,
        OKCancel,
        OKCancelApply
    }

    /// <summary>
    /// WPF window around a user control, with the buttons of its DlgButtonStyle. OK and Cancel
    /// raise their event and then close the window; Apply only raises its event.
    /// </summary>
    public class EGDlgHost : Window
    {
        public event RoutedEventHandler OKClicked;
        public event RoutedEventHandler CancelClicked;
        public event RoutedEventHandler ApplyClicked;

        public EGDlgHost(string title, UserControl control, DlgButtonStyle style)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            StackPanel buttons = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };
            // The handlers run before Close, so they can still read the hosted control's values
            // while the window is open.
            UIBuild.AddButton(buttons, "OK", (s, e) => { OKClicked?.Invoke(this, e); Close(); });
            if (style != DlgButtonStyle.OK)
            {
                UIBuild.AddButton(buttons, "Cancel", (s, e) => { CancelClicked?.Invoke(this, e); Close(); });
            }
            if (style == DlgButtonStyle.OKCancelApply)
            {
                UIBuild.AddButton(buttons, "Apply", (s, e) => ApplyClicked?.Invoke(this, e));
            }
            DockPanel root = new DockPanel();
            // The buttons are docked first so that the control, added last, fills the remaining
            // space.
            DockPanel.SetDock(buttons, Dock.Bottom);
            root.Children.Add(buttons);
            root.Children.Add(control);
            Content = root;
        }
    }

    public static class EGUIHelper
    {
        public static void ShowDialogPopup(EGDlgHost host)
        {
            // ShowDialog blocks until the window closes, while Show returns at once.
            host.ShowDialog();
        }

        public static void ShowDialogModeless(EGDlgHost host)
        {
            host.Show();
        }
    }
}
