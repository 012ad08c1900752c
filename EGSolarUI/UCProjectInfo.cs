/*
 * Edits the bound document's project data on two tabs: location fields on one, and on the other
 * the bill of materials with its editable line-item grid, pricing options and computed totals.
 * Edits reach the model through two-way bindings. The read-only totals are refreshed by hand when
 * focus leaves the BOM tab's content, and Export CSV commits any pending grid edit before it
 * writes the CSV text to a chosen file.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using TormeLin;

namespace EGSolarUI
{
    /// <summary>
    /// Project data of the bound EGSolarDocument: a project tab with the location details and a
    /// BOM tab with the editable line items, discount, rounding, totals and CSV export.
    /// </summary>
    public class UCProjectInfo : UserControl
    {
        private readonly TabControl m_Tabs = new TabControl();
        private readonly TabItem m_BOMTab = new TabItem { Header = "BOM" };
        private readonly DataGrid m_BOMGrid;

        /// <summary>
        /// True only while the BOM tab is the selected tab.
        /// </summary>
        public bool BOMTabActive => m_Tabs.SelectedItem == m_BOMTab;

        public UCProjectInfo()
        {
            StackPanel project = new StackPanel { Margin = new Thickness(6) };
            UIBuild.AddRow(project, "Project name", "LocationDetails.Name");
            UIBuild.AddRow(project, "Latitude", "LocationDetails.Latitude");
            UIBuild.AddRow(project, "Longitude", "LocationDetails.Longitude");
            UIBuild.AddRow(project, "Currency", "Currency");
            m_Tabs.Items.Add(new TabItem { Header = "Project", Content = project });

            DockPanel bom = new DockPanel { Margin = new Thickness(6) };
            StackPanel totals = new StackPanel();
            UIBuild.AddRow(totals, "Discount (%)", "BOM.Discount");
            UIBuild.AddCheck(totals, "Round up selling price", "BOM.IsRoundingupRequired");
            UIBuild.AddRow(totals, "Rounding-up factor", "BOM.RoundingupFactor");
            // The returned elements are read-only TextBlocks, kept so that their one-way bindings
            // can be refreshed below.
            FrameworkElement total = UIBuild.AddRow(totals, "Total price", "BOM.TotalPrice", true);
            FrameworkElement selling = UIBuild.AddRow(totals, "Selling price", "BOM.SellingPrice", true);
            UIBuild.AddButton(totals, "Export CSV", ExportCSV);
            DockPanel.SetDock(totals, Dock.Bottom);
            bom.Children.Add(totals);
            // Passing false makes the grid editable and lets users add line items through its
            // blank new row.
            m_BOMGrid = UIBuild.NewGrid("BOM.LineItems", false);
            UIBuild.AddColumn(m_BOMGrid, "Part", "PartName", false);
            UIBuild.AddColumn(m_BOMGrid, "Description", "PartDescription", false);
            UIBuild.AddColumn(m_BOMGrid, "Quantity", "Quantity", false);
            UIBuild.AddColumn(m_BOMGrid, "Unit price", "UnitPrice", false);
            bom.Children.Add(m_BOMGrid);
            // The model raises no change events, so the computed prices are re-read whenever an
            // edit in the tab loses focus.
            bom.LostFocus += (s, e) =>
            {
                total.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
                selling.GetBindingExpression(TextBlock.TextProperty).UpdateTarget();
            };
            m_BOMTab.Content = bom;
            m_Tabs.Items.Add(m_BOMTab);
            Content = m_Tabs;
        }

        private void ExportCSV(object sender, RoutedEventArgs e)
        {
            // The row being edited is committed first, so an unfinished cell edit is in the model
            // before the export reads it.
            m_BOMGrid.CommitEdit(DataGridEditingUnit.Row, true);
            SaveFileDialog dlg = new SaveFileDialog { Filter = "CSV files (*.csv)|*.csv", DefaultExt = ".csv" };
            if (dlg.ShowDialog() == true)
            {
                // WriteAllText replaces any existing file with the exported text.
                File.WriteAllText(dlg.FileName, new CSVAssembly().EGSBOMExportToCSV().ToString());
            }
        }
    }
}
