using System.Windows;
using EmberPlusView.Settings;

[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]

namespace EmberPlusView
{
    /// <summary>
    /// The program: reads the command line and the stored settings, shows the main window and
    /// saves the settings on exit.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            ApplicationSettings.ReadCommandLine(e.Args);
            ApplicationSettings.Load();

            MainWindow = new MainWindow();
            MainWindow.Show();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            ApplicationSettings.Save();

            base.OnExit(e);
        }
    }
}
