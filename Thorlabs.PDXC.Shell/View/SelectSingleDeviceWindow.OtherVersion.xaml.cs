/*
 * A modal device picker. Its grid lists the view model's DeviceDetailList, and the first row is
 * selected on load and after every refresh. OK or a double-click copies the selected row's serial
 * number into SerialNumber and closes with DialogResult true, while Cancel closes with false. The
 * caller reads SerialNumber after the dialog returns.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Shell.ViewModel;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// SelectSingleDeviceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSingleDeviceWindow : RadWindow
    {
        public SelectSingleDeviceWindow()
        {
            InitializeComponent();
            Loaded += SelectInitDevices;
        }

        private void SelectInitDevices(object sender, RoutedEventArgs e)
        {
            // Assumes DataContext is a SelectSingleDeviceWindowViewModel. With an empty list, no
            // row is selected and OK does nothing.
            if ((DataContext as SelectSingleDeviceWindowViewModel).DeviceDetailList.Count > 0)
            {
                Grid.SelectedItem = Grid.Items[0];
            }
        }

        /// <summary>
        /// Stays null unless a row was confirmed with OK or a double-click.
        /// </summary>
        public string SerialNumber { get; set; }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // A double-click with no row selected, such as on an empty grid, leaves the dialog
            // open.
            if (Grid.SelectedItem == null)
                return;
            SerialNumber = (Grid.SelectedItem as Shared.Common.DeviceDetail).SerialNumber;
            DialogResult = true;
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (Grid.SelectedItem != null)
            {
                SerialNumber = (Grid.SelectedItem as Shared.Common.DeviceDetail).SerialNumber;
                DialogResult = true;
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            this.Close();
        }

        private void RefreshButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            (DataContext as SelectSingleDeviceWindowViewModel).RefreshCommandExecute();
            // The refresh replaces the device list, so the first row is selected again to keep OK
            // usable.
            SelectInitDevices(sender, e);
        }
    }
}
