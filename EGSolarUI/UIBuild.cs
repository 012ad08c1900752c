/*
 * Shared builders for the code-built controls: labelled rows, check boxes, buttons and grids. Each
 * is bound by a property path resolved against the DataContext the control inherits, and a path
 * such as BOM.Discount walks nested properties. Rows and grids return their elements so callers
 * can refresh bindings or add columns.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EGSolarUI
{
    /// <summary>
    /// Builds the labelled rows and grid columns the code-built controls share.
    /// </summary>
    internal static class UIBuild
    {
        /// <summary>
        /// Adds "label: value" to the panel; the value is a TextBox bound to path, or a read-only
        /// TextBlock bound one way when readOnly.
        /// </summary>
        public static FrameworkElement AddRow(Panel panel, string label, string path, bool readOnly = false)
        {
            FrameworkElement value;
            if (readOnly)
            {
                value = new TextBlock { Margin = new Thickness(2) };
                value.SetBinding(TextBlock.TextProperty, new Binding(path) { Mode = BindingMode.OneWay });
            }
            else
            {
                value = new TextBox { Margin = new Thickness(2) };
                // A TextBox's two-way Text binding pushes the typed value to the source when the
                // box loses focus, not on each keystroke.
                value.SetBinding(TextBox.TextProperty, new Binding(path) { Mode = BindingMode.TwoWay });
            }
            AddRow(panel, label, value);
            // The value element is returned so callers can refresh its binding.
            return value;
        }

        public static void AddRow(Panel panel, string label, FrameworkElement value)
        {
            Grid row = new Grid();
            // The fixed 170-unit label column keeps labels aligned across rows, and the value
            // column takes the remaining width.
            row.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(170) });
            row.ColumnDefinitions.Add(new ColumnDefinition());
            row.Children.Add(new Label { Content = label });
            Grid.SetColumn(value, 1);
            row.Children.Add(value);
            panel.Children.Add(row);
        }

        public static CheckBox AddCheck(Panel panel, string label, string path)
        {
            CheckBox box = new CheckBox { Content = label, Margin = new Thickness(4) };
            // IsChecked is a nullable bool bound two-way, so the source property both sets the
            // check state and receives it.
            box.SetBinding(CheckBox.IsCheckedProperty, new Binding(path) { Mode = BindingMode.TwoWay });
            panel.Children.Add(box);
            return box;
        }

        public static Button AddButton(Panel panel, string text, RoutedEventHandler click)
        {
            Button button = new Button { Content = text, Margin = new Thickness(4), Padding = new Thickness(8, 2, 8, 2) };
            button.Click += click;
            panel.Children.Add(button);
            return button;
        }

        /// <summary>
        /// A grid without generated columns; add columns with AddColumn.
        /// </summary>
        public static DataGrid NewGrid(string itemsPath, bool readOnly)
        {
            DataGrid grid = new DataGrid
            {
                AutoGenerateColumns = false,
                IsReadOnly = readOnly,
                CanUserAddRows = !readOnly,
                MinHeight = 120
            };
            grid.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(itemsPath));
            return grid;
        }

        public static void AddColumn(DataGrid grid, string header, string path, bool readOnly = true)
        {
            grid.Columns.Add(new DataGridTextColumn
            {
                Header = header,
                IsReadOnly = readOnly,
                Binding = new Binding(path) { Mode = readOnly ? BindingMode.OneWay : BindingMode.TwoWay }
            });
        }
    }
}
