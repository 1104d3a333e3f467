namespace Thorlabs.PDXC.Plugin.View
{
    /// <summary>
    /// The device panels; the view model locator sets the MainContentViewModel.
    /// </summary>
    public partial class MainContent
    {
        public MainContent()
        {
            this.InitializeComponent();
        }
    }
}
