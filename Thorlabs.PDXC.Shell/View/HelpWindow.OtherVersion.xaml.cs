/*
 * Shows help links. Web links open through the shell. Keyword links open the manual, an SDK folder
 * or the license folder under the application's base directory. Hyperlink_OpenFolder maps each
 * keyword to a path relative to AppDomain.CurrentDomain.BaseDirectory. A folder that does not
 * exist falls back to opening the base directory itself, and any launch failure is ignored.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Windows.Navigation;
using Telerik.Windows.Controls;

namespace Thorlabs.PDXC.Shell.View
{
    /// <summary>
    /// HelpWindow.xaml 的交互逻辑
    /// </summary>
    public partial class HelpWindow : RadWindow
    {
        /// <summary>
        /// These relative paths are joined to BaseDirectory by plain string concatenation with no
        /// separator added, so they rely on BaseDirectory ending in one. The leading ".." then
        /// climbs one level above the executable's folder, so the files sit beside that folder
        /// rather than inside it.
        /// </summary>
        private string manualFile = @"..\Sample\PDXC SDK Manual.pdf";
        private string cppSDKFolder = @"..\Sample\Thorlabs_PDXC_C++SDK";
        private string labViewSDKFolder = @"..\Sample\Thorlabs_PDXC_LabVIEWSDK";
        private string pythonSDKFolder = @"..\Sample\Thorlabs_PDXC_PythonSDK";
        private string licenseFolder = @"..\License";

        public HelpWindow()
        {
            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marking the event handled keeps the hyperlink from also trying to navigate inside
            // the window after the external process has been started.
            e.Handled = true;
        }

        private void Hyperlink_OpenFolder(object sender, RequestNavigateEventArgs e)
        {
            string path = "";
            // Any exception from Process.Start, such as a missing manual file, is caught and
            // discarded by the empty catch below, so a failed link leaves the window unchanged.
            try
            {
                // The link's NavigateUri is a bare keyword, and ToString returns that text, so the
                // cases match keywords rather than addresses. For example, "CPPSDK" becomes
                // BaseDirectory + "..\Sample\Thorlabs_PDXC_C++SDK". A keyword not listed falls to
                // default and opens nothing.
                switch (e.Uri.ToString())
                {
                    case "Manual":
                        // Unlike the folder cases, the manual is opened without an existence
                        // check. If the PDF is missing, the resulting exception goes to the catch
                        // block and nothing opens.
                        Process.Start(new ProcessStartInfo(AppDomain.CurrentDomain.BaseDirectory + manualFile));
                        break;
                    case "CPPSDK":
                        path = AppDomain.CurrentDomain.BaseDirectory + cppSDKFolder;
                        // The existence check chooses between the SDK folder and the base
                        // directory, so the user always gets an Explorer window even when the
                        // sample folder was not installed.
                        if (Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    case "LabViewSDK":
                        path = AppDomain.CurrentDomain.BaseDirectory + labViewSDKFolder;
                        if (Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    case "PythonSDK":
                        path = AppDomain.CurrentDomain.BaseDirectory + pythonSDKFolder;
                        if (Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    case "License":
                        path = AppDomain.CurrentDomain.BaseDirectory + licenseFolder;
                        if (Directory.Exists(path))
                        {
                            Process.Start(path);
                        }
                        else
                        {
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory);
                        }
                        break;
                    default:
                        break;
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
