/*
 * Event handlers for the converter form. They delete a website instance together with its
 * conversion history, errors and jobs, trim instance text fields when focus leaves them, stop the
 * converter service, export the error grid to CSV, show the detail of the clicked error row, reset
 * the counters, and switch debug mode on or off and save that setting. The handlers share the
 * form's dbContext, the _totalErrors, _totalConversions, _shutdown and _debugMode fields, and the
 * table loaders. The refresh timer calls RefreshData on each tick.
 */
using System;
using System.Linq;
using System.Data;
using System.Windows.Forms;
using System.Diagnostics;
using System.Timers;
using Telerik.WinControls.UI;

using Zalrivex.Skyline.Converter.Common;
using Telerik.OpenAccess;

namespace Zalrivex.Skyline.Converter.App
{
    public partial class FormConverter : Form
    {

        private void UxButtonDeleteWebsite_Click(object sender, EventArgs e)
        {

            // The caption reads the selected item's text, so a list item must be selected when
            // this runs.
            DialogResult result =  MessageBox.Show("Are you sure that you want to remove this website from the PDF Converter?", "Delete " + UxListInstances.SelectedItem.Text, MessageBoxButtons.OKCancel);
            if (result == DialogResult.Cancel)   return;  //quit if cancel pressed.

            var websiteName = UxListInstances.SelectedItem.Text;
            // The website is looked up by name, and FirstOrDefault returns null when no row
            // matches; in that case nothing is deleted.
            var website = dbContext.SkylineInstances.Where(w => w.SkylineName == websiteName).FirstOrDefault();

            if (website != null)
            {


                // The history, error and job rows for the instance are queued for deletion before
                // the website row, so all of them are removed in the same save.
                var conversionHistory2Delete = dbContext.ConversionHistories.Where(h => h.SkylineInstanceId == website.SkylineInstanceId);
                var error2Delete = dbContext.Errors.Where(err => err.SkylineInstanceId == website.SkylineInstanceId);
                var jobs2Delete = dbContext.Jobs.Where(j => j.SkylineInstanceId == website.SkylineInstanceId);


                try
                {
                    dbContext.Delete(conversionHistory2Delete);
                    dbContext.Delete(error2Delete);
                    dbContext.Delete(jobs2Delete);

                    dbContext.Delete(website);
                    // A single SaveChanges commits all four deletes together.
                    dbContext.SaveChanges();
                    LoadWebsiteTable();
                    LoadConverterTable();
                    DebugLog("PDF Converter ready");
                    DebugLog("*");
                    DebugLog("");


                }
                catch (Exception exception)
                {
                    // On failure only the innermost exception's message is shown, and the pending
                    // deletes are dropped from the context.
                    dbContext.ClearChanges();
                    MessageBox.Show(exception.GetBaseException().Message);

                }
              
            }
            // This reload runs on every path after the user confirms: on success, when no website
            // is found, and after a failed delete.
            LoadWebsiteTable();            
            
        }

        private void UxCheckBoxWebsiteOnline_MouseUp(object sender, MouseEventArgs e)
        {
            // Ticking the box only enables the website buttons; the online state is not stored
            // here.
            WebsiteButtonsEnabled(true);  //visual indicator that save required.
        }

        private void radLabel31_Click(object sender, EventArgs e)
        {

        }

        private void UxTextBoxInstanceUpload_Leave(object sender, EventArgs e)
        {
            // Surrounding spaces are removed when focus leaves the box, so "  abc  " becomes
            // "abc". The other Leave handlers below do the same for their fields.
            UxTextBoxInstanceUpload.Text = UxTextBoxInstanceUpload.Text.Trim();
        }

        private void UxTextBoxInstanceUrl_Leave(object sender, EventArgs e)
        {
            UxTextBoxInstanceUrl.Text = UxTextBoxInstanceUrl.Text.Trim();
        }

        private void UxTextBoxInstanceDocuments_Leave(object sender, EventArgs e)
        {
            UxTextBoxInstanceDocuments.Text = UxTextBoxInstanceDocuments.Text.Trim();
        }

        private void UxTextBoxInstanceErrors_Leave(object sender, EventArgs e)
        {
            UxTextBoxInstanceErrors.Text = UxTextBoxInstanceErrors.Text.Trim();
        }

        private void UxTextBoxInstanceDriver_Leave(object sender, EventArgs e)
        {
            UxTextBoxInstanceDriver.Text = UxTextBoxInstanceDriver.Text.Trim();
        }

