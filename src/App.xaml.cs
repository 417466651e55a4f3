/*
 * Shows a top-most splash image that closes by itself once startup finishes, then runs the normal
 * Application startup.
 */
using System.Windows;

namespace RalbeNia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            SplashScreen splash = new SplashScreen("/Resources/splashscreen.png");
            splash.Show(true, true);

            base.OnStartup(e);
        }

        private void Application_Startup(object sender, StartupEventArgs e)
        {
        }
    }
}
