namespace Zalrivex.Skyline.Converter.App
{
    partial class FormConverter
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPageConverter = new System.Windows.Forms.TabPage();
            this.labelConverterName = new System.Windows.Forms.Label();
            this.UxTextBoxPdfConverter = new System.Windows.Forms.TextBox();
            this.labelConverterPriority = new System.Windows.Forms.Label();
            this.UxSpinConverterPriority = new System.Windows.Forms.NumericUpDown();
            this.UxCheckBoxOnline = new System.Windows.Forms.CheckBox();
            this.UxCheckBoxBusy = new System.Windows.Forms.CheckBox();
            this.UxButtonUpdate = new System.Windows.Forms.Button();
            this.UxButtonDeleteConverter = new System.Windows.Forms.Button();
            this.UxLabelPriority = new System.Windows.Forms.Label();
            this.UxSpinPriority = new System.Windows.Forms.NumericUpDown();
            this.UxButtonAddConverter = new System.Windows.Forms.Button();
            this.UxLabelAreadyAdded = new System.Windows.Forms.Label();
            this.labelServiceStatus = new System.Windows.Forms.Label();
            this.UxTextBoxPdfConverterStatus = new System.Windows.Forms.TextBox();
            this.UxButtonStop = new System.Windows.Forms.Button();
            this.labelDCStartStatus = new System.Windows.Forms.Label();
            this.UxTextBoxDCStartStatus = new System.Windows.Forms.TextBox();
            this.UxButtonRestart = new System.Windows.Forms.Button();
            this.labelConverterInDir = new System.Windows.Forms.Label();
            this.UxTextBoxConverterInDir = new System.Windows.Forms.TextBox();
            this.UxButtonConverterIn = new System.Windows.Forms.Button();
            this.labelNeeviaInDir = new System.Windows.Forms.Label();
            this.UxTextBoxNeeviaInDir = new System.Windows.Forms.TextBox();
            this.UxButtonNeeviaIn = new System.Windows.Forms.Button();
            this.labelNeeviaErrorDir = new System.Windows.Forms.Label();
            this.UxTextBoxNeeviaErrorDir = new System.Windows.Forms.TextBox();
            this.UxButtonNeeviaErr = new System.Windows.Forms.Button();
            this.labelConversions = new System.Windows.Forms.Label();
            this.UxTextBoxConversions = new System.Windows.Forms.TextBox();
            this.labelErrorCount = new System.Windows.Forms.Label();
            this.UxTextBoxErrorCount = new System.Windows.Forms.TextBox();
            this.UxButtonResetErrors = new System.Windows.Forms.Button();
            this.radGridConverters = new Telerik.WinControls.UI.RadGridView();
            this.UxCheckBoxWait = new Telerik.WinControls.UI.RadCheckBox();
            this.radButtonRefresh = new System.Windows.Forms.Button();
            this.UxButtonClose = new System.Windows.Forms.Button();
            this.tabPageWebsites = new System.Windows.Forms.TabPage();
            this.UxListInstances = new Telerik.WinControls.UI.RadListControl();
            this.labelInstanceName = new System.Windows.Forms.Label();
            this.UxTextBoxInstanceName = new System.Windows.Forms.TextBox();
            this.labelInstanceUrl = new System.Windows.Forms.Label();
            this.UxTextBoxInstanceUrl = new System.Windows.Forms.TextBox();
            this.UxButtonTestURL = new System.Windows.Forms.Button();
            this.labelInstanceUpload = new System.Windows.Forms.Label();
            this.UxTextBoxInstanceUpload = new System.Windows.Forms.TextBox();
            this.UxButtonInstanceUpload = new System.Windows.Forms.Button();
            this.labelInstanceDocuments = new System.Windows.Forms.Label();
            this.UxTextBoxInstanceDocuments = new System.Windows.Forms.TextBox();
            this.UxButtonInstanceDocuments = new System.Windows.Forms.Button();
            this.labelInstanceErrors = new System.Windows.Forms.Label();
            this.UxTextBoxInstanceErrors = new System.Windows.Forms.TextBox();
            this.UxButtonInstanceErrors = new System.Windows.Forms.Button();
            this.labelInstanceDriver = new System.Windows.Forms.Label();
            this.UxTextBoxInstanceDriver = new System.Windows.Forms.TextBox();
            this.UxButtonInstanceDriver = new System.Windows.Forms.Button();
            this.UxCheckBoxWebsiteOnline = new System.Windows.Forms.CheckBox();
            this.UxButtonAddWebsite = new System.Windows.Forms.Button();
            this.UxButtonUpdateWebsite = new System.Windows.Forms.Button();
            this.UxButtonDeleteWebsite = new System.Windows.Forms.Button();
            this.tabPageAdvanced = new System.Windows.Forms.TabPage();
            this.labelErrorsFrom = new System.Windows.Forms.Label();
            this.UxDateTimePicker = new System.Windows.Forms.DateTimePicker();
            this.UxDropDownListConverters = new System.Windows.Forms.ComboBox();
            this.UxButtonLoadErrors = new System.Windows.Forms.Button();
            this.UxButtonClearErrors = new System.Windows.Forms.Button();
            this.radGridErrors = new Telerik.WinControls.UI.RadGridView();
            this.UxTextBoxErrorDetails = new System.Windows.Forms.TextBox();
            this.UxButtonExport = new System.Windows.Forms.Button();
            this.labelNeeviaTimeout = new System.Windows.Forms.Label();
            this.UxTextBoxNeeviaTimeout = new System.Windows.Forms.TextBox();
            this.labelOfficeTimeout = new System.Windows.Forms.Label();
            this.UxTextBoxOfficeTimeout = new System.Windows.Forms.TextBox();
            this.UxButtonSaveTimeout = new System.Windows.Forms.Button();
            this.UxCheckBoxDebug = new Telerik.WinControls.UI.RadCheckBox();
            this._timerRefresh = new System.Windows.Forms.Timer(this.components);
            //
            // labelConverterName
            //
            this.labelConverterName.Location = new System.Drawing.Point(10, 14);
            this.labelConverterName.Name = "labelConverterName";
            this.labelConverterName.Size = new System.Drawing.Size(120, 20);
            this.labelConverterName.Text = "PDF Converter";
            //
            // UxTextBoxPdfConverter
            //
            this.UxTextBoxPdfConverter.Location = new System.Drawing.Point(140, 10);
            this.UxTextBoxPdfConverter.Name = "UxTextBoxPdfConverter";
            this.UxTextBoxPdfConverter.Size = new System.Drawing.Size(200, 24);
            this.UxTextBoxPdfConverter.Text = "";
            this.UxTextBoxPdfConverter.ReadOnly = true;
            //
            // labelConverterPriority
            //
            this.labelConverterPriority.Location = new System.Drawing.Point(10, 44);
            this.labelConverterPriority.Name = "labelConverterPriority";
            this.labelConverterPriority.Size = new System.Drawing.Size(120, 20);
            this.labelConverterPriority.Text = "Priority";
            //
            // UxSpinConverterPriority
            //
            this.UxSpinConverterPriority.Location = new System.Drawing.Point(140, 40);
            this.UxSpinConverterPriority.Name = "UxSpinConverterPriority";
            this.UxSpinConverterPriority.Size = new System.Drawing.Size(80, 24);
            this.UxSpinConverterPriority.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            //
            // UxCheckBoxOnline
            //
            this.UxCheckBoxOnline.Location = new System.Drawing.Point(230, 40);
            this.UxCheckBoxOnline.Name = "UxCheckBoxOnline";
            this.UxCheckBoxOnline.Size = new System.Drawing.Size(80, 24);
            this.UxCheckBoxOnline.Text = "Online";
            //
            // UxCheckBoxBusy
            //
            this.UxCheckBoxBusy.Location = new System.Drawing.Point(310, 40);
            this.UxCheckBoxBusy.Name = "UxCheckBoxBusy";
            this.UxCheckBoxBusy.Size = new System.Drawing.Size(70, 24);
            this.UxCheckBoxBusy.Text = "Busy";
            //
            // UxButtonUpdate
            //
            this.UxButtonUpdate.Location = new System.Drawing.Point(390, 38);
            this.UxButtonUpdate.Name = "UxButtonUpdate";
            this.UxButtonUpdate.Size = new System.Drawing.Size(90, 28);
            this.UxButtonUpdate.Text = "Update";
            this.UxButtonUpdate.Click += new System.EventHandler(this.UxButtonUpdate_Click);
            //
            // UxButtonDeleteConverter
            //
            this.UxButtonDeleteConverter.Location = new System.Drawing.Point(490, 38);
            this.UxButtonDeleteConverter.Name = "UxButtonDeleteConverter";
            this.UxButtonDeleteConverter.Size = new System.Drawing.Size(90, 28);
            this.UxButtonDeleteConverter.Text = "Delete";
            this.UxButtonDeleteConverter.Click += new System.EventHandler(this.UxButtonDeleteConverter_Click);
            //
            // UxLabelPriority
            //
            this.UxLabelPriority.Location = new System.Drawing.Point(10, 78);
            this.UxLabelPriority.Name = "UxLabelPriority";
            this.UxLabelPriority.Size = new System.Drawing.Size(120, 20);
            this.UxLabelPriority.Text = "Priority for this PC";
            //
            // UxSpinPriority
            //
            this.UxSpinPriority.Location = new System.Drawing.Point(140, 74);
            this.UxSpinPriority.Name = "UxSpinPriority";
            this.UxSpinPriority.Size = new System.Drawing.Size(80, 24);
            this.UxSpinPriority.Maximum = new decimal(new int[] { 1000, 0, 0, 0 });
            //
            // UxButtonAddConverter
            //
            this.UxButtonAddConverter.Location = new System.Drawing.Point(230, 72);
            this.UxButtonAddConverter.Name = "UxButtonAddConverter";
            this.UxButtonAddConverter.Size = new System.Drawing.Size(110, 28);
            this.UxButtonAddConverter.Text = "Add this PC";
            this.UxButtonAddConverter.Click += new System.EventHandler(this.UxButtonAddConverter_Click);
            //
            // UxLabelAreadyAdded
            //
            this.UxLabelAreadyAdded.Location = new System.Drawing.Point(10, 78);
            this.UxLabelAreadyAdded.Name = "UxLabelAreadyAdded";
            this.UxLabelAreadyAdded.Size = new System.Drawing.Size(330, 20);
            this.UxLabelAreadyAdded.Text = "This PC is already a PDF Converter";
            //
            // labelServiceStatus
            //
            this.labelServiceStatus.Location = new System.Drawing.Point(10, 112);
            this.labelServiceStatus.Name = "labelServiceStatus";
            this.labelServiceStatus.Size = new System.Drawing.Size(130, 20);
            this.labelServiceStatus.Text = "PDF Converter service";
            //
            // UxTextBoxPdfConverterStatus
            //
            this.UxTextBoxPdfConverterStatus.Location = new System.Drawing.Point(140, 108);
            this.UxTextBoxPdfConverterStatus.Name = "UxTextBoxPdfConverterStatus";
            this.UxTextBoxPdfConverterStatus.Size = new System.Drawing.Size(200, 24);
            this.UxTextBoxPdfConverterStatus.Text = "";
            this.UxTextBoxPdfConverterStatus.ReadOnly = true;
            //
            // UxButtonStop
            //
            this.UxButtonStop.Location = new System.Drawing.Point(350, 106);
            this.UxButtonStop.Name = "UxButtonStop";
            this.UxButtonStop.Size = new System.Drawing.Size(90, 28);
            this.UxButtonStop.Text = "Stop";
            this.UxButtonStop.Click += new System.EventHandler(this.UxButtonStop_Click);
            //
            // labelDCStartStatus
            //
            this.labelDCStartStatus.Location = new System.Drawing.Point(10, 146);
            this.labelDCStartStatus.Name = "labelDCStartStatus";
            this.labelDCStartStatus.Size = new System.Drawing.Size(130, 20);
            this.labelDCStartStatus.Text = "DCStart service";
            //
            // UxTextBoxDCStartStatus
            //
            this.UxTextBoxDCStartStatus.Location = new System.Drawing.Point(140, 142);
            this.UxTextBoxDCStartStatus.Name = "UxTextBoxDCStartStatus";
            this.UxTextBoxDCStartStatus.Size = new System.Drawing.Size(200, 24);
            this.UxTextBoxDCStartStatus.Text = "";
            this.UxTextBoxDCStartStatus.ReadOnly = true;
            //
            // UxButtonRestart
            //
            this.UxButtonRestart.Location = new System.Drawing.Point(350, 140);
            this.UxButtonRestart.Name = "UxButtonRestart";
            this.UxButtonRestart.Size = new System.Drawing.Size(90, 28);
            this.UxButtonRestart.Text = "Restart";
            this.UxButtonRestart.Click += new System.EventHandler(this.UxButtonRestart_Click);
            //
            // labelConverterInDir
            //
            this.labelConverterInDir.Location = new System.Drawing.Point(10, 180);
            this.labelConverterInDir.Name = "labelConverterInDir";
            this.labelConverterInDir.Size = new System.Drawing.Size(130, 20);
            this.labelConverterInDir.Text = "Conversion folder";
            //
            // UxTextBoxConverterInDir
            //
            this.UxTextBoxConverterInDir.Location = new System.Drawing.Point(140, 176);
            this.UxTextBoxConverterInDir.Name = "UxTextBoxConverterInDir";
            this.UxTextBoxConverterInDir.Size = new System.Drawing.Size(300, 24);
            this.UxTextBoxConverterInDir.Text = "";
            this.UxTextBoxConverterInDir.ReadOnly = true;
            //
            // UxButtonConverterIn
            //
            this.UxButtonConverterIn.Location = new System.Drawing.Point(450, 174);
            this.UxButtonConverterIn.Name = "UxButtonConverterIn";
            this.UxButtonConverterIn.Size = new System.Drawing.Size(70, 28);
            this.UxButtonConverterIn.Text = "Open";
            this.UxButtonConverterIn.Click += new System.EventHandler(this.UxButtonConverterIn_Click);
            //
            // labelNeeviaInDir
            //
            this.labelNeeviaInDir.Location = new System.Drawing.Point(10, 214);
            this.labelNeeviaInDir.Name = "labelNeeviaInDir";
            this.labelNeeviaInDir.Size = new System.Drawing.Size(130, 20);
            this.labelNeeviaInDir.Text = "Neevia IN folder";
            //
            // UxTextBoxNeeviaInDir
            //
            this.UxTextBoxNeeviaInDir.Location = new System.Drawing.Point(140, 210);
            this.UxTextBoxNeeviaInDir.Name = "UxTextBoxNeeviaInDir";
            this.UxTextBoxNeeviaInDir.Size = new System.Drawing.Size(300, 24);
            this.UxTextBoxNeeviaInDir.Text = "";
            this.UxTextBoxNeeviaInDir.ReadOnly = true;
            //
            // UxButtonNeeviaIn
            //
            this.UxButtonNeeviaIn.Location = new System.Drawing.Point(450, 208);
            this.UxButtonNeeviaIn.Name = "UxButtonNeeviaIn";
            this.UxButtonNeeviaIn.Size = new System.Drawing.Size(70, 28);
            this.UxButtonNeeviaIn.Text = "Open";
            this.UxButtonNeeviaIn.Click += new System.EventHandler(this.UxButtonNeeviaIn_Click);
            //
            // labelNeeviaErrorDir
            //
            this.labelNeeviaErrorDir.Location = new System.Drawing.Point(10, 248);
            this.labelNeeviaErrorDir.Name = "labelNeeviaErrorDir";
            this.labelNeeviaErrorDir.Size = new System.Drawing.Size(130, 20);
            this.labelNeeviaErrorDir.Text = "Neevia ERROR folder";
            //
            // UxTextBoxNeeviaErrorDir
            //
            this.UxTextBoxNeeviaErrorDir.Location = new System.Drawing.Point(140, 244);
            this.UxTextBoxNeeviaErrorDir.Name = "UxTextBoxNeeviaErrorDir";
            this.UxTextBoxNeeviaErrorDir.Size = new System.Drawing.Size(300, 24);
            this.UxTextBoxNeeviaErrorDir.Text = "";
            this.UxTextBoxNeeviaErrorDir.ReadOnly = true;
            //
            // UxButtonNeeviaErr
            //
            this.UxButtonNeeviaErr.Location = new System.Drawing.Point(450, 242);
            this.UxButtonNeeviaErr.Name = "UxButtonNeeviaErr";
            this.UxButtonNeeviaErr.Size = new System.Drawing.Size(70, 28);
            this.UxButtonNeeviaErr.Text = "Open";
            this.UxButtonNeeviaErr.Click += new System.EventHandler(this.UxButtonNeeviaErr_Click);
            //
            // labelConversions
            //
            this.labelConversions.Location = new System.Drawing.Point(10, 282);
            this.labelConversions.Name = "labelConversions";
            this.labelConversions.Size = new System.Drawing.Size(130, 20);
            this.labelConversions.Text = "Conversions";
            //
            // UxTextBoxConversions
            //
            this.UxTextBoxConversions.Location = new System.Drawing.Point(140, 278);
            this.UxTextBoxConversions.Name = "UxTextBoxConversions";
            this.UxTextBoxConversions.Size = new System.Drawing.Size(80, 24);
            this.UxTextBoxConversions.Text = "0";
            this.UxTextBoxConversions.ReadOnly = true;
            //
            // labelErrorCount
            //
            this.labelErrorCount.Location = new System.Drawing.Point(230, 282);
            this.labelErrorCount.Name = "labelErrorCount";
            this.labelErrorCount.Size = new System.Drawing.Size(60, 20);
            this.labelErrorCount.Text = "Errors";
            //
            // UxTextBoxErrorCount
            //
            this.UxTextBoxErrorCount.Location = new System.Drawing.Point(290, 278);
            this.UxTextBoxErrorCount.Name = "UxTextBoxErrorCount";
            this.UxTextBoxErrorCount.Size = new System.Drawing.Size(80, 24);
            this.UxTextBoxErrorCount.Text = "0";
            this.UxTextBoxErrorCount.ReadOnly = true;
            //
            // UxButtonResetErrors
            //
            this.UxButtonResetErrors.Location = new System.Drawing.Point(380, 276);
            this.UxButtonResetErrors.Name = "UxButtonResetErrors";
            this.UxButtonResetErrors.Size = new System.Drawing.Size(140, 28);
            this.UxButtonResetErrors.Text = "Reset counters";
            this.UxButtonResetErrors.Click += new System.EventHandler(this.UxButtonResetErrors_Click);
            //
            // radGridConverters
            //
            this.radGridConverters.Location = new System.Drawing.Point(10, 314);
            this.radGridConverters.Name = "radGridConverters";
            this.radGridConverters.Size = new System.Drawing.Size(690, 150);
            //
            // UxCheckBoxWait
            //
            this.UxCheckBoxWait.Location = new System.Drawing.Point(10, 476);
            this.UxCheckBoxWait.Name = "UxCheckBoxWait";
            this.UxCheckBoxWait.Size = new System.Drawing.Size(420, 24);
            this.UxCheckBoxWait.Text = "Wait for the current PDF conversion before closing";
            this.UxCheckBoxWait.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.UxCheckBoxWait_ToggleStateChanged);
            //
            // radButtonRefresh
            //
            this.radButtonRefresh.Location = new System.Drawing.Point(510, 474);
            this.radButtonRefresh.Name = "radButtonRefresh";
            this.radButtonRefresh.Size = new System.Drawing.Size(90, 28);
            this.radButtonRefresh.Text = "Refresh";
            this.radButtonRefresh.Click += new System.EventHandler(this.radButtonRefresh_Click);
            //
            // UxButtonClose
            //
            this.UxButtonClose.Location = new System.Drawing.Point(610, 474);
            this.UxButtonClose.Name = "UxButtonClose";
            this.UxButtonClose.Size = new System.Drawing.Size(90, 28);
            this.UxButtonClose.Text = "Close";
            this.UxButtonClose.Click += new System.EventHandler(this.UxButtonClose_Click);
            //
            // tabPageConverter
            //
            this.tabPageConverter.Controls.Add(this.labelConverterName);
            this.tabPageConverter.Controls.Add(this.UxTextBoxPdfConverter);
            this.tabPageConverter.Controls.Add(this.labelConverterPriority);
            this.tabPageConverter.Controls.Add(this.UxSpinConverterPriority);
            this.tabPageConverter.Controls.Add(this.UxCheckBoxOnline);
            this.tabPageConverter.Controls.Add(this.UxCheckBoxBusy);
            this.tabPageConverter.Controls.Add(this.UxButtonUpdate);
            this.tabPageConverter.Controls.Add(this.UxButtonDeleteConverter);
            this.tabPageConverter.Controls.Add(this.UxLabelPriority);
            this.tabPageConverter.Controls.Add(this.UxSpinPriority);
            this.tabPageConverter.Controls.Add(this.UxButtonAddConverter);
            this.tabPageConverter.Controls.Add(this.UxLabelAreadyAdded);
            this.tabPageConverter.Controls.Add(this.labelServiceStatus);
            this.tabPageConverter.Controls.Add(this.UxTextBoxPdfConverterStatus);
            this.tabPageConverter.Controls.Add(this.UxButtonStop);
            this.tabPageConverter.Controls.Add(this.labelDCStartStatus);
            this.tabPageConverter.Controls.Add(this.UxTextBoxDCStartStatus);
            this.tabPageConverter.Controls.Add(this.UxButtonRestart);
            this.tabPageConverter.Controls.Add(this.labelConverterInDir);
            this.tabPageConverter.Controls.Add(this.UxTextBoxConverterInDir);
            this.tabPageConverter.Controls.Add(this.UxButtonConverterIn);
            this.tabPageConverter.Controls.Add(this.labelNeeviaInDir);
            this.tabPageConverter.Controls.Add(this.UxTextBoxNeeviaInDir);
            this.tabPageConverter.Controls.Add(this.UxButtonNeeviaIn);
            this.tabPageConverter.Controls.Add(this.labelNeeviaErrorDir);
            this.tabPageConverter.Controls.Add(this.UxTextBoxNeeviaErrorDir);
            this.tabPageConverter.Controls.Add(this.UxButtonNeeviaErr);
            this.tabPageConverter.Controls.Add(this.labelConversions);
            this.tabPageConverter.Controls.Add(this.UxTextBoxConversions);
            this.tabPageConverter.Controls.Add(this.labelErrorCount);
            this.tabPageConverter.Controls.Add(this.UxTextBoxErrorCount);
            this.tabPageConverter.Controls.Add(this.UxButtonResetErrors);
            this.tabPageConverter.Controls.Add(this.radGridConverters);
            this.tabPageConverter.Controls.Add(this.UxCheckBoxWait);
            this.tabPageConverter.Controls.Add(this.radButtonRefresh);
            this.tabPageConverter.Controls.Add(this.UxButtonClose);
            this.tabPageConverter.Name = "tabPageConverter";
            this.tabPageConverter.Text = "PDF Converter";
            //
            // UxListInstances
            //
            this.UxListInstances.Location = new System.Drawing.Point(10, 10);
            this.UxListInstances.Name = "UxListInstances";
            this.UxListInstances.Size = new System.Drawing.Size(180, 420);
            this.UxListInstances.SelectedIndexChanged += new Telerik.WinControls.UI.Data.PositionChangedEventHandler(this.UxListInstances_SelectedIndexChanged);
            //
            // labelInstanceName
            //
            this.labelInstanceName.Location = new System.Drawing.Point(200, 14);
            this.labelInstanceName.Name = "labelInstanceName";
            this.labelInstanceName.Size = new System.Drawing.Size(120, 20);
            this.labelInstanceName.Text = "Name";
            //
            // UxTextBoxInstanceName
            //
            this.UxTextBoxInstanceName.Location = new System.Drawing.Point(320, 10);
            this.UxTextBoxInstanceName.Name = "UxTextBoxInstanceName";
            this.UxTextBoxInstanceName.Size = new System.Drawing.Size(280, 24);
            this.UxTextBoxInstanceName.Text = "";
            this.UxTextBoxInstanceName.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UxTextBoxInstanceName_KeyUp);
            this.UxTextBoxInstanceName.Enter += new System.EventHandler(this.UxTextBoxInstanceName_Enter);
            //
            // labelInstanceUrl
            //
            this.labelInstanceUrl.Location = new System.Drawing.Point(200, 48);
            this.labelInstanceUrl.Name = "labelInstanceUrl";
            this.labelInstanceUrl.Size = new System.Drawing.Size(120, 20);
            this.labelInstanceUrl.Text = "URL";
            //
            // UxTextBoxInstanceUrl
            //
            this.UxTextBoxInstanceUrl.Location = new System.Drawing.Point(320, 44);
            this.UxTextBoxInstanceUrl.Name = "UxTextBoxInstanceUrl";
            this.UxTextBoxInstanceUrl.Size = new System.Drawing.Size(280, 24);
            this.UxTextBoxInstanceUrl.Text = "";
            this.UxTextBoxInstanceUrl.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UxTextBoxInstanceUrl_KeyUp);
            this.UxTextBoxInstanceUrl.Leave += new System.EventHandler(this.UxTextBoxInstanceUrl_Leave);
            //
            // UxButtonTestURL
            //
            this.UxButtonTestURL.Location = new System.Drawing.Point(610, 42);
            this.UxButtonTestURL.Name = "UxButtonTestURL";
            this.UxButtonTestURL.Size = new System.Drawing.Size(90, 28);
            this.UxButtonTestURL.Text = "Test URL";
            this.UxButtonTestURL.Click += new System.EventHandler(this.UxButtonTestURL_Click);
            //
            // labelInstanceUpload
            //
            this.labelInstanceUpload.Location = new System.Drawing.Point(200, 82);
            this.labelInstanceUpload.Name = "labelInstanceUpload";
            this.labelInstanceUpload.Size = new System.Drawing.Size(120, 20);
            this.labelInstanceUpload.Text = "Upload folder";
            //
            // UxTextBoxInstanceUpload
            //
            this.UxTextBoxInstanceUpload.Location = new System.Drawing.Point(320, 78);
            this.UxTextBoxInstanceUpload.Name = "UxTextBoxInstanceUpload";
            this.UxTextBoxInstanceUpload.Size = new System.Drawing.Size(280, 24);
            this.UxTextBoxInstanceUpload.Text = "";
            this.UxTextBoxInstanceUpload.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UxTextBoxInstanceUpload_KeyUp);
            this.UxTextBoxInstanceUpload.Leave += new System.EventHandler(this.UxTextBoxInstanceUpload_Leave);
            //
            // UxButtonInstanceUpload
            //
            this.UxButtonInstanceUpload.Location = new System.Drawing.Point(610, 76);
            this.UxButtonInstanceUpload.Name = "UxButtonInstanceUpload";
            this.UxButtonInstanceUpload.Size = new System.Drawing.Size(90, 28);
            this.UxButtonInstanceUpload.Text = "Open";
            this.UxButtonInstanceUpload.Click += new System.EventHandler(this.UxButtonInstanceUpload_Click);
            //
            // labelInstanceDocuments
            //
            this.labelInstanceDocuments.Location = new System.Drawing.Point(200, 116);
            this.labelInstanceDocuments.Name = "labelInstanceDocuments";
            this.labelInstanceDocuments.Size = new System.Drawing.Size(120, 20);
            this.labelInstanceDocuments.Text = "Documents folder";
            //
            // UxTextBoxInstanceDocuments
            //
            this.UxTextBoxInstanceDocuments.Location = new System.Drawing.Point(320, 112);
            this.UxTextBoxInstanceDocuments.Name = "UxTextBoxInstanceDocuments";
            this.UxTextBoxInstanceDocuments.Size = new System.Drawing.Size(280, 24);
            this.UxTextBoxInstanceDocuments.Text = "";
            this.UxTextBoxInstanceDocuments.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UxTextBoxInstanceDocuments_KeyUp);
            this.UxTextBoxInstanceDocuments.Leave += new System.EventHandler(this.UxTextBoxInstanceDocuments_Leave);
            //
            // UxButtonInstanceDocuments
            //
            this.UxButtonInstanceDocuments.Location = new System.Drawing.Point(610, 110);
            this.UxButtonInstanceDocuments.Name = "UxButtonInstanceDocuments";
            this.UxButtonInstanceDocuments.Size = new System.Drawing.Size(90, 28);
            this.UxButtonInstanceDocuments.Text = "Open";
            this.UxButtonInstanceDocuments.Click += new System.EventHandler(this.UxButtonInstanceDocuments_Click);
            //
            // labelInstanceErrors
            //
            this.labelInstanceErrors.Location = new System.Drawing.Point(200, 150);
            this.labelInstanceErrors.Name = "labelInstanceErrors";
            this.labelInstanceErrors.Size = new System.Drawing.Size(120, 20);
            this.labelInstanceErrors.Text = "Errors folder";
            //
            // UxTextBoxInstanceErrors
            //
            this.UxTextBoxInstanceErrors.Location = new System.Drawing.Point(320, 146);
            this.UxTextBoxInstanceErrors.Name = "UxTextBoxInstanceErrors";
            this.UxTextBoxInstanceErrors.Size = new System.Drawing.Size(280, 24);
            this.UxTextBoxInstanceErrors.Text = "";
            this.UxTextBoxInstanceErrors.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UxTextBoxInstanceErrors_KeyUp);
            this.UxTextBoxInstanceErrors.Leave += new System.EventHandler(this.UxTextBoxInstanceErrors_Leave);
            //
            // UxButtonInstanceErrors
            //
            this.UxButtonInstanceErrors.Location = new System.Drawing.Point(610, 144);
            this.UxButtonInstanceErrors.Name = "UxButtonInstanceErrors";
            this.UxButtonInstanceErrors.Size = new System.Drawing.Size(90, 28);
            this.UxButtonInstanceErrors.Text = "Open";
            this.UxButtonInstanceErrors.Click += new System.EventHandler(this.UxButtonInstanceErrors_Click);
            //
            // labelInstanceDriver
            //
            this.labelInstanceDriver.Location = new System.Drawing.Point(200, 184);
            this.labelInstanceDriver.Name = "labelInstanceDriver";
            this.labelInstanceDriver.Size = new System.Drawing.Size(120, 20);
            this.labelInstanceDriver.Text = "Driver folder";
            //
            // UxTextBoxInstanceDriver
            //
            this.UxTextBoxInstanceDriver.Location = new System.Drawing.Point(320, 180);
            this.UxTextBoxInstanceDriver.Name = "UxTextBoxInstanceDriver";
            this.UxTextBoxInstanceDriver.Size = new System.Drawing.Size(280, 24);
            this.UxTextBoxInstanceDriver.Text = "";
            this.UxTextBoxInstanceDriver.KeyUp += new System.Windows.Forms.KeyEventHandler(this.UxTextBoxInstanceDriver_KeyUp);
            this.UxTextBoxInstanceDriver.Leave += new System.EventHandler(this.UxTextBoxInstanceDriver_Leave);
            //
            // UxButtonInstanceDriver
            //
            this.UxButtonInstanceDriver.Location = new System.Drawing.Point(610, 178);
            this.UxButtonInstanceDriver.Name = "UxButtonInstanceDriver";
            this.UxButtonInstanceDriver.Size = new System.Drawing.Size(90, 28);
            this.UxButtonInstanceDriver.Text = "Open";
            this.UxButtonInstanceDriver.Click += new System.EventHandler(this.UxButtonInstanceDriver_Click);
            //
            // UxCheckBoxWebsiteOnline
            //
            this.UxCheckBoxWebsiteOnline.Location = new System.Drawing.Point(320, 214);
            this.UxCheckBoxWebsiteOnline.Name = "UxCheckBoxWebsiteOnline";
            this.UxCheckBoxWebsiteOnline.Size = new System.Drawing.Size(100, 24);
            this.UxCheckBoxWebsiteOnline.Text = "Online";
            this.UxCheckBoxWebsiteOnline.MouseUp += new System.Windows.Forms.MouseEventHandler(this.UxCheckBoxWebsiteOnline_MouseUp);
            //
            // UxButtonAddWebsite
            //
            this.UxButtonAddWebsite.Location = new System.Drawing.Point(320, 250);
            this.UxButtonAddWebsite.Name = "UxButtonAddWebsite";
            this.UxButtonAddWebsite.Size = new System.Drawing.Size(90, 28);
            this.UxButtonAddWebsite.Text = "Add";
            this.UxButtonAddWebsite.Enabled = false;
            this.UxButtonAddWebsite.Click += new System.EventHandler(this.UxButtonAddWebsite_Click);
            //
            // UxButtonUpdateWebsite
            //
            this.UxButtonUpdateWebsite.Location = new System.Drawing.Point(420, 250);
            this.UxButtonUpdateWebsite.Name = "UxButtonUpdateWebsite";
            this.UxButtonUpdateWebsite.Size = new System.Drawing.Size(90, 28);
            this.UxButtonUpdateWebsite.Text = "Update";
            this.UxButtonUpdateWebsite.Enabled = false;
            this.UxButtonUpdateWebsite.Click += new System.EventHandler(this.UxButtonUpdateWebsite_Click);
            //
            // UxButtonDeleteWebsite
            //
            this.UxButtonDeleteWebsite.Location = new System.Drawing.Point(520, 250);
            this.UxButtonDeleteWebsite.Name = "UxButtonDeleteWebsite";
            this.UxButtonDeleteWebsite.Size = new System.Drawing.Size(90, 28);
            this.UxButtonDeleteWebsite.Text = "Delete";
            this.UxButtonDeleteWebsite.Enabled = false;
            this.UxButtonDeleteWebsite.Click += new System.EventHandler(this.UxButtonDeleteWebsite_Click);
            //
            // tabPageWebsites
            //
            this.tabPageWebsites.Controls.Add(this.UxListInstances);
            this.tabPageWebsites.Controls.Add(this.labelInstanceName);
            this.tabPageWebsites.Controls.Add(this.UxTextBoxInstanceName);
            this.tabPageWebsites.Controls.Add(this.labelInstanceUrl);
            this.tabPageWebsites.Controls.Add(this.UxTextBoxInstanceUrl);
            this.tabPageWebsites.Controls.Add(this.UxButtonTestURL);
            this.tabPageWebsites.Controls.Add(this.labelInstanceUpload);
            this.tabPageWebsites.Controls.Add(this.UxTextBoxInstanceUpload);
            this.tabPageWebsites.Controls.Add(this.UxButtonInstanceUpload);
            this.tabPageWebsites.Controls.Add(this.labelInstanceDocuments);
            this.tabPageWebsites.Controls.Add(this.UxTextBoxInstanceDocuments);
            this.tabPageWebsites.Controls.Add(this.UxButtonInstanceDocuments);
            this.tabPageWebsites.Controls.Add(this.labelInstanceErrors);
            this.tabPageWebsites.Controls.Add(this.UxTextBoxInstanceErrors);
            this.tabPageWebsites.Controls.Add(this.UxButtonInstanceErrors);
            this.tabPageWebsites.Controls.Add(this.labelInstanceDriver);
            this.tabPageWebsites.Controls.Add(this.UxTextBoxInstanceDriver);
            this.tabPageWebsites.Controls.Add(this.UxButtonInstanceDriver);
            this.tabPageWebsites.Controls.Add(this.UxCheckBoxWebsiteOnline);
            this.tabPageWebsites.Controls.Add(this.UxButtonAddWebsite);
            this.tabPageWebsites.Controls.Add(this.UxButtonUpdateWebsite);
            this.tabPageWebsites.Controls.Add(this.UxButtonDeleteWebsite);
            this.tabPageWebsites.Name = "tabPageWebsites";
            this.tabPageWebsites.Text = "Website settings";
            //
            // labelErrorsFrom
            //
            this.labelErrorsFrom.Location = new System.Drawing.Point(10, 14);
            this.labelErrorsFrom.Name = "labelErrorsFrom";
            this.labelErrorsFrom.Size = new System.Drawing.Size(80, 20);
            this.labelErrorsFrom.Text = "Errors from";
            //
            // UxDateTimePicker
            //
            this.UxDateTimePicker.Location = new System.Drawing.Point(90, 10);
            this.UxDateTimePicker.Name = "UxDateTimePicker";
            this.UxDateTimePicker.Size = new System.Drawing.Size(200, 24);
            //
            // UxDropDownListConverters
            //
            this.UxDropDownListConverters.Location = new System.Drawing.Point(300, 10);
            this.UxDropDownListConverters.Name = "UxDropDownListConverters";
            this.UxDropDownListConverters.Size = new System.Drawing.Size(160, 24);
            this.UxDropDownListConverters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            //
            // UxButtonLoadErrors
            //
            this.UxButtonLoadErrors.Location = new System.Drawing.Point(470, 8);
            this.UxButtonLoadErrors.Name = "UxButtonLoadErrors";
            this.UxButtonLoadErrors.Size = new System.Drawing.Size(110, 28);
            this.UxButtonLoadErrors.Text = "Load errors";
            this.UxButtonLoadErrors.Click += new System.EventHandler(this.UxButtonLoadErrors_Click);
            //
            // UxButtonClearErrors
            //
            this.UxButtonClearErrors.Location = new System.Drawing.Point(590, 8);
            this.UxButtonClearErrors.Name = "UxButtonClearErrors";
            this.UxButtonClearErrors.Size = new System.Drawing.Size(110, 28);
            this.UxButtonClearErrors.Text = "Clear errors before";
            this.UxButtonClearErrors.Click += new System.EventHandler(this.UxButtonClearErrors_Click);
            //
            // radGridErrors
            //
            this.radGridErrors.Location = new System.Drawing.Point(10, 44);
            this.radGridErrors.Name = "radGridErrors";
            this.radGridErrors.Size = new System.Drawing.Size(690, 240);
            this.radGridErrors.CellClick += new Telerik.WinControls.UI.GridViewCellEventHandler(this.radGridErrors_CellClick);
            //
            // UxTextBoxErrorDetails
            //
            this.UxTextBoxErrorDetails.Location = new System.Drawing.Point(10, 292);
            this.UxTextBoxErrorDetails.Name = "UxTextBoxErrorDetails";
            this.UxTextBoxErrorDetails.Size = new System.Drawing.Size(580, 80);
            this.UxTextBoxErrorDetails.Text = "";
            this.UxTextBoxErrorDetails.Multiline = true;
            this.UxTextBoxErrorDetails.ReadOnly = true;
            this.UxTextBoxErrorDetails.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            //
            // UxButtonExport
            //
            this.UxButtonExport.Location = new System.Drawing.Point(600, 292);
            this.UxButtonExport.Name = "UxButtonExport";
            this.UxButtonExport.Size = new System.Drawing.Size(100, 28);
            this.UxButtonExport.Text = "Export to CSV";
            this.UxButtonExport.Click += new System.EventHandler(this.UxButtonExport_Click);
            //
            // labelNeeviaTimeout
            //
            this.labelNeeviaTimeout.Location = new System.Drawing.Point(10, 388);
            this.labelNeeviaTimeout.Name = "labelNeeviaTimeout";
            this.labelNeeviaTimeout.Size = new System.Drawing.Size(240, 20);
            this.labelNeeviaTimeout.Text = "Document Converter timeout (minutes)";
            //
            // UxTextBoxNeeviaTimeout
            //
            this.UxTextBoxNeeviaTimeout.Location = new System.Drawing.Point(250, 384);
            this.UxTextBoxNeeviaTimeout.Name = "UxTextBoxNeeviaTimeout";
            this.UxTextBoxNeeviaTimeout.Size = new System.Drawing.Size(60, 24);
            this.UxTextBoxNeeviaTimeout.Text = "";
            //
            // labelOfficeTimeout
            //
            this.labelOfficeTimeout.Location = new System.Drawing.Point(10, 422);
            this.labelOfficeTimeout.Name = "labelOfficeTimeout";
            this.labelOfficeTimeout.Size = new System.Drawing.Size(240, 20);
            this.labelOfficeTimeout.Text = "Office applications timeout (minutes)";
            //
            // UxTextBoxOfficeTimeout
            //
            this.UxTextBoxOfficeTimeout.Location = new System.Drawing.Point(250, 418);
            this.UxTextBoxOfficeTimeout.Name = "UxTextBoxOfficeTimeout";
            this.UxTextBoxOfficeTimeout.Size = new System.Drawing.Size(60, 24);
            this.UxTextBoxOfficeTimeout.Text = "";
            //
            // UxButtonSaveTimeout
            //
            this.UxButtonSaveTimeout.Location = new System.Drawing.Point(320, 416);
            this.UxButtonSaveTimeout.Name = "UxButtonSaveTimeout";
            this.UxButtonSaveTimeout.Size = new System.Drawing.Size(110, 28);
            this.UxButtonSaveTimeout.Text = "Save timeouts";
            this.UxButtonSaveTimeout.Click += new System.EventHandler(this.UxButtonSaveTimeout_Click);
            //
            // UxCheckBoxDebug
            //
            this.UxCheckBoxDebug.Location = new System.Drawing.Point(10, 456);
            this.UxCheckBoxDebug.Name = "UxCheckBoxDebug";
            this.UxCheckBoxDebug.Size = new System.Drawing.Size(200, 24);
            this.UxCheckBoxDebug.Text = "Debug Mode OFF";
            this.UxCheckBoxDebug.ToggleStateChanged += new Telerik.WinControls.UI.StateChangedEventHandler(this.UxCheckBoxDebug_ToggleStateChanged);
            //
            // tabPageAdvanced
            //
            this.tabPageAdvanced.Controls.Add(this.labelErrorsFrom);
            this.tabPageAdvanced.Controls.Add(this.UxDateTimePicker);
            this.tabPageAdvanced.Controls.Add(this.UxDropDownListConverters);
            this.tabPageAdvanced.Controls.Add(this.UxButtonLoadErrors);
            this.tabPageAdvanced.Controls.Add(this.UxButtonClearErrors);
            this.tabPageAdvanced.Controls.Add(this.radGridErrors);
            this.tabPageAdvanced.Controls.Add(this.UxTextBoxErrorDetails);
            this.tabPageAdvanced.Controls.Add(this.UxButtonExport);
            this.tabPageAdvanced.Controls.Add(this.labelNeeviaTimeout);
            this.tabPageAdvanced.Controls.Add(this.UxTextBoxNeeviaTimeout);
            this.tabPageAdvanced.Controls.Add(this.labelOfficeTimeout);
            this.tabPageAdvanced.Controls.Add(this.UxTextBoxOfficeTimeout);
            this.tabPageAdvanced.Controls.Add(this.UxButtonSaveTimeout);
            this.tabPageAdvanced.Controls.Add(this.UxCheckBoxDebug);
            this.tabPageAdvanced.Name = "tabPageAdvanced";
            this.tabPageAdvanced.Text = "Advanced settings";
            //
            // tabControl
            //
            this.tabControl.Controls.Add(this.tabPageConverter);
            this.tabControl.Controls.Add(this.tabPageWebsites);
            this.tabControl.Controls.Add(this.tabPageAdvanced);
            this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl.Name = "tabControl";
            //
            // _timerRefresh
            //
            this._timerRefresh.Interval = 5000;
            this._timerRefresh.Tick += new System.EventHandler(this._timerRefresh_Tick);
            //
            // FormConverter
            //
            this.ClientSize = new System.Drawing.Size(720, 540);
            this.Controls.Add(this.tabControl);
            this.Name = "FormConverter";
            this.Text = "Skyline PDF Converter";
        }

        #endregion

        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPageConverter;
        private System.Windows.Forms.Label labelConverterName;
        private System.Windows.Forms.TextBox UxTextBoxPdfConverter;
        private System.Windows.Forms.Label labelConverterPriority;
        private System.Windows.Forms.NumericUpDown UxSpinConverterPriority;
        private System.Windows.Forms.CheckBox UxCheckBoxOnline;
        private System.Windows.Forms.CheckBox UxCheckBoxBusy;
        private System.Windows.Forms.Button UxButtonUpdate;
        private System.Windows.Forms.Button UxButtonDeleteConverter;
        private System.Windows.Forms.Label UxLabelPriority;
        private System.Windows.Forms.NumericUpDown UxSpinPriority;
        private System.Windows.Forms.Button UxButtonAddConverter;
        private System.Windows.Forms.Label UxLabelAreadyAdded;
        private System.Windows.Forms.Label labelServiceStatus;
        private System.Windows.Forms.TextBox UxTextBoxPdfConverterStatus;
        private System.Windows.Forms.Button UxButtonStop;
        private System.Windows.Forms.Label labelDCStartStatus;
        private System.Windows.Forms.TextBox UxTextBoxDCStartStatus;
        private System.Windows.Forms.Button UxButtonRestart;
        private System.Windows.Forms.Label labelConverterInDir;
        private System.Windows.Forms.TextBox UxTextBoxConverterInDir;
        private System.Windows.Forms.Button UxButtonConverterIn;
        private System.Windows.Forms.Label labelNeeviaInDir;
        private System.Windows.Forms.TextBox UxTextBoxNeeviaInDir;
        private System.Windows.Forms.Button UxButtonNeeviaIn;
        private System.Windows.Forms.Label labelNeeviaErrorDir;
        private System.Windows.Forms.TextBox UxTextBoxNeeviaErrorDir;
        private System.Windows.Forms.Button UxButtonNeeviaErr;
        private System.Windows.Forms.Label labelConversions;
        private System.Windows.Forms.TextBox UxTextBoxConversions;
        private System.Windows.Forms.Label labelErrorCount;
        private System.Windows.Forms.TextBox UxTextBoxErrorCount;
        private System.Windows.Forms.Button UxButtonResetErrors;
        private Telerik.WinControls.UI.RadGridView radGridConverters;
        private Telerik.WinControls.UI.RadCheckBox UxCheckBoxWait;
        private System.Windows.Forms.Button radButtonRefresh;
        private System.Windows.Forms.Button UxButtonClose;
        private System.Windows.Forms.TabPage tabPageWebsites;
        private Telerik.WinControls.UI.RadListControl UxListInstances;
        private System.Windows.Forms.Label labelInstanceName;
        private System.Windows.Forms.TextBox UxTextBoxInstanceName;
        private System.Windows.Forms.Label labelInstanceUrl;
        private System.Windows.Forms.TextBox UxTextBoxInstanceUrl;
        private System.Windows.Forms.Button UxButtonTestURL;
        private System.Windows.Forms.Label labelInstanceUpload;
        private System.Windows.Forms.TextBox UxTextBoxInstanceUpload;
        private System.Windows.Forms.Button UxButtonInstanceUpload;
        private System.Windows.Forms.Label labelInstanceDocuments;
        private System.Windows.Forms.TextBox UxTextBoxInstanceDocuments;
        private System.Windows.Forms.Button UxButtonInstanceDocuments;
        private System.Windows.Forms.Label labelInstanceErrors;
        private System.Windows.Forms.TextBox UxTextBoxInstanceErrors;
        private System.Windows.Forms.Button UxButtonInstanceErrors;
        private System.Windows.Forms.Label labelInstanceDriver;
        private System.Windows.Forms.TextBox UxTextBoxInstanceDriver;
        private System.Windows.Forms.Button UxButtonInstanceDriver;
        private System.Windows.Forms.CheckBox UxCheckBoxWebsiteOnline;
        private System.Windows.Forms.Button UxButtonAddWebsite;
        private System.Windows.Forms.Button UxButtonUpdateWebsite;
        private System.Windows.Forms.Button UxButtonDeleteWebsite;
        private System.Windows.Forms.TabPage tabPageAdvanced;
        private System.Windows.Forms.Label labelErrorsFrom;
        private System.Windows.Forms.DateTimePicker UxDateTimePicker;
        private System.Windows.Forms.ComboBox UxDropDownListConverters;
        private System.Windows.Forms.Button UxButtonLoadErrors;
        private System.Windows.Forms.Button UxButtonClearErrors;
        private Telerik.WinControls.UI.RadGridView radGridErrors;
        private System.Windows.Forms.TextBox UxTextBoxErrorDetails;
        private System.Windows.Forms.Button UxButtonExport;
        private System.Windows.Forms.Label labelNeeviaTimeout;
        private System.Windows.Forms.TextBox UxTextBoxNeeviaTimeout;
        private System.Windows.Forms.Label labelOfficeTimeout;
        private System.Windows.Forms.TextBox UxTextBoxOfficeTimeout;
        private System.Windows.Forms.Button UxButtonSaveTimeout;
        private Telerik.WinControls.UI.RadCheckBox UxCheckBoxDebug;
        private System.Windows.Forms.Timer _timerRefresh;
    }
}
