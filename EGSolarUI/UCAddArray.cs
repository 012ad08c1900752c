/*
 * Edits the settings of a panel array bound through DataContext, with each field bound two-way to
 * the array's properties, and raises SelectFaceDynamic for whatever code performs the face pick.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using EGSolar;

namespace EGSolarUI
{
    /// <summary>
    /// Settings of the bound EGSPanelsArray (DataContext): panel spec of the current library,
    /// tilt, azimuth, spacing and placement preference, and the button that starts the face pick.
    /// </summary>
    public class UCAddArray : UserControl
    {
        public event RoutedEventHandler SelectFaceDynamic;

        public UCAddArray()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(6) };
            // The combo shows each spec's Name but writes the spec's Id into the array's
            // PanelSpecId, and it selects the spec whose Id matches that value.
            ComboBox specs = new ComboBox { DisplayMemberPath = "Name", SelectedValuePath = "Id", Margin = new Thickness(2) };
            // The spec list is read once, when the control is built, from the current library of
            // the application's document.
            specs.ItemsSource = EGSolarApp.Instance().TheDocument.CurrentPanelLibrary.PanelSpecs;
            specs.SetBinding(Selector.SelectedValueProperty, new Binding("PanelSpecId") { Mode = BindingMode.TwoWay });
            UIBuild.AddRow(panel, "Panel", specs);
            UIBuild.AddRow(panel, "Tilt (deg)", "TiltDeg");
            UIBuild.AddRow(panel, "Azimuth (deg)", "AzimuthDeg");
            UIBuild.AddRow(panel, "Row spacing", "PanelSpacing.RowSpacing");
            UIBuild.AddRow(panel, "Column spacing", "PanelSpacing.ColumnSpacing");
            UIBuild.AddCheck(panel, "Flat on the face", "PlacementPref.IsPPFlat");
            UIBuild.AddCheck(panel, "Tilted, facing the azimuth", "PlacementPref.IsPPTiltFaceAzimuth");
            UIBuild.AddCheck(panel, "Staggered rows", "PlacementPref.IsPLStaggered");
            UIBuild.AddButton(panel, "Select face", (s, e) => SelectFaceDynamic?.Invoke(this, e));
            Content = panel;
        }
    }
}
