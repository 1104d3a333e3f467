/*
 * Update dialog that ties its UpdateWindowViewModel to the window's lifetime. Loading the window
 * runs the view model's refresh command, closing it calls CancelDownload, and hyperlinks open with
 * the default handler. Both lifetime handlers do nothing when the DataContext is not an
 * UpdateWindowViewModel.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Navigation;
using Telerik.Windows.Controls;
using Thorlabs.PDXC.Shell.ViewModel;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    ///     UpdateWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UpdateWindow : RadWindow
    {
        #region Constructors and Destructors

        public UpdateWindow()
        {
            this.InitializeComponent();

            this.Closed += this.UpdateWindow_Closed;
            this.Loaded += this.UpdateWindow_Loaded;
        }

        #endregion

        #region Methods

        /// <summary>
        /// The refresh runs on Loaded, so the DataContext must be set before the window is shown
        /// for the check to start.
        /// </summary>
        void UpdateWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var updateWindowViewModel = this.DataContext as UpdateWindowViewModel;
            updateWindowViewModel?.RefreshCommandExecute();
        }

        private void UpdateWindow_Closed(object sender, WindowClosedEventArgs e)
        {
            var updateWindowViewModel = this.DataContext as UpdateWindowViewModel;
            updateWindowViewModel?.CancelDownload();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        #endregion
    }
}
