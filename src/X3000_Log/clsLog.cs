/*
 * Appends timestamped lines to the KALOG file named after sKasse and shows a modal WPF message box
 * that closes itself after a timeout. Each message box first writes its text to the log. The
 * shorter overloads fill in a title and Button1 as the default and pass on to the full one, which
 * builds the window in code and returns the clicked or default result.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using X3000_DB_Interface;

namespace X3000_Log
{
    public class clsLog
    {
        public enum enumTabellen { _unbekannt }
        public enum enumLogModus { Normal }
        public enum MBoxButtons { OK, AbortRetryIgnore }
        /// <summary>
        /// Used as an index into the buttons of the chosen set, so with OK only Button1 is in
        /// range.
        /// </summary>
        public enum MBoxDefaultButton { Button1, Button2, Button3 }
        public enum MBoxResult { OK, Abort, Retry, Ignore }

        private readonly string sLogFile;

        public clsLog(string sKasse, string sDirectory)
        {
            sLogFile = Path.Combine(sDirectory, $"KALOG{sKasse}.LOG");
        }

        public void Logfiles_write(enumTabellen eTabelle, string sText, enumLogModus eModus)
        {
            // AppendAllText creates the file if needed; each line holds the time as dd.MM.yyyy
            // HH:mm:ss, the table name and the text.
            File.AppendAllText(sLogFile, $"{DateTime.Now:dd.MM.yyyy HH:mm:ss} {eTabelle} {sText}{Environment.NewLine}");
        }

        public MBoxResult Show_MessageBox(Window owner, enumTabellen eTabelle, string sTitel, string sMessage, MBoxButtons eButtons, int iTimeout)
        {
            return Show_MessageBox(owner, eTabelle, sTitel, sMessage, eButtons, MBoxDefaultButton.Button1, iTimeout);
        }

        public MBoxResult Show_MessageBox_PsqlException(Window owner, enumTabellen eTabelle, PsqlException ex, MBoxButtons eButtons, int iTimeout)
        {
            return Show_MessageBox(owner, eTabelle, "Datenbankfehler", ex.Message, eButtons, iTimeout);
        }

        public MBoxResult Show_MessageBox_Exception(Window owner, enumTabellen eTabelle, Exception ex, MBoxButtons eButtons, int iTimeout)
        {
            return Show_MessageBox(owner, eTabelle, "Fehler", ex.Message, eButtons, iTimeout);
        }

        // Without a click within iTimeout milliseconds the default button is taken.
        public MBoxResult Show_MessageBox(Window owner, enumTabellen eTabelle, string sTitel, string sMessage, MBoxButtons eButtons, MBoxDefaultButton eDefaultButton, int iTimeout)
        {
            // Logged before the dialog opens, so the text is kept whatever the user does.
            Logfiles_write(eTabelle, sMessage, enumLogModus.Normal);

            MBoxResult[] aResults = eButtons == MBoxButtons.OK ? new[] { MBoxResult.OK } : new[] { MBoxResult.Abort, MBoxResult.Retry, MBoxResult.Ignore };
            string[] aTexts = eButtons == MBoxButtons.OK ? new[] { "OK" } : new[] { "Abbrechen", "Wiederholen", "Ignorieren" };
            // Preset to the default button, so closing by the timer or by the window's own close
            // button returns it. Example: AbortRetryIgnore with Button2 gives Retry.
            MBoxResult eResult = aResults[(int)eDefaultButton];

            Window wnd = new Window { Title = sTitel, Owner = owner, SizeToContent = SizeToContent.WidthAndHeight, ResizeMode = ResizeMode.NoResize, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            StackPanel spButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            for (int i = 0; i < aResults.Length; i++)
            {
                // A copy is made on each pass, so each click handler reports its own button.
                MBoxResult eButton = aResults[i];
                Button btn = new Button { Content = aTexts[i], MinWidth = 90, Margin = new Thickness(5), IsDefault = i == (int)eDefaultButton };
                btn.Click += (sender, e) => { eResult = eButton; wnd.Close(); };
                spButtons.Children.Add(btn);
            }

            StackPanel spRoot = new StackPanel { Margin = new Thickness(10) };
            spRoot.Children.Add(new TextBlock { Text = sMessage, TextWrapping = TextWrapping.Wrap, MaxWidth = 400, Margin = new Thickness(5) });
            spRoot.Children.Add(spButtons);
            wnd.Content = spRoot;

            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(iTimeout) };
            // The timer ticks on the UI thread, which ShowDialog keeps pumping while it waits.
            timer.Tick += (sender, e) => wnd.Close();
            timer.Start();
            wnd.ShowDialog();
            // Stopped once the dialog returns, so it doesn't fire again.
            timer.Stop();

            return eResult;
        }
    }
}
