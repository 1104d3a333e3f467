namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// The device settings page of the options window; the view model locator sets the
    /// OptionSettingContentViewModel.
    /// </summary>
    public partial class OptionSettingContent
    {
        public OptionSettingContent()
        {
            this.InitializeComponent();
        }
    }
}
