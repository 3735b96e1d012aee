/*
 * Calls Helpers.DumpEnvDetails when the application starts and disposes the shared Logger instance
 * when it exits.
 */
using System.Windows;
using TTCleanStates.Utility;

namespace TTCleanStates
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        void Application_Startup(object sender, StartupEventArgs e)
        {
            Helpers.DumpEnvDetails();
        }
        void Application_Exit(object sender, ExitEventArgs e)
        {
            TTCleanStates.Utility.Logger.Instance.Dispose();
        }
    }
}