        private void UxSMTPpassword_TextChanged(object sender, EventArgs e)
        {

        }

        private void radGridErrors_Click(object sender, EventArgs e)
        {

        }

        private void UxButtonStop_Click(object sender, EventArgs e)
        {

            // The status shows a placeholder and the button is disabled, so the stop cannot be
            // requested again from this button.
            UxTextBoxPdfConverterStatus.Text = "...";
            UxButtonStop.Enabled = false;

            NeeviaHelper.StopService("Skyline PDF Converter");


        }


        private void UxButtonExport_Click(object sender, EventArgs e)
        {
            // Hidden rows and columns are left out of the export, and all summaries are included.
            Telerik.WinControls.UI.Export.ExportToCSV export = new Telerik.WinControls.UI.Export.ExportToCSV(radGridErrors);
            export.HiddenColumnOption = Telerik.WinControls.UI.Export.HiddenOption.DoNotExport;
            export.HiddenRowOption = Telerik.WinControls.UI.Export.HiddenOption.DoNotExport;
            export.SummariesExportOption = Telerik.WinControls.UI.Export.SummariesOption.ExportAll;
            export.FileExtension = "csv";

            // The path has no extension; the "csv" FileExtension completes it to the
            // ExportedError.csv name reported below.
            var fileName = "C:\\Skyline\\Logfiles\\ExportedError";

                export.RunExport(fileName);
                MessageBox.Show("Errors exported to C:\\Skyline\\Logfiles\\ExportedError.csv", "Export Complete",
                    MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
          
        }

        private void _timerRefresh_Tick(object sender, EventArgs e)
        {
            RefreshData();
       
        }

        private void radGridErrors_CellClick(object sender, GridViewCellEventArgs e)
        {
            // Header and group rows carry no error data. The exact type comparison skips only
            // these two row types.
            if ((e.Row.GetType() == typeof(Telerik.WinControls.UI.GridViewTableHeaderRowInfo))  || (e.Row.GetType() == typeof(Telerik.WinControls.UI.GridViewGroupRowInfo))) return;
            UpdateErrorDetail(radGridErrors.CurrentRow);
        }


        private void UpdateErrorDetail(GridViewRowInfo currentRow)
        {
            // Null rows and the grid's new-row placeholder are ignored, so the details box keeps
            // its previous text.
            if  (currentRow != null && !(currentRow is GridViewNewRowInfo))
            { 
             UxTextBoxErrorDetails.Text = GetSafeString(currentRow.Cells["Error_Detail"].Value);
            }
        }

        private void UxCheckBoxWait_ToggleStateChanged(object sender, StateChangedEventArgs args)
        {
            // _shutdown mirrors the checkbox on every toggle.
            _shutdown = UxCheckBoxWait.Checked;
        }

        private void UxTextBoxInstanceUrl_MouseUp(object sender, MouseEventArgs e)
        {

        }

        private void UxTextBoxInstanceName_Enter(object sender, EventArgs e)
        {
            UxTextBoxInstanceName.SelectAll();
        }

        private void groupBox2_Enter(object sender, EventArgs e)
        {

        }

        private void UxButtonResetErrors_Click(object sender, EventArgs e)
        {

            // Only the in-memory counters and their displayed text are cleared; nothing is written
            // to the database.
            _totalErrors = 0;
            _totalConversions = 0;

            UxTextBoxErrorCount.Text = "0";
            UxTextBoxConversions.Text = "0";
            DebugLog("Counters reset");
        }

   
        private void UxCheckBoxDebug_ToggleStateChanged(object sender, StateChangedEventArgs args)
        {

            // The setting is saved as "true" or "false" under DebugMode. _debugMode is set before
            // logging when turning on and cleared after logging when turning off, so it is true
            // during both DebugLog calls.
            if (UxCheckBoxDebug.CheckState == CheckState.Checked)
            {
                UxCheckBoxDebug.Text = "Debug Mode ON";
                _debugMode = true;

                ConfigHelper.Save("DebugMode", "true");
                DebugLog("Debug Mode turned on");


            }
            else
            {
                UxCheckBoxDebug.Text = "Debug Mode OFF";
                ConfigHelper.Save("DebugMode", "false");
                DebugLog("Debug Mode turned off");

                _debugMode = false;

            }

        }

        protected override void Dispose(bool disposing)
        {
            // Managed components are disposed only on an explicit Dispose, not during
            // finalization.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }


}
