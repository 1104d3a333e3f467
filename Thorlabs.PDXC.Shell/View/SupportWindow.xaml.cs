/*
 * Support dialog whose hyperlink opens its absolute URI with the default handler. ErrorDialog =
 * true lets Windows show its own message if the launch fails, and the exception is then swallowed.
 */
using System.Diagnostics;
using System.Windows.Navigation;
using Telerik.Windows.Controls;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    ///     SupportWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SupportWindow : RadWindow
    {
        #region Constructors and Destructors

        public SupportWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { ErrorDialog = true });
            }
            catch 
            {
            }

            // Marking the event handled stops the Hyperlink from trying to navigate by itself.
            e.Handled = true;
        }

        #endregion
    }
}
