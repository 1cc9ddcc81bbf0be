/*
 * Handles the buttons, list selections and key presses of the converter configuration form. Edits
 * are applied to entities fetched through the shared dbContext and written with SaveChanges, and
 * after each write the affected grids are reloaded with LoadConverterTable and LoadWebsiteTable.
 * Folder inputs go through TestDir before they are stored or opened in the shell. Timeouts are
 * validated into the _officeTimeout and _neeviaTimeout fields and saved with ConfigHelper, and the
 * close button either ends the process at once or sets _shutdown. The add and update website
 * buttons are disabled after a save and enabled by any key press in a website field.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using System.Xml.Linq;
using System.IO;
using System.Diagnostics;
using Zalrivex.Skyline.Converter.Common;
using Telerik.WinControls.UI.Data;
using System.Reflection;


namespace Zalrivex.Skyline.Converter.App
{
    public partial class FormConverter : Form
    {
        #region Event Handlers

        /// <summary>
        /// Saves the priority, online and busy state of the converter named in
        /// UxTextBoxPdfConverter. Rows are matched by name, so the name box is the key and is not
        /// itself edited here.
        /// </summary>
        private void UxButtonUpdate_Click( object sender, EventArgs e )
        {
            PdfConverter converter;

            int newPriority = (int)UxSpinConverterPriority.Value;
            string converterName = UxTextBoxPdfConverter.Text;

            // Priorities must be unique across converters, but the converter being edited is left
            // out by name. For example, re-saving converter A at priority 2 passes, while moving A
            // to 3 is refused if B already holds 3.
            if( ( from c in dbContext.PdfConverters
                  where c.Priority == newPriority && c.Name != converterName
                  select c ).Any() )
            {
                MessageBox.Show( "Please select a unique Priority level for this PDF Converter", "Configuration Error", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
                return;
            }

            converter = ( from c1 in dbContext.PdfConverters
                          where c1.Name == UxTextBoxPdfConverter.Text
                          select c1 ).FirstOrDefault();

            // An unknown name does nothing at all: no save, no reload and no message.
            if( converter != null )
            {
                converter.Priority = (int)UxSpinConverterPriority.Value;
                converter.Online = UxCheckBoxOnline.Checked;
                converter.Busy = UxCheckBoxBusy.Checked;

                dbContext.SaveChanges();

                // Both grids are reloaded because the website table also reflects converter state;
                // the log lines match what the refresh button writes.
                LoadConverterTable();
                LoadWebsiteTable();
                DebugLog( "PDF Converter ready" );
                DebugLog( "*" );
                DebugLog( "" );
            }
        }

        /// <summary>
        /// Closes the running office programs, then restarts the conversion service, updating a
        /// status box before each step.
        /// </summary>
        private void UxButtonRestart_Click( object sender, EventArgs e )
        {
            string error;

            UxTextBoxDCStartStatus.Text = "Restarting Office apps...";
            // DoEvents lets the status text repaint before the blocking call that follows, which
            // would otherwise freeze the form with the old text.
            Application.DoEvents();

            // A failure to close the programs is treated as fatal: the user is told and the
            // application exits instead of trying the service restart.
            if( KillOfficeProgramsNow( out error ) == false )
            {
                MessageBox.Show( "Unable to close running Office programs\n\n" + error + " \n\n Unable to continue", "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
                Application.Exit();
                return;
            }

            UxTextBoxDCStartStatus.Text = "Restarting DCStart...";
            Application.DoEvents();

            string errText = string.Empty;
            // The caller's method name is passed along so the restart helper can tag its own
            // logging with it.
            if( RestartNeeviaService( System.Reflection.MethodInfo.GetCurrentMethod().Name, out errText ) == false )
            {
                ErrorLog( "!!! Error resetting the Neevia Service: " + errText, System.Reflection.MethodInfo.GetCurrentMethod().Name );
                MessageBox.Show( "Error trying to restart the service DCStart: " + errText, "Error", MessageBoxButtons.OK, MessageBoxIcon.Hand );
            }
        }

        /// <summary>
        /// Removes the named converter together with its error and conversion-history rows, after
        /// the user confirms.
        /// </summary>
        private void UxButtonDeleteConverter_Click( object sender, EventArgs e )
        {
            DialogResult result;
            PdfConverter converter;

            converter = ( from c in dbContext.PdfConverters
                          where c.Name == UxTextBoxPdfConverter.Text
                          select c ).FirstOrDefault();

            if( converter != null )
            {
                result = MessageBox.Show( "Are you sure that you want to remove this PDF converter " + UxTextBoxPdfConverter.Text + "?", "Delete PDF Converter", MessageBoxButtons.YesNo, MessageBoxIcon.Question );
                if( result == DialogResult.No )
                    return;

                // The refresh timer is paused so a periodic reload does not run against the
                // context while the deletions are pending.
                _timerRefresh.Stop();

                // Error and history rows are keyed by PdfConverterId and are deleted in the same
                // save as the converter, so no orphaned rows remain.
                var converterErrors = from errors in dbContext.Errors
                                      where errors.PdfConverterId == converter.PdfConverterId
                                      select errors;

                dbContext.Delete( converterErrors );

                var converterConversions = from conversions in dbContext.ConversionHistories
                                           where conversions.PdfConverterId == converter.PdfConverterId
                                           select conversions;

                dbContext.Delete( converterConversions );

                dbContext.Delete( converter );

                // All three deletions are committed by one SaveChanges; on failure ClearChanges
                // drops the pending deletions so later saves on the shared context do not retry
                // them.
                try
                {
                    dbContext.SaveChanges();
                }
                catch( Exception err )
                {
                    DebugLog( "!! Unexpected error in Delete PDF Converter: " + err.Message );
                    dbContext.ClearChanges();
                    MessageBox.Show( err.GetBaseException().Message );
                }
            }

            // This reset runs whether or not a converter was found or the delete succeeded: the
            // add controls are shown again and the timer is restarted.
            LoadConverterTable();

            UxButtonAddConverter.Visible = true;
            UxLabelPriority.Visible = true;
            UxSpinPriority.Visible = true;
            UxLabelAreadyAdded.Visible = false;
            _timerRefresh.Start();
        }

        /// <summary>
        /// Opens the converter input folder in the shell.
        /// </summary>
        private void UxButtonConverterIn_Click( object sender, EventArgs e )
        {
            string directory;

            directory = UxTextBoxConverterInDir.Text.Trim();

            // The placeholder text shown when no folder is set is skipped, so TestDir is never
            // asked about it.
            if( directory == "Not Configured" )
                return;

            if( TestDir( directory, true) == false )
                return;

            // The existence check runs after TestDir, so Process.Start is only given a folder that
            // is present at that moment.
            if( Directory.Exists( directory ) == true )
                Process.Start( directory );
        }

        /// <summary>
        /// Opens the input folder shown in UxTextBoxNeeviaInDir once it passes TestDir and exists.
        /// </summary>
        private void UxButtonNeeviaIn_Click( object sender, EventArgs e )
        {
            string directory;

            directory = UxTextBoxNeeviaInDir.Text.Trim();

            if( TestDir( directory, true ) == false )
                return;

            if( Directory.Exists( directory ) == true )
                Process.Start( directory );
        }

        /// <summary>
        /// Opens the error folder shown in UxTextBoxNeeviaErrorDir under the same checks.
        /// </summary>
        private void UxButtonNeeviaErr_Click( object sender, EventArgs e )
        {
            string directory;

            directory = UxTextBoxNeeviaErrorDir.Text.Trim();

            if( TestDir( directory, true ) == false )
                return;

            if( Directory.Exists( directory ) == true )
                Process.Start( directory );
        }

        #region Website settings tab

        /// <summary>
        /// Fills the website fields from the database row whose SkylineName matches the selected
        /// list text.
        /// </summary>
        private void UxListInstances_SelectedIndexChanged( object sender, PositionChangedEventArgs e )
        {
            RadListDataItem listDataItem;
            SkylineInstance skylineInstance;
            string selectedName;

            listDataItem = UxListInstances.SelectedItem;

            // An empty selection only disables the add and update buttons and leaves the fields as
            // they were.
            if( listDataItem == null )
            {
                WebsiteButtonsEnabled( false );
                return;
            }

            selectedName = listDataItem.Text;

            skylineInstance = ( from w in dbContext.SkylineInstances
                                where w.SkylineName == selectedName
                                select w ).FirstOrDefault();

            // If no row matches, the fields keep their previous values and the delete button is
            // left unchanged.
            if( skylineInstance != null )
            {
                UxTextBoxInstanceName.Text = selectedName;
                UxTextBoxInstanceUrl.Text = skylineInstance.SkylineUrl;
                UxTextBoxInstanceUpload.Text = skylineInstance.UploadFolder;
                UxTextBoxInstanceDocuments.Text = skylineInstance.DocumentsFolder;
                UxTextBoxInstanceErrors.Text = skylineInstance.ErrorsFolder;
                UxTextBoxInstanceDriver.Text = skylineInstance.UploadedDriverFolder;
                UxCheckBoxWebsiteOnline.Checked = skylineInstance.Online;
                UxButtonDeleteWebsite.Enabled = true;
            }

            // Buttons stay disabled right after loading, so a save is possible only after a key
            // press edits a field.
            WebsiteButtonsEnabled( false );
        }

        private void UxTextBoxInstanceName_KeyUp( object sender, KeyEventArgs e )
        {
            WebsiteButtonsEnabled( true );
        }

        /// <summary>
        /// Add and update are always switched together; the key-up handlers enable them and a load
        /// or save disables them.
        /// </summary>
        private void WebsiteButtonsEnabled( bool state )
        {
            UxButtonAddWebsite.Enabled = state;
            UxButtonUpdateWebsite.Enabled = state;
        }

        /// <summary>
        /// Adds a new website row after a duplicate-name check and after every folder passes
        /// TestDir.
        /// </summary>
        private void UxButtonAddWebsite_Click( object sender, EventArgs e )
        {
            string matchingName = string.Empty;
            string currentWebsite = UxTextBoxInstanceName.Text.Trim();

            // Check that name does not already exist
            _skyineWebsites = DatabaseHelper.GetSkylineInstances( dbContext );
            // The name is checked trimmed, as it is stored.
            matchingName = ( from s in _skyineWebsites where s.Name == currentWebsite select s.Name ).FirstOrDefault();

            if( string.IsNullOrEmpty( matchingName ) == false )
            {
                MessageBox.Show( "The website name already exists" );
                return;
            }

            // Check that directories exist
            if( TestDir( UxTextBoxInstanceDocuments.Text.Trim(), true ) == false ) 
                return;

            if( TestDir( UxTextBoxInstanceUpload.Text.Trim(), true ) == false )
                return;

            if( TestDir( UxTextBoxInstanceDriver.Text.Trim(), true ) == false )
                return;

            if( TestDir( UxTextBoxInstanceErrors.Text.Trim(), true ) == false )
                return;

            // The fixed converter input folder is checked as well, because every website relies on
            // it.
            if( TestDir( "C:\\Skyline\\ConverterIN", true ) == false ) 
                return;

            SkylineInstance siteConfig = new SkylineInstance();
            siteConfig.SkylineName = UxTextBoxInstanceName.Text.Trim();
            siteConfig.SkylineUrl = UxTextBoxInstanceUrl.Text.Trim();
            siteConfig.DocumentsFolder = UxTextBoxInstanceDocuments.Text.Trim();
            siteConfig.UploadFolder = UxTextBoxInstanceUpload.Text.Trim();
            siteConfig.UploadedDriverFolder = UxTextBoxInstanceDriver.Text.Trim();
            siteConfig.ErrorsFolder = UxTextBoxInstanceErrors.Text.Trim();
            siteConfig.Online = UxCheckBoxWebsiteOnline.Checked;

            // The new entity is tracked by the shared context and written at once; a failure in
            // SaveChanges is not caught here.
            dbContext.Add( siteConfig );
            dbContext.SaveChanges();

            WebsiteButtonsEnabled( false );
            LoadWebsiteTable();
        }

        /// <summary>
        /// Trims the URL box down to its host part, checks that it forms a valid address, and opens
        /// it in the browser.
        /// </summary>
        private void UxButtonTestURL_Click( object sender, EventArgs e )
        {
            try
            {
                string url = UxTextBoxInstanceUrl.Text;

                // Only one scheme prefix is stripped; the host is rebuilt with http below either
                // way.
                if( url.StartsWith( "http://" ) )
                    url = url.Substring( "http://".Length );
                if( url.StartsWith( "https://" ) )
                    url = url.Substring( "https://".Length );

                // Everything from the last slash onward is cut until no slash remains, for example
                // host/a/b becomes host/a and then host.
                while( url.Contains( "/" ) )
                {
                    url = url.Remove( url.LastIndexOf( "/" ) );
                }
                // The Uri constructor throws on a malformed host, which drops to the catch before
                // anything is opened.
                new Uri( "http://" + url );
                Process.Start( "http://" + url );

                // The box keeps the host without its scheme only after the browser launch
                // succeeded.
                UxTextBoxInstanceUrl.Text = url;
            }
            catch( Exception )
            {
                MessageBox.Show( "Incorrectly formatted URL" );
            }
        }

        private void UxTextBoxInstanceUrl_KeyUp( object sender, KeyEventArgs e )
        {
            WebsiteButtonsEnabled( true );
        }

        private void UxTextBoxInstanceUpload_KeyUp( object sender, KeyEventArgs e )
        {
            WebsiteButtonsEnabled( true );
        }

        private void UxTextBoxInstanceDocuments_KeyUp( object sender, KeyEventArgs e )
        {
            WebsiteButtonsEnabled( true );
        }

        private void UxTextBoxInstanceErrors_KeyUp( object sender, KeyEventArgs e )
        {
            WebsiteButtonsEnabled( true );
        }

        private void UxTextBoxInstanceDriver_KeyUp( object sender, KeyEventArgs e )
        {
            WebsiteButtonsEnabled( true );
        }

        /// <summary>
        /// Rewrites the website row selected by name with the field values, after the same folder
        /// checks as an add.
        /// </summary>
        private void UxButtonUpdateWebsite_Click( object sender, EventArgs e )
        {
            // Check that directories exist
            if( TestDir( UxTextBoxInstanceDocuments.Text.Trim(), true ) == false )
                return;

            if( TestDir( UxTextBoxInstanceUpload.Text.Trim(), true ) == false )
                return;

            if( TestDir( UxTextBoxInstanceDriver.Text.Trim(), true ) == false )
                return;

            if( TestDir( UxTextBoxInstanceErrors.Text.Trim(), true ) == false )
                return;

            if( TestDir( "C:\\Skyline\\ConverterIN", true ) == false )
                return;

            // Buttons are disabled before the lookup, so they stay disabled even when no row is
            // found.
            WebsiteButtonsEnabled( false );

            // The lookup uses the untrimmed name text while the stored name is trimmed, so the
            // name field is matched as typed.
            var siteConfig = ( from s in dbContext.SkylineInstances
                               where s.SkylineName == UxTextBoxInstanceName.Text
                               select s ).FirstOrDefault();

            if( siteConfig != null )
            {
                siteConfig.SkylineName = UxTextBoxInstanceName.Text.Trim();
                siteConfig.SkylineUrl = UxTextBoxInstanceUrl.Text.Trim();
                siteConfig.UploadFolder = UxTextBoxInstanceUpload.Text.Trim();
                siteConfig.DocumentsFolder = UxTextBoxInstanceDocuments.Text.Trim();
                siteConfig.ErrorsFolder = UxTextBoxInstanceErrors.Text.Trim();
                siteConfig.UploadedDriverFolder = UxTextBoxInstanceDriver.Text.Trim();
                siteConfig.Online = UxCheckBoxWebsiteOnline.Checked;
                dbContext.SaveChanges();
            }
            else
            {
                MessageBox.Show( "Unable to find a database entry for the website " + UxTextBoxInstanceName.Text );
            }
        }

        #endregion

        #region Advanced settings tab

        /// <summary>
        /// Shows the error rows from the start of the chosen day onward, for every converter or for
        /// one converter by name.
        /// </summary>
        private void UxButtonLoadErrors_Click( object sender, EventArgs e )
        {
            string tempDateTime;
            DateTime selectedDateTime;
            IQueryable<object> errors = null;

            // Formatting the date and appending midnight drops the time of day, so a picker value
            // in the afternoon still loads from the start of that day; both steps use the current
            // culture.
            tempDateTime = UxDateTimePicker.Value.ToShortDateString();
            selectedDateTime = Convert.ToDateTime( tempDateTime + " 00:00:00" );

            // Filter by converter
            if( UxDropDownListConverters.Text == "All Converters" )
            {
                errors = DatabaseHelper.GetErrors( dbContext, selectedDateTime );
            }
            else
            {
                string converterName;

                converterName = UxDropDownListConverters.Text;

                errors = DatabaseHelper.GetErrors( dbContext, selectedDateTime, converterName );
            }

            // The grid is bound before the check below, since its columns come from the bound
            // data.
            radGridErrors.DataSource = errors;

            if( errors != null && errors.Any() ) //sets the column widths if there are actually results
            {
                radGridErrors.Columns[ "Error_Date" ].Width = 120;
                radGridErrors.Columns[ "Error_Detail" ].Width = 300;
                radGridErrors.Columns[ "PDF_Converter" ].Width = 100;
                radGridErrors.Columns[ "URL" ].Width = 100;
                radGridErrors.Columns[ "Error_Function" ].Width = 100;
            }
        }

        /// <summary>
        /// Deletes error rows older than the picker value once the user confirms.
        /// </summary>
        private void UxButtonClearErrors_Click( object sender, EventArgs e )
        {
            DateTime selectedDateTime;
            DialogResult dialog;

            // Unlike loading, the full picker value is used here, time of day included, so the
            // cutoff is not rounded to midnight.
            selectedDateTime = UxDateTimePicker.Value;
            dialog = MessageBox.Show( "Delete all records from the Error table before " + selectedDateTime.ToLongDateString(), "Delete Records", MessageBoxButtons.OKCancel );

            if( dialog != DialogResult.OK )
                return;

            bool cleared = DatabaseHelper.ClearErrorTable( dbContext, selectedDateTime );
            MessageBox.Show( cleared ? "Error Table cleared" : "Unable to clear the Error Table" );
        }

        #endregion

        /// <summary>
        /// Opens the upload folder in the shell when it exists and passes TestDir, then writes the
        /// trimmed path back to the box.
        /// </summary>
        private void UxButtonInstanceUpload_Click( object sender, EventArgs e )
        {
            string directory;

            directory = UxTextBoxInstanceUpload.Text.Trim();
            if( !Directory.Exists( directory ) )
            {
                MessageBox.Show( "Unable to open this directory");
                return;
            }

            if( TestDir( directory, true ) == false )
                return;

            // A launch failure is reported instead of thrown, and the trimmed path is still
            // written back.
            try
            {
                Process.Start( directory );
            }
            catch( Exception )
            {
                MessageBox.Show( "Error trying to open this directory" );
            }

            UxTextBoxInstanceUpload.Text = directory;
        }

        /// <summary>
        /// Opens the documents folder under the same checks as the upload folder.
        /// </summary>
        private void UxButtonInstanceDocuments_Click( object sender, EventArgs e )
        {
            string directory;

            directory = UxTextBoxInstanceDocuments.Text.Trim();
            if( !Directory.Exists( directory ) )
            {
                MessageBox.Show( "Unable to open this directory" );
                return;
            }

            if( TestDir( directory, true ) == false )
                return;

            try
            {
                Process.Start( directory );
            }
            catch( Exception )
            {
                MessageBox.Show( "Error trying to open this directory" );
            }

            UxTextBoxInstanceDocuments.Text = directory;
        }

        /// <summary>
        /// Opens the errors folder under the same checks as the upload folder.
        /// </summary>
        private void UxButtonInstanceErrors_Click( object sender, EventArgs e )
        {
            string directory;

            directory = UxTextBoxInstanceErrors.Text.Trim();
            if( !Directory.Exists( directory ) )
            {
                MessageBox.Show( "Unable to open this directory" );
                return;
            }

            if( TestDir( directory, true ) == false )
                return;

            try
            {
                Process.Start( directory );
            }
            catch( Exception )
            {
                MessageBox.Show( "Error trying to open this directory" );
            }

            UxTextBoxInstanceErrors.Text = directory;
        }

        /// <summary>
        /// Opens the driver folder under the same checks as the upload folder.
        /// </summary>
        private void UxButtonInstanceDriver_Click( object sender, EventArgs e )
        {
            string directory;

            directory = UxTextBoxInstanceDriver.Text.Trim();
            if( !Directory.Exists( directory ) )
            {
                MessageBox.Show( "Unable to open this directory" );
                return;
            }

            if( TestDir( directory, true ) == false )
                return;

            try
            {
                Process.Start( directory );
            }
            catch( Exception )
            {
                MessageBox.Show( "Error trying to open this directory" );
            }

            UxTextBoxInstanceDriver.Text = directory;
        }

        /// <summary>
        /// Reloads both grids and writes the same ready lines to the debug log as a converter
        /// update does.
        /// </summary>
        private void radButtonRefresh_Click( object sender, EventArgs e )
        {
            LoadConverterTable();
            LoadWebsiteTable();
            DebugLog( "PDF Converter ready" );
            DebugLog( "*" );
            DebugLog( "" );
        }

        /// <summary>
        /// Validates both timeouts in minutes, asks for confirmation when either is below its
        /// recommended minimum, then keeps and saves them.
        /// </summary>
        private void UxButtonSaveTimeout_Click( object sender, EventArgs e )
        {
            int neeviaTimeout = 0;
            int officeTimeout = 0;

            // Check values
            try
            {
                // Convert.ToInt32 throws on empty, non-numeric or out-of-range text, and any such
                // error ends the save with nothing stored.
                neeviaTimeout = Convert.ToInt32( UxTextBoxNeeviaTimeout.Text );
            }
            catch( Exception )
            {
                MessageBox.Show( "The Document Converter Timeout has not been set" );
                return;
            }

            if( neeviaTimeout < 7 )
            {
                DialogResult dresult;
                // The second button (Cancel) is the default, so pressing Enter keeps the old
                // value.
                dresult = MessageBox.Show( "The minimum recommended value for the Document Converter Timeout is 7 minutes. Are you sure that you want to set a lower timeout?", "Setting value not recommended", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2 );
                if( dresult == System.Windows.Forms.DialogResult.Cancel )
                    return;
            }

            try
            {
                officeTimeout = Convert.ToInt32( UxTextBoxOfficeTimeout.Text );
            }
            catch( Exception )
            {
                MessageBox.Show( "The Office Applications Timeout has not been set" );
                return;
            }

            if( officeTimeout < 15 )
            {
                DialogResult dresult;
                dresult = MessageBox.Show( "The minimum recommended value for the Office Applications Timeout is 15 minutes. Are you sure that you want to set a lower timeout?", "Setting value not recommended", MessageBoxButtons.OKCancel, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button2 );
                if( dresult == System.Windows.Forms.DialogResult.Cancel )
                    return;
            }

            // Both fields change only after both values pass, so a cancel on the second value
            // leaves the first unchanged too.
            _officeTimeout = officeTimeout;
            _neeviaTimeout = neeviaTimeout;

            ConfigHelper.Save( "NeeviaTimeOut", neeviaTimeout.ToString() );
            ConfigHelper.Save( "OfficeTimeout", officeTimeout.ToString() );
        }

        /// <summary>
        /// Without the wait box checked, Environment.Exit ends the process at once, even
        /// mid-conversion.
        /// </summary>
        private void UxButtonClose_Click( object sender, EventArgs e )
        {
            if( UxCheckBoxWait.Checked == false )
                Environment.Exit( 0 );

            // With the box checked, this handler does not close anything: it sets _shutdown to
            // true and changes the checkbox label.
            _shutdown = UxCheckBoxWait.Checked;
            UxCheckBoxWait.Text = "Waiting for the current PDF conversion to complete...";
        }

        #endregion //Event handlers

    }
}
