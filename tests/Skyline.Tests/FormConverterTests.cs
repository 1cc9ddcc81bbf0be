/*
 * Tests the admin window end to end. Each test seeds rows through the base helpers and opens a
 * FormConverter. It then sets private controls and invokes private handlers by reflection, and
 * checks either the controls or the database through a fresh context. The constructor saves the
 * database settings to configuration and creates the converter input folder before any form opens.
 * This machine's converter is matched by Environment.MachineName, so several tests add a converter
 * under that name.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Telerik.WinControls.UI;
using Xunit;
using Zalrivex.Skyline.Converter.App;
using Zalrivex.Skyline.Converter.Common;

namespace Skyline.Tests
{
    /// <summary>The admin app's window, shown under Xvfb, driven through its own handlers.</summary>
    [Collection("Database")]
    public class FormConverterTests : DatabaseTest
    {
        /// <summary>
        /// Only Open assigns this, so it stays null in tests that never open the window.
        /// </summary>
        private FormConverter _form;

        public FormConverterTests()
        {
            ConfigHelper.Save("SQLinstance", "127.0.0.1");
            ConfigHelper.Save("SQLusername", "skyline");
            ConfigHelper.Save("SQLpassword", "skyline");
            // This folder path is the same one that AddConverter stores and the add test expects
            // the form to save.
            Directory.CreateDirectory("C:\\Skyline\\ConverterIN");
        }

        private void Open()
        {
            _form = new FormConverter();
            // Seed rows before calling this, since the tests read the controls straight after the
            // form is shown.
            _form.Show();
        }

        private T Control<T>(string name)
        {
            // A misspelt field name gives a null FieldInfo and a NullReferenceException.
            return (T)typeof(FormConverter).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(_form);
        }

        private void Call(string handler, params object[] arguments)
        {
            var method = typeof(FormConverter).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic);
            // A two-parameter handler called with no arguments gets the form as sender and
            // EventArgs.Empty. Otherwise the arguments pass through as given, so a parameterless
            // method like RefreshData takes none.
            method.Invoke(_form, method.GetParameters().Length == 2 && arguments.Length == 0 ? new object[] { _form, EventArgs.Empty } : arguments);
        }

        private PdfConverter ThisPc(EntitiesModel db)
        {
            // Returns null when this machine has no converter, and throws if it has more than one.
            return db.PdfConverters.SingleOrDefault(p => p.Name == Environment.MachineName);
        }

        [Fact]
        public void OpensWithTheConvertersThisPcAndTheWebsites()
        {
            // A converter for this machine should fill the top fields, show the already-added
            // label and hide the add button.
            AddConverter(Environment.MachineName, 3);
            AddConverter("Other", 1, online: false);
            AddInstance("one");
            Open();

            Assert.Equal(2, Control<RadGridView>("radGridConverters").Rows.Count);
            Assert.Equal(Environment.MachineName, Control<TextBox>("UxTextBoxPdfConverter").Text);
            Assert.Equal(3, Control<NumericUpDown>("UxSpinConverterPriority").Value);
            Assert.True(Control<CheckBox>("UxCheckBoxOnline").Checked);
            Assert.Equal("C:\\Skyline\\ConverterIN", Control<TextBox>("UxTextBoxConverterInDir").Text);
            Assert.True(Control<Label>("UxLabelAreadyAdded").Visible);
            Assert.False(Control<Button>("UxButtonAddConverter").Visible);
            Assert.Equal(new[] { "one" }, Control<RadListControl>("UxListInstances").Items.Cast<RadListDataItem>().Select(i => i.Text).ToArray());
            // All Converters comes first, then the names sorted; ordering the expected array the
            // same way keeps it valid whatever the machine name is.
            Assert.Equal(new[] { "All Converters", "Other", Environment.MachineName }.OrderBy(n => n == "All Converters" ? "" : n).ToArray(), Control<ComboBox>("UxDropDownListConverters").Items.Cast<string>().ToArray());
        }

        [Fact]
        public void ThisPcIsAddedAsConverterAndUpdated()
        {
            AddConverter("Other", 2);
            Open();
            Assert.True(Control<Button>("UxButtonAddConverter").Visible);

            // UxSpinPriority sets the priority for a new converter, while UxSpinConverterPriority,
            // used below, edits the existing one.
            Control<NumericUpDown>("UxSpinPriority").Value = 5;
            Call("UxButtonAddConverter_Click");
            using (var db = new EntitiesModel(ConnectionString))
            {
                var added = ThisPc(db);
                // The added row takes the spinner's priority and the input folder, and is online,
                // not busy and Ready.
                Assert.Equal(new object[] { 5, "C:\\Skyline\\ConverterIN", true, false, StatusId("Ready") }, new object[] { added.Priority, added.Path, added.Online, added.Busy, added.StatusId });
            }
            Assert.True(Control<Label>("UxLabelAreadyAdded").Visible);

            // Update must write the edited priority, Online and Busy to this machine's row.
            Control<NumericUpDown>("UxSpinConverterPriority").Value = 7;
            Control<CheckBox>("UxCheckBoxOnline").Checked = false;
            Control<CheckBox>("UxCheckBoxBusy").Checked = true;
            Call("UxButtonUpdate_Click");
            using (var db = new EntitiesModel(ConnectionString))
                Assert.Equal(new object[] { 7, false, true }, new object[] { ThisPc(db).Priority, ThisPc(db).Online, ThisPc(db).Busy });
        }

        [Fact]
        public void WebsitesAreAddedSelectedAndUpdated()
        {
            Open();
            // All four folder boxes get the same existing folder.
            var folder = CommonLibraryTests.NewFolder();
            Control<TextBox>("UxTextBoxInstanceName").Text = "site";
            Control<TextBox>("UxTextBoxInstanceUrl").Text = "site.example";
            foreach (var box in new[] { "Upload", "Documents", "Errors", "Driver" })
                Control<TextBox>("UxTextBoxInstance" + box).Text = folder;
            Control<CheckBox>("UxCheckBoxWebsiteOnline").Checked = true;
            Call("UxButtonAddWebsite_Click");

            var list = Control<RadListControl>("UxListInstances");
            Assert.Equal("site", list.Items.Cast<RadListDataItem>().Single().Text);
            // The URL box is emptied first, so its refill proves that selecting the item loads the
            // website into the fields.
            Control<TextBox>("UxTextBoxInstanceUrl").Text = "";
            list.SelectedIndex = 0;
            Assert.Equal("site.example", Control<TextBox>("UxTextBoxInstanceUrl").Text);
            Assert.Equal(folder, Control<TextBox>("UxTextBoxInstanceDriver").Text);

            Control<TextBox>("UxTextBoxInstanceUrl").Text = "other.example";
            Call("UxButtonUpdateWebsite_Click");
            using (var db = new EntitiesModel(ConnectionString))
            {
                var site = db.SkylineInstances.Single();
                Assert.Equal(new object[] { "site", "other.example", folder, true }, new object[] { site.SkylineName, site.SkylineUrl, site.UploadFolder, site.Online });
            }
        }

        [Fact]
        public void ErrorsAreLoadedAndShownInDetail()
        {
            var pc = AddConverter(Environment.MachineName, 1);
            var other = AddConverter("Other", 2);
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = pc.PdfConverterId, Function = "F1", Error1 = "first detail", Date = DateTime.Now.AddMinutes(-2) });
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = other.PdfConverterId, Function = "F2", Error1 = "second detail", Date = DateTime.Now.AddMinutes(-1) });
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = pc.PdfConverterId, Function = "F0", Error1 = "yesterday", Date = DateTime.Today.AddHours(-1) });
            Open();
            // The picker chooses the day whose errors are loaded.
            Control<DateTimePicker>("UxDateTimePicker").Value = DateTime.Now;

            // With the filter still on All Converters, both of today's errors show and yesterday's
            // does not; the detail column is widened to 300.
            Call("UxButtonLoadErrors_Click");
            var grid = Control<RadGridView>("radGridErrors");
            Assert.Equal(2, grid.Rows.Count);
            Assert.Equal(300, grid.Columns["Error_Detail"].Width);

            // Rows[1] should hold the older error, which means rows are newest first; the cell
            // click copies that row's detail into the text box.
            grid.CurrentCell = grid.Rows[1].Cells[0];
            Call("radGridErrors_CellClick", grid, new GridViewCellEventArgs(grid.CurrentRow));
            Assert.Equal("first detail", Control<TextBox>("UxTextBoxErrorDetails").Text);

            // Choosing a converter name narrows the next load to that converter's errors.
            Control<ComboBox>("UxDropDownListConverters").SelectedItem = "Other";
            Call("UxButtonLoadErrors_Click");
            Assert.Equal("second detail", grid.Rows.Cast<DataGridViewRow>().Single().Cells["Error_Detail"].Value);
        }

        [Fact]
        public void TimeoutsAndDebugModeAreSaved()
        {
            Open();
            // The timeouts are typed as text and must be stored as integers under their
            // configuration keys.
            Control<TextBox>("UxTextBoxNeeviaTimeout").Text = "9";
            Control<TextBox>("UxTextBoxOfficeTimeout").Text = "20";
            Call("UxButtonSaveTimeout_Click");
            Assert.Equal(9, ConfigHelper.GetInt("NeeviaTimeOut"));
            Assert.Equal(20, ConfigHelper.GetInt("OfficeTimeout"));

            var debug = Control<RadCheckBox>("UxCheckBoxDebug");
            // The checkbox saves DebugMode on each change without a button; checking it also
            // changes its caption.
            debug.Checked = false;
            Assert.False(ConfigHelper.GetBoolean("DebugMode"));
            debug.Checked = true;
            Assert.True(ConfigHelper.GetBoolean("DebugMode"));
            Assert.Equal("Debug Mode ON", debug.Text);
        }

        [Fact]
        public void CountersGrowWithNewRowsAndReset()
        {
            var pc = AddConverter(Environment.MachineName, 1);
            Open();
            // Rows added after opening: one conversion and one error for this machine, plus an
            // error with an unknown converter id that the counters must ignore.
            DatabaseHelper.SaveObjectToDb(Db, new ConversionHistory { PdfConverterId = pc.PdfConverterId, StatusId = StatusId("Complete"), StartTime = DateTime.Now, EndTime = DateTime.Now });
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = pc.PdfConverterId, Error1 = "new", Date = DateTime.Now });
            DatabaseHelper.AddError(Db, new Error { PdfConverterId = Guid.NewGuid(), Error1 = "another PC's", Date = DateTime.Now });

            // Each counter shows only the new rows for this machine, so both read 1; the reset
            // sets both back to 0.
            Call("RefreshData");
            Assert.Equal("1", Control<TextBox>("UxTextBoxConversions").Text);
            Assert.Equal("1", Control<TextBox>("UxTextBoxErrorCount").Text);

            Call("UxButtonResetErrors_Click");
            Assert.Equal("0", Control<TextBox>("UxTextBoxConversions").Text);
            Assert.Equal("0", Control<TextBox>("UxTextBoxErrorCount").Text);
        }

        [Fact]
        public void CloseWithWaitEndsOnceTheConverterIsIdle()
        {
            var pc = AddConverter(Environment.MachineName, 1, busy: true);
            Open();
            Control<RadCheckBox>("UxCheckBoxWait").Checked = true;
            // With wait checked, closing waits while this machine's converter is busy; each
            // refresh rechecks, and once Busy is saved as false the next refresh hides the form.
            Call("UxButtonClose_Click");

            Call("RefreshData");
            Assert.True(_form.Visible);

            pc.Busy = false;
            Db.SaveChanges();
            Call("RefreshData");
            Assert.False(_form.Visible);
        }

        public override void Dispose()
        {
            // _form stays null in tests that never call Open.
            if (_form != null)
                _form.Dispose();
            base.Dispose();
        }
    }
}
