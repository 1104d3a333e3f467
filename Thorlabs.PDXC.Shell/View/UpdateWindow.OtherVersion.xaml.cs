/*
 * Ties the update window to its view model. Loading runs the view model's refresh, and closing
 * cancels its download. Hyperlinks open their address in an external process.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Shell.ViewModel;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : RadWindow
    {
        public UpdateWindow()
        {
            this.InitializeComponent();
            // Both handlers use a null-conditional call, so a DataContext that is missing or of
            // another type simply skips the view model call.
            this.Closed += UpdateWindow_Closed;
            this.Loaded += UpdateWindow_Loaded;
        }

        private void UpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            UpdateWindowViewModel model = this.DataContext as UpdateWindowViewModel;
            model?.RefreshCommandExecute();
        }

        private void UpdateWindow_Closed(object sender, Telerik.Windows.Controls.WindowClosedEventArgs e)
        {
            UpdateWindowViewModel model = this.DataContext as UpdateWindowViewModel;
            // Closing the window, by any means, cancels an in-progress download instead of leaving
            // it running after the window is gone.
            model?.CancelDownload();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Handled stops the hyperlink from navigating within the window after the address has
            // been passed to Process.Start.
            e.Handled = true;
        }
    }
}
