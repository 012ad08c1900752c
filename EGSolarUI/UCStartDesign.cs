/*
 * Edits a document's start-design settings through bindings to the document given to SetDocument:
 * location, panel library and energy-analysis values, with the drawing unit shown read-only.
 * SetDocument saves the location details and the document into the two caretakers before binding,
 * so the caller holds their state from before any edit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using EGSolar;

namespace EGSolarUI
{
    /// <summary>
    /// Start-design settings of a document: drawing unit, location, panel library and the
    /// energy-analysis settings. SetDocument binds the document and keeps the mementos Cancel
    /// restores.
    /// </summary>
    public class UCStartDesign : UserControl
    {
        public EGSLocationDetailsCaretaker pLDCareTaker = new EGSLocationDetailsCaretaker();
        public EGSDocumentCaretaker pLibDCareTaker = new EGSDocumentCaretaker();

        public event RoutedEventHandler SelectSolarNorth;

        public UCStartDesign()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(6) };
            UIBuild.AddRow(panel, "Drawing unit", "DwgUnit", true);
            UIBuild.AddRow(panel, "Location name", "LocationDetails.Name");
            UIBuild.AddRow(panel, "Latitude", "LocationDetails.Latitude");
            UIBuild.AddRow(panel, "Longitude", "LocationDetails.Longitude");
            UIBuild.AddButton(panel, "Select solar north", (s, e) => SelectSolarNorth?.Invoke(this, e));

            ComboBox libraries = new ComboBox { DisplayMemberPath = "Name", Margin = new Thickness(2) };
            libraries.ItemsSource = EGSolarApp.Instance().LibManager.Libraries;
            // SelectedItem is bound to the library object itself, so the document's
            // CurrentPanelLibrary shows as selected only when it is found among
            // LibManager.Libraries.
            libraries.SetBinding(Selector.SelectedItemProperty, new Binding("CurrentPanelLibrary") { Mode = BindingMode.TwoWay });
            UIBuild.AddRow(panel, "Panel library", libraries);

            panel.Children.Add(new Label { Content = "Energy analysis", FontWeight = FontWeights.Bold });
            UIBuild.AddRow(panel, "Array type", "EnergyAnalysis.ArrayType");
            UIBuild.AddRow(panel, "Module type", "EnergyAnalysis.ModuleType");
            UIBuild.AddRow(panel, "Losses (%)", "EnergyAnalysis.Losses");
            UIBuild.AddRow(panel, "DC to AC ratio", "EnergyAnalysis.DCtoACRatio");
            UIBuild.AddRow(panel, "Inverter efficiency (%)", "EnergyAnalysis.InverterEfficiency");
            Content = panel;
        }

        public void SetDocument(EGSolarDocument doc)
        {
            // The mementos are taken before DataContext is set, so they hold the values from
            // before any edit made through this control's bindings.
            pLDCareTaker.Memento = doc.LocationDetails.SaveMemento();
            pLibDCareTaker.Memento = doc.SaveMemento();
            DataContext = doc;
        }
    }
}
