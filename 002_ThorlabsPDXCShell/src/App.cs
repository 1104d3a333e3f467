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
            new CustomBootstrapper().Run();
            application.Run();
        }
    }
}
