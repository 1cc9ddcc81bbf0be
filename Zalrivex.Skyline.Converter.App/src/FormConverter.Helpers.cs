/*
 * Backs the converter settings window. The constructor opens the SkylineConverter database with
 * the configured instance and credentials, reads debug mode and the two timeouts with defaults,
 * fills the converter grid, dropdown and website list, shows the Neevia folders found in the
 * registry, and then starts the refresh timer. The Add button saves this machine as a PdfConverter
 * row only if it has none and its priority is unused, then reloads the table. RefreshData shows
 * service status and adds to running totals the conversions and errors recorded for this machine
 * since its previous call. It exits the app once _shutdown is set and the converter is not busy.
 * The other helpers kill Office processes, restart DCStart, test folder access and write to
 * ConverterApp.txt.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Telerik.WinControls.UI;
using Zalrivex.Skyline.Converter.Common;

namespace Zalrivex.Skyline.Converter.App
{
    public partial class FormConverter : Form
    {
        /// <summary>
        /// One context, created in the constructor, is shared by every database call in the form.
        /// </summary>
        private EntitiesModel dbContext;
        private List<SkylineWebsite> _skyineWebsites;
        private int _officeTimeout;
        private int _neeviaTimeout;
        private bool _shutdown;
        private int _totalErrors;
        private int _totalConversions;
        /// <summary>
        /// Copied from the checkbox once at startup, and read by DebugLog on every call.
        /// </summary>
        private bool _debugMode;
        /// <summary>
        /// Starts at construction time, so the first refresh counts only records written after the
        /// form opened.
        /// </summary>
        private DateTime _lastRefresh = DateTime.Now;

        public FormConverter()
        {
            InitializeComponent();
            // The log file is set up first, so that later DebugLog and ErrorLog calls have a
            // target.
            DebugHelper.CreateLogFile("ConverterApp.txt");

            // The same settings and connection string as the service.
            dbContext = new EntitiesModel("data source=" + ConfigHelper.GetString("SQLinstance") + ";initial catalog=SkylineConverter;persist security info=True;user id=" + ConfigHelper.GetString("SQLusername") + ";password=" + ConfigHelper.GetString("SQLpassword"));
            // A missing DebugMode setting turns debug logging on.
            UxCheckBoxDebug.Checked = ConfigHelper.GetBoolean("DebugMode") ?? true;
            _debugMode = UxCheckBoxDebug.Checked;
            // When the settings are missing, the Neevia timeout defaults to 7 and the Office
            // timeout to 15.
            _neeviaTimeout = ConfigHelper.GetInt("NeeviaTimeOut") ?? 7;
            _officeTimeout = ConfigHelper.GetInt("OfficeTimeout") ?? 15;
            UxTextBoxNeeviaTimeout.Text = _neeviaTimeout.ToString();
            UxTextBoxOfficeTimeout.Text = _officeTimeout.ToString();

            LoadConverterTable();
            LoadWebsiteTable();

            // If either the key or its PATH value is missing, both boxes show "Not Configured".
            // Otherwise a PATH of D:\Neevia gives D:\Neevia\DEF_FOLDERS\IN and
            // D:\Neevia\DEF_FOLDERS\ERROR.
            RegistryKey neevia = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Neevia.Com\docConverterPro");
            object neeviaPath = neevia == null ? null : neevia.GetValue("PATH");
            UxTextBoxNeeviaInDir.Text = neeviaPath == null ? "Not Configured" : Path.Combine(neeviaPath.ToString(), "DEF_FOLDERS", "IN");
            UxTextBoxNeeviaErrorDir.Text = neeviaPath == null ? "Not Configured" : Path.Combine(neeviaPath.ToString(), "DEF_FOLDERS", "ERROR");

            // The timer starts only after every control has been filled.
            _timerRefresh.Start();
        }

        private void LoadConverterTable()
        {
            radGridConverters.DataSource = DatabaseHelper.GetPdfConverters(dbContext);

            PdfConverter converter = DatabaseHelper.GetNodeDetails(dbContext, Environment.MachineName);
            // A row counts as this machine's converter only when it exists and its id is not
            // Guid.Empty.
            bool added = converter != null && converter.PdfConverterId != Guid.Empty;
            UxTextBoxPdfConverter.Text = Environment.MachineName;
            if (added)
            {
                UxSpinConverterPriority.Value = converter.Priority;
                UxCheckBoxOnline.Checked = converter.Online;
                UxCheckBoxBusy.Checked = converter.Busy;
            }
            // The path is shown only for an added converter with a non-empty Path.
            UxTextBoxConverterInDir.Text = added && !string.IsNullOrEmpty(converter.Path) ? converter.Path : "Not Configured";

            // The add controls are offered only while this PC is not a converter.
            UxButtonAddConverter.Visible = !added;
            UxLabelPriority.Visible = !added;
            UxSpinPriority.Visible = !added;
            // Exactly one of the two states is visible: either the add controls or the
            // already-added label.
            UxLabelAreadyAdded.Visible = added;

            UxDropDownListConverters.Items.Clear();
            UxDropDownListConverters.Items.Add("All Converters");
            // Index 0 is always "All Converters", followed by the names from the database, and
            // selection is reset to it on every reload.
            UxDropDownListConverters.Items.AddRange(DatabaseHelper.GetPdfConverterNames(dbContext).ToArray<object>());
            UxDropDownListConverters.SelectedIndex = 0;
        }

        private void LoadWebsiteTable()
        {
            // The list is kept in the field and added in the same order, so each UxListInstances
            // row matches the list item at the same index.
            _skyineWebsites = DatabaseHelper.GetSkylineInstances(dbContext);
            UxListInstances.Items.Clear();
            foreach (SkylineWebsite website in _skyineWebsites)
            {
                UxListInstances.Items.Add(new RadListDataItem(website.Name));
            }
        }

        private void UxButtonAddConverter_Click(object sender, EventArgs e)
        {
            // The cast drops any fractional part of the spin value.
            int priority = (int)UxSpinPriority.Value;

            // The database is checked again here rather than relying on the button's visibility;
            // if a row already exists, the click only reloads the table.
            if (DatabaseHelper.IsPdfConverterConfigured(dbContext, Environment.MachineName) == false)
            {
                // A duplicate priority shows a message and returns before saving or reloading.
                if (DatabaseHelper.DoesPdfConverterPriorityExist(dbContext, priority))
                {
                    MessageBox.Show("Please select a unique Priority level for this PDF Converter", "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                    return;
                }

                // A new row starts Ready, online and not busy, with a fixed input path.
                // PdfConverterId is not assigned here.
                DatabaseHelper.SaveObjectToDb(dbContext, new PdfConverter
                {
                    Name = Environment.MachineName,
                    Priority = priority,
                    Path = "C:\\Skyline\\ConverterIN",
                    StatusId = DatabaseHelper.GetStatusId("Ready", dbContext),
                    Online = true,
                    Busy = false
                });
                DebugLog("PDF Converter " + Environment.MachineName + " added with priority " + priority);
            }
            // Reloading hides the add controls once the row exists.
            LoadConverterTable();
        }

        /// <summary>
        /// Shows the two services' status and counts the conversions and errors of this PC's converter
        /// since the last refresh. Once a close is waiting, the app ends when the converter is idle.
        /// </summary>
        private void RefreshData()
        {
            UxTextBoxDCStartStatus.Text = NeeviaHelper.GetServiceStatus("DCStart");
            UxTextBoxPdfConverterStatus.Text = NeeviaHelper.GetServiceStatus("Skyline PDF Converter");

            // Each refresh covers the window from the previous refresh (exclusive) to now
            // (inclusive). With refreshes at 10:00:00 and 10:00:05, a record at exactly 10:00:05
            // is counted in this window and not again in the next. _lastRefresh moves forward
            // before the null check, so when no row is found that window is skipped for good.
            DateTime from = _lastRefresh;
            DateTime to = DateTime.Now;
            _lastRefresh = to;
            PdfConverter converter = DatabaseHelper.GetNodeDetails(dbContext, Environment.MachineName);
            // With no row for this machine, the totals and the shutdown check are skipped.
            if (converter == null)
                return;

            _totalConversions += dbContext.ConversionHistories.Count(h => h.PdfConverterId == converter.PdfConverterId && h.EndTime > from && h.EndTime <= to);
            _totalErrors += dbContext.Errors.Count(err => err.PdfConverterId == converter.PdfConverterId && err.Date > from && err.Date <= to);
            UxTextBoxConversions.Text = _totalConversions.ToString();
            UxTextBoxErrorCount.Text = _totalErrors.ToString();

            // Busy is read fresh on every refresh, so the app closes on the first refresh after
            // the converter goes idle.
            if (_shutdown && converter.Busy == false)
            {
                DebugLog("The PDF Converter is idle. Closing");
                Application.Exit();
            }
        }

        private bool KillOfficeProgramsNow(out string error)
        {
            // Processes are killed in this order, and the first failure stops the loop, so later
            // programs are not attempted.
            foreach (string program in new[] { "winword", "powerpnt", "excel", "mspub" })
            {
                try
                {
                    // A false result returns an error without logging it; only exceptions are
                    // written to the log.
                    if (ProcessHelper.KillProcessByNameNow(program) == false)
                    {
                        error = "Unable to close " + program;
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("Unable to close " + program + ": " + ex.Message, "KillOfficeProgramsNow");
                    error = "Unable to close " + program + ": " + ex.Message;
                    return false;
                }
            }
            error = string.Empty;
            return true;
        }

        private bool RestartNeeviaService(string callingProcedure, out string error)
        {
            DebugLog("RestartNeeviaService called by " + callingProcedure);
            // The check relies on the exact status strings returned by NeeviaHelper; "Service not
            // found" means no restart is attempted.
            if (NeeviaHelper.GetServiceStatus("DCStart") == "Service not found")
            {
                error = "Service DCStart not found";
                return false;
            }

            ServiceHelper.RestartService("DCStart", 60000);
            // Status is read again after the restart. Anything other than "Running" fails, for
            // example "Stopped" gives "The service DCStart is Stopped".
            string status = NeeviaHelper.GetServiceStatus("DCStart");
            UxTextBoxDCStartStatus.Text = status;
            if (status != "Running")
            {
                error = "The service DCStart is " + status;
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Writes and deletes test.txt to prove both write and delete access.
        /// </summary>
        private bool TestDir(string path, bool showMessage)
        {
            // A fixed file name is used, so an existing test.txt in the folder is overwritten and
            // then deleted.
            string testFile = Path.Combine(path, "test.txt");
            try
            {
                File.WriteAllText(testFile, "File access test");
                File.Delete(testFile);
            }
            catch (Exception)
            {
                // A failure in either the write or the delete returns false. The failure is always
                // logged, but the message box appears only when showMessage is true.
                if (showMessage)
                    MessageBox.Show("The PDF Converter does not have full access to this folder\n\n" + path, "Access Permissions", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ErrorLog("The PDF Converter does not have full access to this folder: " + path, "TestDir");
                return false;
            }
            return true;
        }

        private static string GetSafeString(object value)
        {
            // Null becomes an empty string instead of throwing.
            return value == null ? string.Empty : value.ToString();
        }

        private void ErrorLog(string errorMessage, string function)
        {
            // Errors are logged regardless of debug mode, with a "!!" prefix to tell them apart.
            DebugHelper.LogMessage("!! " + function + ": " + errorMessage, "ConverterApp.txt");
        }

        private void DebugLog(string message)
        {
            if (_debugMode)
                DebugHelper.LogMessage(message, "ConverterApp.txt");
        }
    }
}
