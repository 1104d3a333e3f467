using System;
using System.Windows;

namespace Thorlabs.PDXC.Shell
{
    /// <summary>
    /// The start: an application whose shell the bootstrapper creates.
    /// </summary>
    public static class App
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application { ShutdownMode = ShutdownMode.OnMainWindowClose };
            application.Startup += (sender, e) => new CustomBootstrapper().Run();
            application.Run();
        }
    }
}
