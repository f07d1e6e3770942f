/*
 * Repairs card-type values on the payment lines of invoices stored in kaprzlqusql. When the window
 * first renders, it works out the working directory, honours an ENDALL.BEW stop file, and opens
 * the online database and, in some setups, the offline one. It then either closes at once
 * (AutoRun) or polls the stop file every second. The start button finds invoices where a non-"CC"
 * line carries a nonzero card type and a "CC" line carries zero, moves the value onto the "CC"
 * lines and clears it on the others. The _Base created during startup is shared by the timer and
 * the button handler.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows;
using System.Windows.Threading;
using X3000_Base;
using X3000_DB_Interface;
using X3000_Log;
using X3000_Resources;

namespace X3000Moduleinstellungen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Replaced with a new instance on every retry of the online open; Timer_Tick and
        /// btnStart_Click use whichever instance is current.
        /// </summary>
        private clsBase _Base;
        /// <summary>
        /// Must be set before CheckEndall runs, because the stop-file path is built from it.
        /// </summary>
        private string sWorkingDirectory;
        private DispatcherTimer timer;
        private clsLog log;

        public MainWindow()
        {
            InitializeComponent();
        }

        private void MetroWindow_ContentRendered(object sender, EventArgs e)
        {
            bool bOffline = false;

            sWorkingDirectory = Directory.GetCurrentDirectory();

            // Either of these two start directories means offline mode, with c:\kasseoff as the
            // base directory.
            if (sWorkingDirectory.ToLower() == "c:\\wkckasse" || sWorkingDirectory.ToLower() == "c:\\kasseoff\\wkcsetup")
            {
                sWorkingDirectory = "c:\\kasseoff";
                bOffline = true;
            }
            else
            {
                // Started from a setup subfolder, the parent is used instead, e.g.
                // C:\Kasse\WKCSETUP becomes C:\Kasse.
                if (sWorkingDirectory.ToLower().EndsWith("\\wkcsetup")) { sWorkingDirectory = sWorkingDirectory.Substring(0, sWorkingDirectory.LastIndexOf("\\")); }
            }

            log = new clsLog("999", sWorkingDirectory);
            // The stop file is checked before the database is touched, so a pending shutdown
            // avoids the database check entirely.
            if (CheckEndall(log)) return;

            try
            {
                tBlockStatus.Text = bOffline ? "Checking Database Offline..." : "Checking Database...";
                XResources.RefreshUiElement(tBlockStatus);

                while (true)
                {
                    // The second argument is 2 in offline mode and 1 otherwise.
                    _Base = new clsBase("999", bOffline ? 2 : 1, sWorkingDirectory);
                    _Base.OpenDatabase(1);

                    // Error -6 means another workstation is running the database check. Any answer
                    // other than Abort re-checks the stop file and retries with a fresh clsBase.
                    if (_Base.ErrorNumber == -6)
                    {
                        string sMessage = "DB Check wird gerade an einer anderen Arbeitsstation durchgeführt";
                        clsLog.MBoxResult res = log.Show_MessageBox(this, clsLog.enumTabellen._unbekannt, string.Empty, sMessage, clsLog.MBoxButtons.AbortRetryIgnore, clsLog.MBoxDefaultButton.Button3, 3000);
                        if (res == clsLog.MBoxResult.Abort)
                        {
                            Close();
                            return;
                        }
                        else { if (CheckEndall(log)) return; continue; }	// Wiederholungsversuch
                    }
                    else
                    {
                        break;
                    }
                }

                // Any other nonzero error ends the program after showing the clsBase message.
                if (_Base.ErrorNumber != 0)
                {
                    log.Show_MessageBox(this, clsLog.enumTabellen._unbekannt, string.Empty, _Base.ErrorMessage, clsLog.MBoxButtons.OK, 3000);
                    Close();
                    return;
                }

                // The offline database is opened too only in online mode, with an offline
                // connection string, an existing C:\kasseoff, and a real current directory (not
                // the adjusted one) ending in \wkcsetup.
                if (!bOffline && !string.IsNullOrEmpty(_Base.ConnectionStringOFF) && Directory.Exists("C:\\kasseoff") && Directory.GetCurrentDirectory().ToLower().EndsWith("\\wkcsetup"))
                {
                    tBlockStatus.Text = "Checking Database Offline...";
                    XResources.RefreshUiElement(tBlockStatus);

                    while (true)
                    {
                        // This reuses the same _Base for the offline database; no new instance is
                        // created on retry.
                        _Base.OpenDatabase(2);
                        if (_Base.ErrorNumber == -6)
                        {
                            string sMessage = "DB-Offline Check wird gerade an einer anderen Arbeitsstation durchgeführt";
                            clsLog.MBoxResult res = log.Show_MessageBox(this, clsLog.enumTabellen._unbekannt, string.Empty, sMessage, clsLog.MBoxButtons.AbortRetryIgnore, clsLog.MBoxDefaultButton.Button3, 3000);
                            if (res == clsLog.MBoxResult.Abort)
                            {
                                Close();
                                return;
                            }
                            else { if (CheckEndall(log)) return; continue; }	// Wiederholungsversuch
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (_Base.ErrorNumber != 0)
                    {
                        log.Show_MessageBox(this, clsLog.enumTabellen._unbekannt, string.Empty, $"Fehler {_Base.ErrorNumber} \nSiehe KALOG999.LOG", clsLog.MBoxButtons.OK, 3000);
                        Close();
                        return;
                    }
                }
            }
            catch (PsqlException ex)
            {
                log.Show_MessageBox_PsqlException(this, clsLog.enumTabellen._unbekannt, ex, clsLog.MBoxButtons.OK, 3000);
                Close();
                return;
            }
            catch (Exception ex)
            {
                log.Show_MessageBox_Exception(this, clsLog.enumTabellen._unbekannt, ex, clsLog.MBoxButtons.OK, 3000);
                Close();
                return;
            }

            tBlockStatus.Text = "Lade Lizenz...";
            XResources.RefreshUiElement(tBlockStatus);

            tBlockStatus.Text = string.Empty;

            // In AutoRun mode the database checks are the whole job; otherwise the window stays
            // open and polls ENDALL.BEW once a second.
            if (App.AutoRun)
            {
                Close();
            }
            else
            {
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += Timer_Tick;
                timer.Start();
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // This uses the log held by _Base rather than the log field set at startup.
            CheckEndall(_Base.help.log);
        }

        /// <summary>
        /// Returns true after logging and closing the window, but only when ENDALL.BEW exists and
        /// is non-empty. An empty file is ignored.
        /// </summary>
        private bool CheckEndall(clsLog _log)
        {
            FileInfo fi = new FileInfo(sWorkingDirectory + "\\ENDALL.BEW");
            fi.Refresh();
            if (fi.Exists && fi.Length > 0)
            {

                _log.Logfiles_write(clsLog.enumTabellen._unbekannt, "Automatisches Programmende (ENDALL.BEW)", clsLog.enumLogModus.Normal);
                Close();
                return true;
            }
            else
            {
                return false;
            }
        }

        private void MetroWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // The timer is null when AutoRun closed the window or startup ended early.
            timer?.Stop();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // After a successful run the button is relabelled, so a second click only closes
                // the window.
                if (btnStart.Content.ToString() == "Schließen") { Close(); return; }

                btnStart.IsEnabled = false;
                btnStart.RefreshUiElement();

                tBlockStatus.Text = "Lese Daten...";
                tBlockStatus.RefreshUiElement();

                DataTable dtPr = new DataTable();
                // The query collects each invoice that has at least one non-"CC" payment line with
                // a nonzero card type, ordered by date and invoice number.
                _Base.DBIF.FillDataTable(dtPr, "SELECT DISTINCT prguid, prdatum, prrenr FROM kaprsql JOIN kaprzlqusql ON prguid = przlquguid WHERE przlqu_cc_cardtype != 0 AND przlquart != 'CC' ORDER BY prdatum, prrenr", 50000000);

                DataTable dtPrzeile = new DataTable();
                int iCCMethode = 0;
                List<int> listInt0, listIntCC;
                int iCounter = 0;

                foreach (DataRow dr in dtPr.Rows)
                {
                    // One table is reused for every invoice, so it is emptied before each fill.
                    dtPrzeile.Clear();
                    iCCMethode = 0;
                    listInt0 = new List<int>();
                    listIntCC = new List<int>();

                    tBlockStatus.Text = $"{_Base.help.DatumParsen(dr["prdatum"].ToString()).ToString("dd.MM.yyyy")} Rg {dr["prrenr"]}";
                    tBlockStatus.RefreshUiElement();

                    // Single quotes are doubled because the GUID is embedded directly in SQL
                    // string literals below.
                    string sGuid = dr["prguid"].ToString().Replace("'", "''");

                    _Base.DBIF.FillDataTable(dtPrzeile, $"SELECT przlquzeilennr, przlquart, przlqu_cc_cardtype FROM kaprzlqusql WHERE przlquguid = '{sGuid}' ORDER BY przlquzeilennr");
                    foreach (DataRow dr2 in dtPrzeile.Rows)
                    {
                        if (dr2["przlquart"].ToString() != "CC" && Convert.ToInt32(dr2["przlqu_cc_cardtype"]) != 0)
                        {
                            iCCMethode = Convert.ToInt32(dr2["przlqu_cc_cardtype"]);
                            listIntCC.Add(Convert.ToInt32(dr2["przlquzeilennr"]));
                        }

                        if (dr2["przlquart"].ToString() == "CC" && Convert.ToInt32(dr2["przlqu_cc_cardtype"]) == 0)
                        {
                            listInt0.Add(Convert.ToInt32(dr2["przlquzeilennr"]));
                        }
                    }

                    // Invoices without a zero-type "CC" line are left unchanged and not counted.
                    if (listInt0.Count > 0 && listIntCC.Count > 0)
                    {
                        string sListenummern = string.Empty;
                        foreach (int iZeile in listInt0) { sListenummern += $"{iZeile},"; }
                        // Strips the trailing comma, e.g. "2,5," becomes "2,5", so it fits the IN
                        // clause.
                        if (sListenummern != string.Empty) sListenummern = sListenummern.Remove(sListenummern.Length - 1);

                        string sListenummernCC = string.Empty;
                        foreach (int iZeile in listIntCC) { sListenummernCC += $"{iZeile},"; }
                        if (sListenummernCC != string.Empty) sListenummernCC = sListenummernCC.Remove(sListenummernCC.Length - 1);

                        // The "CC" lines receive the type before the other lines are cleared. The
                        // two line sets cannot overlap because their przlquart conditions exclude
                        // each other.
                        _Base.DBIF.cmdExecuteNonQuery($"UPDATE kaprzlqusql SET przlqu_cc_cardtype = {iCCMethode} WHERE przlquguid = '{sGuid}' AND przlquzeilennr IN({sListenummern})");
                        _Base.DBIF.cmdExecuteNonQuery($"UPDATE kaprzlqusql SET przlqu_cc_cardtype = 0 WHERE przlquguid = '{sGuid}' AND przlquzeilennr IN({sListenummernCC})");

                        iCounter++;
                    }
                }

                // "#,0" groups thousands using the current culture, e.g. 1234 shows as 1.234 under
                // German settings.
                tBlockStatus.Text = $"Fertig! {iCounter.ToString("#,0")} Rechnungen korrigiert";
                btnStart.IsEnabled = true;
                btnStart.Content = "Schließen";
            }
            catch (PsqlException ex)
            {
                MessageBox.Show(ex.Message);
                // The button is re-enabled so the run can be started again; updates already
                // executed for earlier invoices stay in place.
                btnStart.IsEnabled = true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                btnStart.IsEnabled = true;
            }
        }
    }
}
