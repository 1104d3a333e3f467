namespace Thorlabs.PDXC.Plugin.View
{
    /// <summary>
    /// The plugin's top view; the view model locator sets the TopViewViewModel.
    /// </summary>
    public partial class TopView
    {
        public TopView()
        {
            this.InitializeComponent();
        }
    }
}
