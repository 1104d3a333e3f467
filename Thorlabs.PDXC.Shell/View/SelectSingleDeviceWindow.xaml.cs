/*
 * Dialog that lists devices from its SelectSingleDeviceWindowViewModel in a grid. It returns the
 * chosen device's serial number through SerialNumber with DialogResult true, or sets DialogResult
 * false on Cancel. The first row is preselected on load and after each refresh.
 */
using System.Windows;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Shell.ViewModel;
using Thorlabs.PDXC.Shared.Common;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// SelectSingleDeviceWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectSingleDeviceWindow : RadWindow
    {
        #region Public Properties

        /// <summary>
        /// Assigned only on the paths that close with DialogResult true; otherwise it keeps its
        /// previous value.
        /// </summary>
        public string SerialNumber { get; set; }

        #endregion

        #region Constructors and Destructors

        public SelectSingleDeviceWindow()
        {
            this.InitializeComponent();

            this.Loaded += this.SelectInitDevices;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Runs on Loaded and after Refresh and expects the DataContext to be a
        /// SelectSingleDeviceWindowViewModel. It selects row 0 only when the list has at least one
        /// entry.
        /// </summary>
        private void SelectInitDevices(object sender, RoutedEventArgs e)
        {
            if ((this.DataContext as SelectSingleDeviceWindowViewModel).DeviceDetailList.Count > 0)
            {
                this.Grid.SelectedItem = this.Grid.Items[0];
            }
        }

        /// <summary>
        /// A double-click with no selected row is ignored; otherwise it accepts the selection the
        /// same way OK does.
        /// </summary>
        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (this.Grid.SelectedItem == null)
            {
                return;
            }
            this.SerialNumber = (this.Grid.SelectedItem as DeviceDetail).SerialNumber;
            (this.DataContext as SelectSingleDeviceWindowViewModel).ConfirmCommand.Execute(this.SerialNumber);
            this.DialogResult = true;
            this.Close();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.Grid.SelectedItem != null)
            {
                this.SerialNumber = (this.Grid.SelectedItem as DeviceDetail).SerialNumber;
                (this.DataContext as SelectSingleDeviceWindowViewModel).ConfirmCommand.Execute(this.SerialNumber);
                this.DialogResult = true;
                this.Close();
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Reloads the list through the view model, then selects the first row again.
        /// </summary>
        private void RefreshButton_Click(object sender, RoutedEventArgs e)
        {
            (this.DataContext as SelectSingleDeviceWindowViewModel).RefreshCommandExecute();
            this.SelectInitDevices(sender, e);
        }
        #endregion
    }
}
