using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace EGSolarUI
{
    /// <summary>
    /// WinForms dialog hosting a WPF user control, so it can be handed to the editor as the owner
    /// during user interaction. OK raises OKClicked and then ends the dialog with DialogResult.OK;
    /// Cancel raises CancelClicked and ends it with DialogResult.Cancel. Closing is the form's own.
    /// </summary>
    public class EGFormsDlgHost : Form
    {
        public event RoutedEventHandler OKClicked;
        public event RoutedEventHandler CancelClicked;

        public EGFormsDlgHost(string title, System.Windows.Controls.UserControl control)
        {
            Text = title;
            ClientSize = new System.Drawing.Size(520, 440);
            StartPosition = FormStartPosition.CenterParent;
            ElementHost host = new ElementHost { Dock = DockStyle.Fill, Child = control };
            FlowLayoutPanel buttons = new FlowLayoutPanel
            {
                Dock = DockStyle.Bottom,
                FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft,
                AutoSize = true
            };
            Button cancel = new Button { Text = "Cancel" };
            cancel.Click += (s, e) =>
            {
                CancelClicked?.Invoke(this, new RoutedEventArgs());
                DialogResult = DialogResult.Cancel;
            };
            Button ok = new Button { Text = "OK" };
            ok.Click += (s, e) =>
            {
                OKClicked?.Invoke(this, new RoutedEventArgs());
                DialogResult = DialogResult.OK;
            };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(host);
            Controls.Add(buttons);
        }
    }
}
