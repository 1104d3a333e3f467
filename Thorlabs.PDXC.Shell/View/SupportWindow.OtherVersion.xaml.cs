/*
 * Opens the support window's hyperlinks in the shell and ignores any launch failure, always
 * marking the navigation as handled.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using Telerik.Windows.Controls;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// SupportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupportWindow : RadWindow
    {
        public SupportWindow()
        {
            this.InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                // With ErrorDialog set, the shell reports a failed launch to the user itself. The
                // empty catch keeps that failure from leaving this handler.
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { ErrorDialog = true });
            }
            catch (Exception)
            {
            }
            // This is set outside the try, so the hyperlink's own navigation is suppressed even
            // when the launch failed.
            e.Handled = true;
        }
    }
}
