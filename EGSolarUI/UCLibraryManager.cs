/*
 * Lists the libraries of the bound EGSLibraryManager and records additions and deletions without
 * changing the manager's Libraries list: additions collect in AddedLiberiesInMemory, and deletions
 * go to the manager's DeletedLibraries. The shown list is a separate observable collection that
 * mirrors Libraries plus both kinds of change, so the ListBox updates as items are added or
 * removed.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using EGSolar;

namespace EGSolarUI
{
    /// <summary>
    /// Libraries of the bound EGSLibraryManager. Add reads libraries from a file into
    /// AddedLiberiesInMemory (the command publishes or drops them); Delete moves the selected one
    /// into the manager's DeletedLibraries.
    /// </summary>
    public class UCLibraryManager : UserControl
    {
        public List<EGSPanelLibrary> AddedLiberiesInMemory = new List<EGSPanelLibrary>();
        private readonly ObservableCollection<EGSPanelLibrary> m_Shown = new ObservableCollection<EGSPanelLibrary>();
        private readonly ListBox m_List = new ListBox { DisplayMemberPath = "Name", MinHeight = 150 };

        private EGSLibraryManager Manager => DataContext as EGSLibraryManager;

        public UCLibraryManager()
        {
            m_List.ItemsSource = m_Shown;
            // Each new DataContext rebuilds the shown list from that manager's Libraries, and a
            // null or non-manager context leaves the list empty.
            DataContextChanged += (s, e) =>
            {
                m_Shown.Clear();
                if (Manager != null)
                {
                    Manager.Libraries.ForEach(m_Shown.Add);
                }
            };
            StackPanel buttons = new StackPanel { Orientation = Orientation.Horizontal };
            UIBuild.AddButton(buttons, "Add", AddClicked);
            UIBuild.AddButton(buttons, "Delete", DeleteClicked);
            DockPanel panel = new DockPanel { Margin = new Thickness(6) };
            DockPanel.SetDock(buttons, Dock.Bottom);
            panel.Children.Add(buttons);
            panel.Children.Add(m_List);
            Content = panel;
        }

        private void AddClicked(object sender, RoutedEventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog { Filter = "Panel libraries (*.xml)|*.xml" };
            // ShowDialog returns a nullable bool, so only an explicit true goes on; cancelling the
            // dialog adds nothing.
            if (dlg.ShowDialog() == true)
            {
                // One file can yield several libraries, and each one goes to both the pending list
                // and the shown list.
                foreach (EGSPanelLibrary lib in EGSLibraryManager.LoadLibraries(dlg.FileName))
                {
                    AddedLiberiesInMemory.Add(lib);
                    m_Shown.Add(lib);
                }
            }
        }

        private void DeleteClicked(object sender, RoutedEventArgs e)
        {
            EGSPanelLibrary lib = m_List.SelectedItem as EGSPanelLibrary;
            // With nothing selected, the click does nothing.
            if (lib != null)
            {
                Manager.DeletedLibraries.Add(lib);
                m_Shown.Remove(lib);
            }
        }
    }
}
