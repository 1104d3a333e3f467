/*
 * Help dialog that opens web links and local documentation. Hyperlink_RequestNavigate hands a URI
 * to the shell, while Hyperlink_OpenFolder maps the keyword in a link's NavigateUri to a file or
 * folder relative to the application's base directory. A missing SDK or licence folder falls back
 * to opening the base directory itself, and any launch error in that handler is swallowed.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Navigation;
using Telerik.Windows.Controls;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    ///     HelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HelpWindow : RadWindow
    {
        #region Fields

        /// <summary>
        /// All these paths are joined straight onto AppDomain.CurrentDomain.BaseDirectory.
        /// "&lt;base&gt;" + "..\Documents\..." therefore resolves to a Documents folder beside the
        /// application's folder, not inside it.
        /// </summary>
        private readonly string manualFile = @"..\Documents\PDXC SDK Manual.pdf";

        private readonly string cppSDKFolder = @"..\Documents\Thorlabs_PDXC_CPP_SDK";

        private readonly string labViewSDKFolder = @"..\Documents\Thorlabs_PDXC_LabVIEWSDK";

        private readonly string pythonSDKFolder = @"..\Documents\Thorlabs_PDXC_PythonSDK";

        private readonly string licenseFolder = @"..\License";

        #endregion

        #region Constructors and Destructors

        public HelpWindow()
        {
            this.InitializeComponent();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Opens the link's absolute URI with the shell's default handler. The event is marked
        /// handled so the Hyperlink does not navigate by itself.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Switches on the raw NavigateUri text set in the XAML ("Manual", "CPPSDK", "LabViewSDK",
        /// "PythonSDK", "License"); any other value does nothing. The manual PDF is opened without
        /// an existence check, so if it is missing the launch exception ends in the empty catch.
        /// </summary>
        private void Hyperlink_OpenFolder(object sender, RequestNavigateEventArgs e)
        {
            try
            {
                switch (e.Uri.ToString())
                {
                    case "Manual":
                        Process.Start(AppDomain.CurrentDomain.BaseDirectory + this.manualFile);
                        break;

                    case "CPPSDK":
                        {
                            var path = AppDomain.CurrentDomain.BaseDirectory + this.cppSDKFolder;
                            // When the SDK folder does not exist, Explorer opens the application
                            // base directory instead. The LabVIEW, Python and licence cases below
                            // use the same fallback.
                            if (!Directory.Exists(path))
                            {
                                Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                                break;
                            }
                            Process.Start(path);
                            break;
                        }

                    case "LabViewSDK":
                        {
                            var path = AppDomain.CurrentDomain.BaseDirectory + this.labViewSDKFolder;
                            if (!Directory.Exists(path))
                            {
                                Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                                break;
                            }
                            Process.Start(path);
                            break;
                        }

                    case "PythonSDK":
                        {
                            var path = AppDomain.CurrentDomain.BaseDirectory + this.pythonSDKFolder;
                            if (!Directory.Exists(path))
                            {
                                Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                                break;
                            }
                            Process.Start(path);
                            break;
                        }

                    case "License":
                        {
                            var path = AppDomain.CurrentDomain.BaseDirectory + this.licenseFolder;
                            if (!Directory.Exists(path))
                            {
                                Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                                break;
                            }
                            Process.Start(path);
                            break;
                        }
                }
            }
            catch
            {
            }
        }
        #endregion
    }
}
