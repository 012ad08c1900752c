/*
 * Four code-built controls that display data rather than edit it: the fields of a single panel
 * array, a grid of a document's arrays, a library's name with a grid of its specs, and an about
 * panel. Each one reads its data from the DataContext it is given, except the about panel, which
 * needs none.
 */
using System.Windows;
using System.Windows.Controls;

namespace EGSolarUI
{
    /// <summary>
    /// Read-only view of the bound EGSPanelsArray.
    /// </summary>
    public class UCArrayInfo : UserControl
    {
        public UCArrayInfo()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(6) };
            UIBuild.AddRow(panel, "Name", "InvariantName", true);
            UIBuild.AddRow(panel, "Panels", "PanelCount", true);
            UIBuild.AddRow(panel, "Tilt (deg)", "TiltDeg", true);
            UIBuild.AddRow(panel, "Azimuth (deg)", "AzimuthDeg", true);
            Content = panel;
        }
    }

    /// <summary>
    /// Read-only list of the bound EGSolarDocument's panel arrays.
    /// </summary>
    public class UCAllArrays : UserControl
    {
        public UCAllArrays()
        {
            // The grid is read-only and AddColumn defaults to read-only columns, so rows can be
            // neither edited nor added.
            DataGrid grid = UIBuild.NewGrid("PanelArrays", true);
            UIBuild.AddColumn(grid, "Name", "InvariantName");
            UIBuild.AddColumn(grid, "Panels", "PanelCount");
            UIBuild.AddColumn(grid, "Tilt (deg)", "TiltDeg");
            UIBuild.AddColumn(grid, "Azimuth (deg)", "AzimuthDeg");
            Content = grid;
        }
    }

    /// <summary>
    /// Read-only view of the bound EGSPanelLibrary and its panel specs.
    /// </summary>
    public class UCPanelLibrary : UserControl
    {
        public UCPanelLibrary()
        {
            DockPanel panel = new DockPanel { Margin = new Thickness(6) };
            StackPanel head = new StackPanel();
            UIBuild.AddRow(head, "Library", "Name", true);
            // The header is docked to the top, and the grid, added last, takes the rest of the
            // panel.
            DockPanel.SetDock(head, Dock.Top);
            panel.Children.Add(head);
            DataGrid grid = UIBuild.NewGrid("PanelSpecs", true);
            UIBuild.AddColumn(grid, "Name", "Name");
            UIBuild.AddColumn(grid, "Width", "Width");
            UIBuild.AddColumn(grid, "Height", "Height");
            UIBuild.AddColumn(grid, "Thickness", "Thickness");
            UIBuild.AddColumn(grid, "Power (W)", "PowerW");
            panel.Children.Add(grid);
            Content = panel;
        }
    }

    /// <summary>
    /// Shows fixed content only and has no bindings, so it works without a DataContext.
    /// </summary>
    public class UCEGSolarAbout : UserControl
    {
        public UCEGSolarAbout()
        {
            StackPanel panel = new StackPanel { Margin = new Thickness(12) };
            panel.Children.Add(new TextBlock { Text = "EGSolar", FontSize = 18, FontWeight = FontWeights.Bold });
            // The version comes from the assembly that defines this control, as that assembly's
            // version.
            panel.Children.Add(new TextBlock { Text = "Version " + typeof(UCEGSolarAbout).Assembly.GetName().Version });
            Content = panel;
        }
    }
}
