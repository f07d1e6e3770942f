/*
 * Sets the static AutoRun flag from the command line before normal WPF startup continues.
 */
using System;
using System.Windows;

namespace X3000Moduleinstellungen
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        internal static bool AutoRun { get; set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            var progArguments = Environment.GetCommandLineArgs();
            // Index starts at 1 because element 0 is the executable path; a repeated "-i" changes
            // nothing.
            for (int i = 1; i < progArguments.Length; i++)
            {
                if (progArguments[i] == "-i") AutoRun = true;
            }

            base.OnStartup(e);
        }
    }
}
