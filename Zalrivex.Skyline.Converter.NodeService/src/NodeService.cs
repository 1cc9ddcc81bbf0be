/*
 * Runs a Windows service that takes conversion jobs assigned to this machine from an SQL database.
 * It turns each uploaded document into a PDF and a first-page JPEG thumbnail with the Neevia COM
 * converter, copies the results to the site and reports status through a web service. Startup is a
 * chain: OnStart checks rights and settings, Start reads configuration and begins an asynchronous
 * database check, and the check's completion handler calls Continue, which resets the machine and
 * starts two timers. TimerTick handles one whole job per tick. TimerWatchdog restarts a job that
 * overruns or whose converter is set offline, and both share the static job fields.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.ComponentModel;
using System.Data;
using System.Net.Mail;
using Zalrivex.Skyline.Converter.Common;
using Zalrivex.Skyline.Converter.NodeService.WebService;
using System.Data.SqlClient;
using Neevia;
using System.IO;
using System.ServiceProcess;
using System.Timers;
using System.Diagnostics;
using System.Threading;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.Win32;
using Timer = System.Timers.Timer;

namespace Zalrivex.Skyline.Converter.NodeService
{
    /// <summary>
    /// Process-wide state lives in static fields, while the timers, proxy and counters belong to
    /// the instance. TimerTick and TimerWatchdog are raised on thread-pool threads and can read the
    /// same _job, _node and _skylineInstance at once. Any change to when TimerTick assigns these
    /// fields also changes what the watchdog reports and resets.
    /// </summary>
    internal class NodeService : ServiceBase
    {
        // Global variables
        private Timer _timer = new Timer();
        /// <summary>
        /// Replaced with a fresh instance with a fixed 2000 ms interval in
        /// bw_ConnectToSQLCompleted, and started in Continue before _timer. Each TimerWatchdog tick
        /// stops it and restarts it in its finally block.
        /// </summary>
        private Timer _timerWatchdog = new Timer();
        /// <summary>
        /// Runs the database existence check off the calling thread. Its DoWork and
        /// RunWorkerCompleted handlers are attached in Start just before ConnectToDabatabase starts
        /// it; attaching them a second time would run each handler twice per run.
        /// </summary>
        private BackgroundWorker bw = new BackgroundWorker();

        /// <summary>
        /// Starts true, so messages logged before OnStart reads the DebugMode setting are still
        /// written. It becomes false when the setting says so or when the log file cannot be
        /// created.
        /// </summary>
        private static bool _debugMode = true;
        private static string _smtpAddress;
        private static string _smtpUsername;
        private static string _smtpPassword;
        private static string _emailFrom;
        /// <summary>
        /// Recipients from the semicolon-separated EmailTo setting, or null when that setting is
        /// empty; SendEmailNow sends nothing when it is null.
        /// </summary>
        private static string[] _emailTo;
        private static string _pcName;
        private static string _connectionString;
        private static string _companyName;
        private static int _officeTimeout;
        private static bool _pdfConverterServiceRunning = true;
        private static string _dcStartServiceStatus;
        private static string _pdfConverterServiceStatus;
        /// <summary>
        /// Also serves as the loop flag inside RestartNeeviaService, so after a restart it holds
        /// the last running state seen for DCStart.
        /// </summary>
        private static bool _dcStartServiceRunning;
        /// <summary>
        /// Starts true and is overwritten in Start by the EmailErrors setting, which defaults to
        /// false when absent. ErrorLog, SendEmailNow and the status mails all check it before
        /// sending.
        /// </summary>
        private static bool _emailErrors = true;
        public static string _instance;
        private static string _username;
        private static string _password;
        /// <summary>
        /// Key of this machine's row in the converters table, copied from _node in Continue. Every
        /// job lookup, start-time update and status update uses it, and it stays Guid.Empty until
        /// Continue finds the row.
        /// </summary>
        private static Guid _PdfConverterId;
        /// <summary>
        /// Guid of the last job HandleConversion finished, whether it succeeded or failed. If the
        /// next job has the same Guid, it is skipped and the converter is set to Ready instead of
        /// converting it again. Only the most recent job is remembered.
        /// </summary>
        private static Guid _lastDocumentId = Guid.Empty;
        private static bool _shutdown = false;
        /// <summary>
        /// Makes the watchdog log the job start time and timeout time once per job; it is reset
        /// whenever the database shows no start time for this converter.
        /// </summary>
        private static bool _StartTimeLogged;

        /// <summary>
        /// The job being handled. TimerTick replaces it on every tick with the result of GetJob,
        /// which may be null. Most later steps read its Guid, JobId, Filename and FileExtn without
        /// checking for null.
        /// </summary>
        private static Job _job = new Job();
        /// <summary>
        /// This machine's converter row. Its Path is the local working folder where documents are
        /// converted and thumbnails produced, and its StatusId is updated as each stage begins.
        /// </summary>
        private static PdfConverter _node = new PdfConverter();
        /// <summary>
        /// The site the current job belongs to, reloaded for every job in TimerTick. It supplies
        /// the upload, documents and errors folders and the URL used for the proxy.
        /// </summary>
        private static SkylineInstance _skylineInstance = new SkylineInstance();
        private static int _convertingCount = 0;
        private static string _result = String.Empty;

        /// <summary>
        /// Created anew in HandleConversion for each job and pointed at that job's site.
        /// RestartConverterAndSetToError and TakeOffine report through whichever proxy the last job
        /// created.
        /// </summary>
        private External _proxy;
        /// <summary>
        /// Counts watchdog ticks. At the 2000 ms interval the stuck-Office sweep runs once every
        /// 901 ticks, about every 30 minutes.
        /// </summary>
        private int _officeRestartCounter;
        /// <summary>
        /// Set in TimerTick just before HandleConversion starts. It is the start of the TotalTime
        /// written to the history table.
        /// </summary>
        private DateTime _startTime;

        /// <summary>
        /// The converter's IN folder, built from the registry in GetNeeviaPath. It is cleared at
        /// startup, and RestartNeeviaService passes it to NeeviaHelper.ClearNeevaFolders on every
        /// restart.
        /// </summary>
        private string _neeviaInFolder;
        private string _neeviaErrorFolder;

        /// <summary>
        /// Minutes, never below 7 after Start. CreatePdf multiplies it by 60 for the parser timeout
        /// and for its own wait, and the watchdog allows this value plus 3 minutes from the job
        /// start time.
        /// </summary>
        private static int _neeviaTimeout;

        /// <summary>
        /// Holds the latest stuck-Office worker so the one-shot watcher timer can test IsBusy; each
        /// sweep replaces it with a new worker.
        /// </summary>
        private static BackgroundWorker _bwKillOffice;
        private List<SkylineWebsite> _skyineWebsites;

        /// <summary>
        /// Shared context for the converter's own row and its job operations. Once the database
        /// check succeeds it is replaced by one built from _connectionString. The watchdog, the
        /// history write and ErrorLog each open their own short-lived context.
        /// </summary>
        private static EntitiesModel dbContext = new EntitiesModel();

        /// <summary>
        /// Codes compared with the values returned by the Neevia docConverter calls: submitFileEx
        /// must return OK, and checkStatusEx is polled while it returns InProgress.
        /// </summary>
        private static class DocConverterReturnStatus
        {
            public const int DocConverter_OK = 0;
            public const int DocConverter_GeneralFailed = 1;
            public const int DocConverter_InProgress = 2;
        }

        /// <summary>
        /// Plain data holder with public fields and no behaviour of its own.
        /// </summary>
        public class JobDetails
        {
            public string Username;
            public string DocumentName;
            public Guid JobGuid;
            public int FileSize;
            public int StatusId;
            public int SkylineInstanceId;
            public DateTime SubmittedDate;
            public string SkylineUrl;
        }

        public NodeService()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Exits the process unless the current Windows identity is in the Administrators role;
        /// with UAC on, a non-elevated token fails this check. Any exception during the check
        /// counts as not elevated, and its message goes into the event log entry. The method then
        /// requires an SQL instance name, reads DebugMode and hands over to Start.
        /// </summary>
        protected override void OnStart(string[] args)
        {
            bool isElevated;
            string user = String.Empty;
            string error = String.Empty;
            try
            {
                // The account name is captured before the role check, so the event log entry can
                // name the account even when the check throws.
                var identity = WindowsIdentity.GetCurrent();
                user = identity.Name;
                var principal = new WindowsPrincipal(identity);
                isElevated = principal.IsInRole(WindowsBuiltInRole.Administrator);
            }
            catch (UnauthorizedAccessException ex)
            {
                isElevated = false;
                error = ex.Message;
            }
            catch (Exception ex)
            {
                isElevated = false;
                error = ex.Message;
            }

            if (isElevated == false)
            {
                try
                {
                    EventLogHelper.WriteEventLog("Unable to start the PDF Converter. The user '" + user + "' is not a Local Administrator, or UAC is turned ON. Error: " + error, "PDF Converter", ConverterEnums.ErrLogType.Error);
                }
                catch (Exception) { }

                // Exit(0) ends the whole process with a success code instead of stopping through
                // the service controller. Writing the event log entry first is best effort, and
                // any failure there is ignored.
                System.Environment.Exit(0);
            }


            _instance = ConfigHelper.GetString("SQLinstance");
            _username = ConfigHelper.GetString("SQLusername");
            _password = ConfigHelper.GetString("SQLpassword");

            // Only the instance name is required here. An empty user name or password still
            // produces a connection string, and the attempt then fails at login in the database
            // check.
            if (string.IsNullOrEmpty(_instance))
            {
                EventLogHelper.WriteEventLog("Unable to start the PDF Converter. The database connection has not been set up", "Skyline PDF Converter", ConverterEnums.ErrLogType.Error);
                ErrorLog("Unable to start the PDF Converter. The database connection has not been set up", "Skyline PDF Converter");
                System.Environment.Exit(0);
            }

            // A missing DebugMode setting leaves debug logging on. If the log file cannot be
            // created, logging is forced off and DebugLog writes nothing more.
            _debugMode = ConfigHelper.GetBoolean("DebugMode") ?? true;
            if (DebugHelper.CreateLogFile("ConverterService.txt") == false)
            {
                EventLogHelper.WriteEventLog("Unable to create the Logfile directory. Debugging is turned off", "Skyline PDF Converter", ConverterEnums.ErrLogType.Error);
                _debugMode = false;
            }
            Start();
        }

        /// <summary>
        /// Reads the mail, company and timeout settings, locates the Neevia folders, then starts
        /// the database check on bw and returns; the rest of startup continues in
        /// bw_ConnectToSQLCompleted. Any exception logs the failing line, optionally sends mail and
        /// calls TakeOffine.
        /// </summary>
        private void Start()
        {
            DebugLog("");
            DebugLog("");
            DebugLog("");
            DebugLog("=========================================================");
            DebugLog("Skyline PDF Converter started " + DateTime.Now.ToString());
            DebugLog("=========================================================");
            DebugLog("");

            try
            {
                _smtpAddress = ConfigHelper.GetString("SmtpAddress");
                _smtpUsername = ConfigHelper.GetString("StmpUsername");
                _smtpPassword = ConfigHelper.GetString("StmpPassword");
                _emailFrom = ConfigHelper.GetString("EmailFrom");
                _emailTo = GetEmailList();
                _companyName = ConfigHelper.GetString("CompanyName");
                if (string.IsNullOrEmpty(_companyName))
                    _companyName = "* Not Set *";
                DebugLog("Company name: " + _companyName);
                _emailErrors = ConfigHelper.GetBoolean("EmailErrors") ?? false;
                // OfficeTimeout is in minutes with a floor of 15. A missing value gives 15, and a
                // smaller value such as 10 is raised to 15 and also written back to configuration.
                _officeTimeout = ConfigHelper.GetInt("OfficeTimeout") ?? 15;
                if (_officeTimeout < 15)
                {
                    DebugLog("OfficeTimeout vas set to " + _officeTimeout + " minutes. Reset to 15 minutes");
                    _officeTimeout = 15;
                    ConfigHelper.Save("OfficeTimeout", "15");
                }
                // NeeviaTimeOut defaults to 7 minutes, and a value below 7 is raised to 7. Unlike
                // OfficeTimeout, the corrected value is used for this run only and is not saved.
                _neeviaTimeout = ConfigHelper.GetInt("NeeviaTimeOut") ?? 7;
                DebugLog("Neevia Timout = " + _neeviaTimeout);
                if (_neeviaTimeout < 7)
                {
                    _neeviaTimeout = 7;
                    DebugLog("Neevia Timeout set to default value 7 minutes");
                }
                DebugLog("Looking for Neevia Path in the registry");
                // GetNeeviaPath exits the process if the converter's registry key, its IN folder
                // or its ERROR folder is missing, so the lines below only run with both folders
                // present.
                GetNeeviaPath();

                _pcName = Environment.MachineName;
                DebugLog("PC Name: " + _pcName);

                // The handlers are attached here, once, just before ConnectToDabatabase starts the
                // worker. From then on bw_ConnectToSQLCompleted drives the rest of startup through
                // Continue.
                bw.DoWork += bw_ConnnectToSql;
                bw.RunWorkerCompleted += bw_ConnectToSQLCompleted;
                ConnectToDabatabase();
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                // The line number comes from the exception's first stack frame and is 0 when no
                // symbol file is available.
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "Start");
                ErrorLog("Unable to start the PDF Converter service on PC name " + _pcName, "Start()");
                if (_emailErrors)
                    SendEmail("PDF Converter Status Error", "Unable to start the PDF Converter service on PC name " + _pcName + Environment.NewLine + ex.Message);
                // _connectionString is only set inside ConnectToDabatabase, so a failure before
                // that call reaches TakeOffine with it null, and the process exits at once.
                TakeOffine();
            }
        }

        /// <summary>
        /// Builds an SQL-authentication connection string for the SkylineConverter catalog on the
        /// configured instance. The string becomes the worker's argument and is kept in
        /// _connectionString for every later context.
        /// </summary>
        private void ConnectToDabatabase()
        {
            _connectionString = "data source=" + _instance + ";initial catalog=SkylineConverter;persist security info=True;user id=" + _username + ";password=" + _password;

            DebugLog("Trying to connect to the database  " + _instance);
            // RunWorkerAsync returns at once, so Start, and with it OnStart, finish before the
            // database check completes.
            bw.RunWorkerAsync(_connectionString);
        }

        /// <summary>
        /// Runs on a worker thread. It only checks that the SkylineConverter database exists and
        /// stores the DbOperation outcome in e.Result; if it throws, reading e.Result in the
        /// completion handler rethrows the exception.
        /// </summary>
        private void bw_ConnnectToSql(object sender, DoWorkEventArgs e)
        {
            string connectString = e.Argument.ToString();
            var conn = new SqlConnection(connectString);
            DebugLog("Looking for database SkylineConverter on instance '" + _instance + "'");
            DbOperation result = DatabaseHelper.CheckDatabaseExists(conn, "SkylineConverter");
            e.Result = result;
        }

        /// <summary>
        /// Completion handler for the database check. LoginFailed and DatabaseNotExists end the
        /// process. Any other outcome rebuilds dbContext, checks the Status table, creates both
        /// timers and calls Continue, so all of Continue's setup, including the Office cleanup and
        /// the DCStart restart, runs inside this handler.
        /// </summary>
        private void bw_ConnectToSQLCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            var result = (DbOperation)e.Result;
            // Only LoginFailed and DatabaseNotExists stop here; every other DbOperation value
            // takes the default branch and is treated as success.
            switch (result)
            {
                case DbOperation.LoginFailed:
                    ErrorLog("Unable to connect to the SQL server instance: " + _instance + "\n\n", "bw_ConnectToSQLCompleted");
                    System.Environment.Exit(0);
                    break;
                case DbOperation.DatabaseNotExists:
                    ErrorLog("The database does not exist", "bw_ConnectToSQLCompleted");
                    System.Environment.Exit(0);
                    break;
                default:
                    Application.DoEvents();
                    DebugLog("Database SkylineConverter found OK");
                    DebugLog("Looking for the Status table in the database");
                    // The context created by the static initializer is replaced here by one on the
                    // real connection string, and every later use of dbContext goes through this
                    // new one.
                    dbContext = new EntitiesModel(_connectionString);
                    if (DatabaseHelper.StatusTableExist(dbContext) == true)
                    {
                        DebugLog("Found the Status table in the database. Checking its version");
                        try
                        {
                            // FirstOrDefault on a Guid key returns Guid.Empty both for an empty
                            // table and for a row whose key is the empty Guid. Either case makes
                            // CheckStatuses add the statuses, and a failure there ends the
                            // process.
                            Guid firstStatusId = dbContext.Status.Select(s => s.StatusId).FirstOrDefault();
                            if (firstStatusId == Guid.Empty)
                            {
                                // Upgrade the database status table
                                string error = string.Empty;
                                if (DatabaseHelper.CheckStatuses(dbContext, out error) == false)
                                {
                                    ErrorLog("Error adding the statuses to the Status table: " + error, "bw_ConnectToSQLCompleted");
                                    MessageBox.Show("Error adding the statuses to the Status table. Unable to continue.\n\n " + error, "Critial Error", MessageBoxButtons.OKCancel, MessageBoxIcon.Error);
                                    System.Environment.Exit(0);
                                }
                            }

                            DebugLog("The primary key in the Status table is a Guid. Table version OK");
                        }
                        catch (Exception ex)
                        {
                            ErrorLog("Error trying to read the Status table: " + ex.Message, "bw_ConnectToSQLCompleted");
                            System.Environment.Exit(0);
                        }
                    }
                    else
                    {
                        ErrorLog("Did not find the Status table in the database", "bw_ConnectToSQLCompleted");
                        System.Environment.Exit(0);
                    }
                    DebugLog("Connected to SQL Instance: " + _instance);
                    DebugLog("Setting up the timers");
                    _timer = new Timer();
                    _timer.Elapsed += TimerTick;
                    // TimerInterval is in seconds with a default of 2 and is converted to
                    // milliseconds. Anything under 1 second or over 30 seconds falls back to 2000
                    // ms: 5 gives 5000, 0 gives 2000 and 45 gives 2000.
                    _timer.Interval = (ConfigHelper.GetInt("TimerInterval") ?? 2) * 1000;
                    if (_timer.Interval < 1000)
                        _timer.Interval = 2000;
                    if (_timer.Interval > 30000)
                        _timer.Interval = 2000;
                    DebugLog("Timer interval in milliseconds: " + _timer.Interval);
                    // The watchdog uses a fixed 2000 ms interval regardless of TimerInterval.
                    // TimerWatchdog's tick counter and its 30-minute Office sweep are based on
                    // this value.
                    _timerWatchdog = new Timer();
                    _timerWatchdog.Elapsed += TimerWatchdog;
                    _timerWatchdog.Interval = 2000;
                    // Neither timer is started here. Continue starts both only after the machine
                    // has been reset and the converter set to Ready.
                    Continue();
                    break;
            }
        }

        /// <summary>
        /// Finishes startup on the completion thread. It ensures the status rows exist, loads this
        /// machine's converter row by PC name, prepares the working folder, clears leftovers from
        /// earlier runs and restarts DCStart. It then counts the start, marks the converter Ready,
        /// and only after that starts the watchdog and the job timer. The count variable records
        /// the stage reached for the catch message, and an exception at any stage takes the
        /// converter offline.
        /// </summary>
        private void Continue()
        {
            DebugLog("Connected to the database. Adding the statuses if not already present");
            int count = 1;
            string error = string.Empty;
            if (DatabaseHelper.CheckStatuses(dbContext, out error) == false)
            {
                ErrorLog("Error checking the Status values in the SkylineConverter database: " + error, "Continue");
                System.Environment.Exit(0);
            }

            DebugLog("Looking for the PDF Converter settings for PC " + _pcName);

            count = 2;
            try
            {
                // A null result means this machine has no converter row; the else branch then
                // exits, so the timers never run without _PdfConverterId.
                _node = DatabaseHelper.GetNodeDetails(dbContext, _pcName);

                if (_node != null)
                {
                    DebugLog("This PC '" + _pcName + "' is already added to the Converters table");
                    _PdfConverterId = _node.PdfConverterId;
                    DebugLog("PDF Converter ID: " + _PdfConverterId);
                    // Only an empty string is replaced by the default folder. A null Path makes
                    // Directory.CreateDirectory throw below, and the process exits there.
                    if (_node.Path == string.Empty)
                        _node.Path = @"C:\Skyline\ConverterIn";

                    if (Directory.Exists(_node.Path) == false)
                    {
                        try
                        {
                            Directory.CreateDirectory(_node.Path);
                        }
                        catch (Exception)
                        {
                            ErrorLog("Unable to create the directory " + _node.Path, "Fatal Error");
                            System.Environment.Exit(0);
                        }
                    }
                    count = 3;
                    // TestDir writes and deletes test.txt in the folder. If either step fails,
                    // startup stops here before any job can be claimed.
                    if (TestDir(_node.Path, false) == false)
                    {
                        ErrorLog("Unable to start the PDF Converter because it does not have full access to " + _node.Path, "Fatal Error");
                        System.Environment.Exit(0);
                    }

                    // Delete any files in the local RandUpload temp directory
                    count = 4;
                    // Files left in RadUploadTemp under the service account's application data
                    // folder are deleted. The first file that cannot be deleted ends the loop with
                    // only a logged error, and startup continues.
                    string tempUploadPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RadUploadTemp");
                    if (Directory.Exists(tempUploadPath))
                    {
                        DebugLog("Cleaning up temp upload directory " + tempUploadPath);
                        var di = new DirectoryInfo(tempUploadPath);
                        try
                        {
                            foreach (FileInfo file in di.GetFiles())
                            {
                                file.Delete();
                            }
                        }
                        catch (Exception)
                        {
                            ErrorLog("Error trying to delete a file from " + tempUploadPath, "Continue");
                        }
                    }

                    // Kill all Office programs
                    count = 5;
                    DebugLog("Closing all copies of Office programs");
                    string error2;
                    // Office processes still running from an earlier run are killed before any job
                    // starts; a failure is only logged.
                    if (KillOfficeProgramsNow(out error2) == false)
                    {
                        ErrorLog("Unable to close all copies of Office programs: " + error2, "Continue");
                    }

                    count = 6;
                    // Restart the the Neevia services just to be certain that there is a fresh copy of the DLL
                    DebugLog("Restarting the Neevia service DCStart");
                    string error1 = string.Empty;
                    // RestartNeeviaService also clears the Neevia folders and the conversion
                    // folder while DCStart is stopped. A failed restart is logged, and startup
                    // carries on.
                    if (RestartNeeviaService("Continue", out error1) == false)
                    {
                        ErrorLog("Unable to restart the DCStart service: " + error1, "Continue");
                    }
                    // Get and save the status of the DCStart service
                    _dcStartServiceStatus = NeeviaHelper.GetServiceStatus("DCStart");
                    DebugLog("DCStart service status: " + _dcStartServiceStatus);

                    // Get and save the status of the Neevia PDF Converter service 
                    _pdfConverterServiceStatus = NeeviaHelper.GetServiceStatus("Skyline PDF Converter");
                    DebugLog("DCStart service status: " + _pdfConverterServiceStatus);

                    count = 7;
                    // Clear the Neevia IN folder
                    if (Directory.Exists(_neeviaInFolder))
                    {
                        // GetNeeviaPath has already made sure this folder exists. ClearFolder's
                        // result is ignored here, unlike the conversion folder check below, which
                        // exits on failure.
                        ClearFolder(_neeviaInFolder);
                    }
                    // Clear the PDF converters conversion folder
                    if (ClearConversionFolder() == false)
                    {
                        ErrorLog("Unable to clear the PDF Convertsion folder", "Continue");
                        System.Environment.Exit(0);
                    }
                    // ServiceStartCount counts service starts on this machine's row. It is saved
                    // through the shared context before the converter is marked Ready.
                    _node.ServiceStartCount = _node.ServiceStartCount + 1;
                    dbContext.SaveChanges();

                    count = 8;
                    DebugLog("Skyline PDF converter service started " + DateTime.Now + " on PC '" + _pcName + "'");
                    if (_emailErrors)
                        SendEmail("Skyline PDF converter started", "Skyline PDF converter service started " + DateTime.Now + " on PC '" + _pcName + "'");

                    // SetToReady deletes any jobs still allocated to this converter and marks it
                    // Ready and online. If that fails, the process exits before either timer has
                    // started.
                    if (SetToReady() == false)
                    {
                        ErrorLog("Unable to set the PDF Converter to Ready", "SetToReady");
                        System.Environment.Exit(0);
                    }

                    // The watchdog is started before the job timer, so it is already running when
                    // the first job can be claimed.
                    _timerWatchdog.Start();
                    _timer.Start();
                }
                else
                {
                    ErrorLog("This PC is not added to the Converters table. Shutting down", "Critical Error");
                    Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + count + ": " + ex.Message, "Critical Error()");
                ErrorLog("Unable to start the PDF Converter service on PC name " + _pcName, "Critical Error()");
                if (_emailErrors)
                    SendEmail("PDF Converter Status Error", "Unable to start the PDF Converter service on PC name " + _pcName + Environment.NewLine + ex.Message);
                TakeOffine();
            }
        }

        /// <summary>
        /// Runs every 2 seconds beside TimerTick, which may be blocked in a long conversion. Each
        /// tick reads this converter's start time from a fresh context. If more than _neeviaTimeout
        /// plus 3 minutes have passed since then, or if the row is no longer online, it logs,
        /// optionally sends mail and calls RestartConverterAndSetToError.
        /// </summary>
        private void TimerWatchdog(object sender, ElapsedEventArgs e)
        {
            // The watchdog is stopped while its own tick runs, so a reset that takes longer than
            // the 2 second interval is not started again on another thread.
            _timerWatchdog.Stop();
            try
            {
                _officeRestartCounter++;

                // The counter is compared after it is incremented, so the sweep runs on tick 901,
                // about 1802 seconds after the previous one, and the count then starts again from
                // 0.
                if (_officeRestartCounter > 900)
                {
                    _officeRestartCounter = 0;
                    DebugLog("*** Watchdog timer looking for stuck Office programs at " + DateTime.Now);

                    // KillStuckOfficePrograms returns as soon as its worker has started, so the
                    // sweep does not hold up this watchdog tick.
                    KillStuckOfficePrograms(_officeTimeout);
                }

                string error;
                // A new context per tick keeps the watchdog's reads off the shared dbContext used
                // by TimerTick's thread, and it sees changes other processes made since the last
                // tick.
                using (EntitiesModel dbContext = new EntitiesModel(_connectionString))
                {
                    DateTime? jobStartTime = DatabaseHelper.GetConverterStartTime(dbContext, _PdfConverterId);
                    if (jobStartTime != null)
                    {
                        // Example: a job that started at 10:00:00 with the default 7-minute Neevia
                        // timeout is treated as stuck once the clock passes 10:10:00, 3 minutes
                        // after CreatePdf's own limit.
                        DateTime jobStartTimeTimeout = jobStartTime.Value.AddMinutes((_neeviaTimeout) + 3); // add an extra 3 minutes
                        if (_StartTimeLogged == false)
                        {
                            DebugLog("*** Watchdog timer - Job start time: " + jobStartTime + ". Timeout time: " + jobStartTimeTimeout);
                            _StartTimeLogged = true;
                        }

                        if (System.DateTime.Now > jobStartTimeTimeout)
                        {
                            error = "The PDF Converter has timed out at while converting document '" + _job.Filename + "'. The job started at " + jobStartTime + " on PC '" + _pcName + "' at URL " + _skylineInstance.SkylineUrl + ". The timeout value was: " + jobStartTimeTimeout;
                            DebugLog("*** " + error);
                            ErrorLog(error, "TimerWatchdog");
                            DebugLog("*** Sending error email");
                            if (_emailErrors)
                                SendEmail("PDF Converter timeout", error);
                            RestartConverterAndSetToError();
                            // After a timeout restart the tick skips the online check, and the
                            // finally block still restarts the watchdog.
                            return;
                        }
                    }
                    else
                    {
                        _StartTimeLogged = false;
                    }

                    // Returning here while the converter is online is the normal path. Falling
                    // through means the row was set offline while the service was running, and
                    // that is handled like a stuck job.
                    if (DatabaseHelper.IsConverterOnline(dbContext, _PdfConverterId))
                        return;
                }
                DebugLog("*** The Watchdog timer kicked in because the Converter was set offline.");
                error = "The PDF Converter was taken offline while converting document '" + _job.Filename + "' on PC '" + _pcName + "' at URL " + _skylineInstance.SkylineUrl;
                ErrorLog(error, "TimerWatchdog");

                if (_emailErrors)
                    SendEmail("PDF Converter offline", error);

                DebugLog("*** Setting document to Error and restating the PDF Converter ");
                RestartConverterAndSetToError();
            }
            finally
            {
                _timerWatchdog.Start();
            }
        }

        /// <summary>
        /// Recovery used by the watchdog. It reports the current job to its site as error, with the
        /// page count of any PDF already in the node folder, kills Office processes, deletes the
        /// job and restarts Neevia through DeleteJobAndResetConverter, then marks the converter
        /// Ready. It runs on the watchdog thread while TimerTick may still be inside the conversion
        /// of the same job.
        /// </summary>
        private void RestartConverterAndSetToError()
        {
            try
            {
                // A failure to reach the site, including a null _proxy, is caught and logged so
                // the reset steps below still run.
                _proxy.DocumentStatusChange(_job.Guid, 0, GetPageCount(), _job.FileExtn, "error");
            }
            catch (Exception)
            {
                ErrorLog("Unable to set the document to Error", "RestartConverterAndSetToError");
            }

            DebugLog("Killing all running instances of Office programs");
            string error;
            if (KillOfficeProgramsNow(out error) == false)
            {
                ErrorLog("!!! Unable to kill Office programs: " + error, "RestartConverterAndSetToError");
            }

            DebugLog("Deleting the job and resetting the PDF Converter");
            DeleteJobAndResetConverter();
            DebugLog("Setting the PDF Converter status to Ready and putting it back online");
            SetToReady();

        }

        /// <summary>
        /// Kills every process named winword, powerpnt, excel and mspub, in that order. The first
        /// name whose lookup or kill throws ends the method with false and that message, so names
        /// later in the list are not tried. When all four succeed, error is empty and the result is
        /// true.
        /// </summary>
        private bool KillOfficeProgramsNow(out string error)
        {
            try
            {
                Process[] instances = Process.GetProcessesByName("winword");
                foreach (Process instance in instances)
                {
                    instance.Kill();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unable to kill Word: " + ex.Message, "KillOfficeProgramsNow");
                error = "Unable to kill Word: " + ex.Message;
                return false;
            }
            try
            {
                Process[] instances = Process.GetProcessesByName("powerpnt");
                foreach (Process instance in instances)
                {
                    instance.Kill();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unable to kill PowerPoint: " + ex.Message, "KillOfficeProgramsNow");
                error = "Unable to kill PowerPoint: " + ex.Message;
                return false;
            }
            try
            {
                Process[] instances = Process.GetProcessesByName("excel");
                foreach (Process instance in instances)
                {
                    instance.Kill();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unable to kill Excel: " + ex.Message, "KillOfficeProgramsNow");
                error = "Unable to kill Excel: " + ex.Message;
                return false;
            }
            try
            {
                Process[] instances = Process.GetProcessesByName("mspub");
                foreach (Process instance in instances)
                {
                    instance.Kill();
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unable to kill Publisher: " + ex.Message, "KillOfficeProgramsNow");
                error = "Unable to kill Publisher: " + ex.Message;
                return false;
            }

            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Starts the stuck-Office sweep on a new BackgroundWorker, with the timeout in minutes as
        /// its argument. A one-shot timer then checks after 10 seconds whether that worker is still
        /// busy. The method returns without waiting for either of them.
        /// </summary>
        private void KillStuckOfficePrograms(int timeout)
        {
            // https://msdn.microsoft.com/en-us/library/system.componentmodel.backgroundworker(v=vs.110).aspx

            // because KillStuckOfficePrograms has been known to lock up, especially as a result of timeouts, 
            // the function now runs asynchronously.
            var backgroundWatcher = new Timer();
            backgroundWatcher.Elapsed += backgroundWatcher_Elapsed;
            backgroundWatcher.Interval = 10000; // 10 seconds
            // With AutoReset false the watcher fires once, 10000 ms after it is started, and is
            // not reused.
            backgroundWatcher.AutoReset = false;

            DebugLog("Looking for Office applications that have been running for more than " + timeout.ToString() + " minutes");
            _bwKillOffice = new BackgroundWorker();
            _bwKillOffice.DoWork += new DoWorkEventHandler(_bwKillOffice_DoWork);
            _bwKillOffice.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bwKillOffice_RunWorkerCompleted);
            _bwKillOffice.RunWorkerAsync(timeout);
            backgroundWatcher.Start();
        }

        /// <summary>
        /// Fires once per sweep. If the worker is still running, it logs the overrun and calls
        /// CancelAsync on it; a worker that has finished is left alone.
        /// </summary>
        private void backgroundWatcher_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Kill the KillStuckOfficeProgram background task
            if (_bwKillOffice.IsBusy == true)
            {
                ErrorLog("KillStuckOfficePrograms has not responded for 10 minutes. Killing the process", "backgroundWatcher_Elapsed");
                _bwKillOffice.CancelAsync();
            }
        }

        /// <summary>
        /// Runs when the sweep ends. An empty result is logged as success, and any other text, such
        /// as an exception message from DoWork, is logged as an error.
        /// </summary>
        private void _bwKillOffice_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Find out if the background task completed OK
            string result = e.Result.ToString();

            if (String.IsNullOrEmpty(result))
            {
                DebugLog("No errors trying to shut down stalled Office porgrams");
            }
            else
            {
                ErrorLog("Error trying to shut down Office porgrams: " + result, "_bwKillOffice_RunWorkerCompleted");
            }
        }

        /// <summary>
        /// Parses the argument as minutes and falls back to 15 if it cannot be read. It passes each
        /// of the four process names to ProcessHelper.KillProcessByName with that timeout. A true
        /// return from any of them sets the result to an empty string, and an exception skips the
        /// remaining names and stores its message.
        /// </summary>
        private void _bwKillOffice_DoWork(object sender, DoWorkEventArgs e)
        {
            int timeout = 15;
            e.Result = 0;
            try
            {
                timeout = System.Convert.ToInt32(e.Argument.ToString());
            }
            catch (Exception ex)
            {
                DebugLog("!! Unexpected error in KillStuckOfficePrograms: " + ex.Message);
            }

            try
            {
                if (ProcessHelper.KillProcessByName("winword", timeout) == true)
                    e.Result = string.Empty;

                if (ProcessHelper.KillProcessByName("powerpnt", timeout) == true)
                    e.Result = string.Empty;

                if (ProcessHelper.KillProcessByName("excel", timeout) == true)
                    e.Result = string.Empty;

                if (ProcessHelper.KillProcessByName("mspub", timeout) == true)
                    e.Result = string.Empty;
            }
            catch (Exception ex)
            {
                DebugLog("!! Error trying to kill stucks Office programs: " + ex.Message);
                e.Result = ex.Message;
            }
        }

        /// <summary>
        /// Turns a status string from NeeviaHelper.GetServiceStatus into a running flag. Only
        /// "Service not found" and "Stopped" count as not running; "Running" and any other text
        /// count as running, so the stop wait keeps polling until the status reads Stopped.
        /// </summary>
        private bool IsServiceRunning(string statusName)
        {
            switch (statusName)
            {
                case "Service not found":
                    return false;
                case "Stopped":
                    return false;
                case "Running":
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns null when EmailTo is empty or missing, otherwise the pieces between semicolons:
        /// "one;two" gives two entries, and "one;two;" gives three, the last one empty.
        /// </summary>
        private string[] GetEmailList()
        {
            string[] emailTo = null;
            string emailList = ConfigHelper.GetString("EmailTo");
            if (string.IsNullOrEmpty(emailList))
                return null;
            try
            {
                emailTo = emailList.Split(';');
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "GetEmailList");
            }
            return emailTo;
        }

        /// <summary>
        /// Reads the PATH value of the docConverterPro key under HKEY_LOCAL_MACHINE and builds the
        /// IN and ERROR folders below its DEF_FOLDERS subfolder; a PATH of X gives
        /// X\DEF_FOLDERS\IN. A missing key, a missing folder or any exception, including a missing
        /// PATH value, ends the process.
        /// </summary>
        private void GetNeeviaPath()
        {
            try
            {
                // Check that the Neevia Document Converter is installed
                RegistryKey key = Registry.LocalMachine;
                RegistryKey subKey = key.OpenSubKey(@"SOFTWARE\Neevia.Com\docConverterPro");
                if (subKey != null)
                {
                    _neeviaInFolder = Path.Combine(subKey.GetValue("PATH").ToString(), "DEF_FOLDERS", "IN");
                    DebugLog("neevia IN Folder= " + _neeviaInFolder);
                    if (Directory.Exists(_neeviaInFolder) == false)
                    {
                        ErrorLog("Unable to find the Neevia In Folder: " + _neeviaInFolder, "Fatal error: GetNeeviaPath");
                        System.Environment.Exit(0);
                    }
                    _neeviaErrorFolder = Path.Combine(subKey.GetValue("PATH").ToString(), "DEF_FOLDERS", "ERROR");
                    if (Directory.Exists(_neeviaErrorFolder) == false)
                    {
                        ErrorLog("Unable to find the Neevia Error Folder: " + _neeviaErrorFolder, "Fatal error: GetNeeviaPath");
                        System.Environment.Exit(0);
                    }
                    DebugLog("neevia Error Folder= " + _neeviaErrorFolder);
                }
                else
                {
                    ErrorLog("The Neevia Document Converter needs to be installed before the PDF Converter is run", "GetNeeviaPath");
                    System.Environment.Exit(0);
                }
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "GetNeeviaPath");
                System.Environment.Exit(0);
            }

        }

        /// <summary>
        /// Stops DCStart if it is running and waits for it to stop. While it is down, it clears the
        /// Neevia folders and the node's conversion folder, then starts it again and waits up to
        /// about 3 minutes for it to run. It returns false with a message if the service is
        /// missing, the conversion folder cannot be cleared, the start times out or anything
        /// throws; failures to stop or to clear the Neevia folders are only logged.
        /// </summary>
        private bool RestartNeeviaService(string callingProcedure, out string error)
        {
            var count = 0;
            DebugLog("RestartNeeviaService called by " + callingProcedure);

            count = 1;
            try
            {
                string status = NeeviaHelper.GetServiceStatus("DCStart");
                if (status == "Service not found")
                {
                    ErrorLog("!!! Service DCStart not found", "RestartNeeviaService");
                    error = "Service DCStart not found";
                    return false;
                }

                count = 2;
                _dcStartServiceRunning = IsServiceRunning(status);
                int countwait = 0;
                if (_dcStartServiceRunning)
                {

                    count = 3;
                    DebugLog("Stopping service DCStart");
                    NeeviaHelper.StopService("DCStart");
                    // The status string is not read again after StopService. So when the service
                    // was running, the loop below always polls at least once, sleeping 1 second
                    // per pass and giving up after 31 passes.
                    _dcStartServiceRunning = IsServiceRunning(status);
                    while (_dcStartServiceRunning)
                    {
                        Thread.Sleep(1000);
                        countwait = countwait + 1;
                        status = NeeviaHelper.GetServiceStatus("DCStart");
                        _dcStartServiceRunning = IsServiceRunning(status);
                        if (countwait > 30) // break after 30 seconds
                            break;

                        DebugLog(countwait + " Waiting for the service DCStart to stop...");
                    }
                    if (_dcStartServiceRunning)
                    {
                        ErrorLog("!!! Unable to stop Service DCStart after 30 seconds", "RestartNeeviaService");
                    }
                }

                // make sure the Neevia folders are clear
                int countClear = 0;
                // ClearNeevaFolders is retried once a second, and the loop breaks after the 11th
                // failed retry. The call after the loop is one more attempt, and its failure is
                // logged without stopping the restart.
                while (NeeviaHelper.ClearNeevaFolders(_neeviaInFolder) == false)
                {
                    countClear++;
                    DebugLog("Attempting to clear the Neevia folders. Retry: " + countClear);
                    Thread.Sleep(1000);
                    if (countClear > 10)
                        break;
                }
                if (NeeviaHelper.ClearNeevaFolders(_neeviaInFolder) == false)
                {
                    ErrorLog("!!! Unable to clear Neevia folders", "RestartNeeviaService");
                }

                DebugLog("Clearing conversion folder");
                if (ClearConversionFolder() == false)
                {
                    ErrorLog("!!! Unable to clear the conversions folder", "RestartNeeviaService");
                    error = "Unable to clear the conversions folder";
                    return false;
                }

                DebugLog("Starting service DCStart");
                // After StartService the wait polls once a second and breaks when countwait
                // reaches 181, so the last status is read about 181 seconds after starting.
                NeeviaHelper.StartService("DCStart");
                status = NeeviaHelper.GetServiceStatus("DCStart");
                _dcStartServiceRunning = IsServiceRunning(status);
                countwait = 0;
                while (_dcStartServiceRunning == false)
                {
                    Thread.Sleep(1000);
                    countwait = countwait + 1;
                    status = NeeviaHelper.GetServiceStatus("DCStart");
                    _dcStartServiceRunning = IsServiceRunning(status);
                    if (countwait > 180) // 3 minutes
                        break;

                    DebugLog(countwait + " Waiting for the service DCStart to start...");
                }
                if (_dcStartServiceRunning == false)
                {
                    ErrorLog("!!! Unable to start Service DCStart after 3 minutes", "RestartNeeviaService");
                    error = "Unable to start Service DCStart after 3 minutes";
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + count + ": " + ex.Message, "RestartNeeviaService");
                error = ex.Message;
                return false;
            }
            error = string.Empty;
            return true;
        }

        /// <summary>
        /// Used after startup and whenever a job is dropped. It removes every job row allocated to
        /// this converter, then asks DatabaseHelper.InitialiseConverter to mark the row Ready. A
        /// failed delete is only logged, and the return value reflects only the initialise step.
        /// </summary>
        private bool SetToReady()
        {
            // Delete any jobs that are allocated to this PDF Converter
            // If this function is called then there is a problem, which is usually the UI killed the Converter
            DebugLog("SetToReady - Deleting all the jobs allocalted to this PDF Converter");
            bool result = DatabaseHelper.DeleteAllJobs(dbContext, _PdfConverterId);
            if (result)
                DebugLog("All jobs deleted OK");
            else
                ErrorLog("Error deleting all jobs allocated to this PDF Converter ID: " + _PdfConverterId, "SetToComplete");


            DebugLog("Setting the converter Ready, Online and not Busy. Clearing the Start Time and Service Start count");
            if (DatabaseHelper.InitialiseConverter(dbContext, _PdfConverterId))
            {
                DebugLog("PDF Converter ready");
                DebugLog("*");
                DebugLog("");
                return true;
            }
            else
            {
                ErrorLog("Unable to set the converter online", "SetToReady");
                return false;
            }
        }

        /// <summary>
        /// Ends a job. It marks the converter Complete, then polls once a second until
        /// DatabaseHelper.ConverterSetToReady reports the row back at Ready. After 60 failed polls
        /// it sends mail, takes the converter offline and stops waiting. In both cases every job
        /// for this converter is deleted afterwards, and only the closing log line differs.
        /// </summary>
        private void SetToComplete()
        {
            DebugLog("Setting the converter status to Complete, not busy, online and clearing Start Time");
            bool shutdown = false;
            if (DatabaseHelper.SetConverterToComplete(_PdfConverterId, dbContext))
            {
                DebugLog("PDF Converter set to status Complete");
            }
            else
            {
                ErrorLog("!!! Unable to set the PDF Converter status to Complete", "SetToComplete");
            }

            int waitCount = 0;
            while (DatabaseHelper.ConverterSetToReady(_PdfConverterId, dbContext) == false)
            {
                waitCount++;
                DebugLog(waitCount + " Waiting for the PDF Scheduler to set the status to Ready");
                Thread.Sleep(1000);
                // wait up to a min 60 seconds for the service to respond
                // if this doesn't work, shut down the PDF Converter
                if (waitCount > 59)
                {
                    ErrorLog("The PDF Scheduler has not responded within 60 seconds", "SetToComplete");
                    if (_emailErrors)
                        SendEmail("Critical error on the Skyline website " + _skylineInstance.SkylineUrl, "The PDF Scheduler Service has not reset the status of the PDF Converter on '" +
                           _pcName + "' after 60 seconds. The PDF Scheduler service may have stopped. The Upload function will no longer work on the Skyline website " +
                           _skylineInstance.SkylineUrl + " until this problem is cleared");

                    // The 60th failed poll leads here, so the wait sleeps at most 60 seconds
                    // before the converter is taken offline.
                    TakeOffine();

                    shutdown = true;
                    break;


                }
            }

            // make sure any jobs are removed
            DebugLog("SetToComplete - Deleting all the jobs allocalted to this PDF Converter");
            bool result = DatabaseHelper.DeleteAllJobs(dbContext, _PdfConverterId);
            if (result)
                DebugLog("All jobs deleted OK");
            else
                ErrorLog("Error deleting all jobs allocated to this PDF Converter ID: " + _PdfConverterId, "SetToComplete");

            if (!shutdown)
            {
                DebugLog("PDF Converter status set to Ready and Online");
                DebugLog("*");
                DebugLog("");
            }
            else
            {
                ErrorLog("!!! The PDF Converter has been taken offline", "SetToComplete");
            }
        }

        /// <summary>
        /// Marks this converter offline and drops the current job. It deletes the job's row,
        /// reports the job to its site as error, clears the conversion folder and sends an offline
        /// notice through SendEmailNow. It ends the process instead when _connectionString is still
        /// null during early startup, or when the offline update fails.
        /// </summary>
        private void TakeOffine()
        {
            DebugLog("Taking the PDF Converter offline");
            if (_connectionString == null)
                Environment.Exit(0); // if _connectString == null then the service has just been started and the PC is not added to the Conveters table

            if (DatabaseHelper.SetConverterOffline(dbContext, _PdfConverterId))
            {
                DebugLog("PDF Converter set offline");
            }
            else
            {
                ErrorLog("!! Unable to set the PDF Converter offline. Shutting down", "TakeOffine");
                Environment.Exit(0);
            }
            DebugLog("Setting the document status to Error");
            // The job is only cleaned up when one has been loaded with a non-empty Guid, and the
            // error report is sent to the site only after its row is deleted.
            if (_job != null && _job.Guid != Guid.Empty)
            {
                // remove the job so it does not get picked up when the PDF Converter goes back online
                DebugLog("Trying to remove my job ID " + _job.Guid);
                // The row is deleted by JobId, while the site report and the log lines use the
                // job's Guid property.
                if (DatabaseHelper.DeleteJob(dbContext, _job.JobId) == false)
                {
                    ErrorLog("Unable to delete the job: " + _job.Guid, "TakeOffine");
                }
                else
                {
                    DebugLog("Job Deleted OK. Setting the document status to Error");
                    _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "error");
                }
            }

            DebugLog("Clearing the PDF Convertion folders");
            try
            {
                if (ClearConversionFolder())
                    DebugLog("Conversion Folder cleared OK");
                else
                    ErrorLog("Unable to clear the Conversion Folder", "TakeOffine");
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error Clearing the PDF Convertion folders: " + ex.Message, "TakeOffine");
            }
            DebugLog("!! Skyline PDF converter has been taken offline at " + System.DateTime.Now + "  on PC '" + _pcName + "'");
            SendEmailNow("Skyline PDF converter has been taken offline at " + System.DateTime.Now + "  on PC '" + _pcName + "'");
        }

        /// <summary>
        /// Sends one message per EmailTo recipient through EmailHelper.SendMessageNow, with the
        /// company name in the subject. It does nothing when error mail is off or no recipients are
        /// set. Unlike SendEmail, it does not check the company name, the SMTP address or the
        /// sender.
        /// </summary>
        private void SendEmailNow(string message)
        {
            if (_emailErrors == false)
                return;

            if (_emailTo == null)
                return;

            foreach (string email in _emailTo)
            {
                EmailHelper.SendMessageNow(_smtpAddress, _smtpUsername, _smtpPassword, email, _emailFrom, "Skyline PDF Converter at: " + _companyName, message);
            }
        }

        /// <summary>
        /// Empties the node's working folder, creating it first if it is missing. It returns false
        /// when Path is null, when the folder cannot be created, or at the first file that cannot
        /// be deleted, which leaves the remaining files in place. An empty or newly created folder
        /// returns true, and subfolders are never touched.
        /// </summary>
        private bool ClearConversionFolder()
        {
            try
            {
                if (_node.Path == null)
                {
                    DebugLog("_node.Path == null");
                    return false;
                }
            }
            catch (Exception ex)
            {
                DebugLog("!! _node.Path is not set. Error message: " + ex.Message);
                return false;
            }

            try
            {
                if (Directory.Exists(_node.Path) == false)
                {
                    DebugLog("Directory not found: " + _node.Path);
                    // see if it needs to be created
                    DebugLog("Trying to create the directory " + _node.Path);
                    Directory.CreateDirectory(_node.Path);
                    if (Directory.Exists(_node.Path) == false)
                    {
                        ErrorLog("Error trying to create directory: " + _node.Path, "ClearConversionFolder");
                        return false;
                    }
                }
                var di = new DirectoryInfo(_node.Path);
                if (di.GetFiles().Any())
                    DebugLog("Attempting to delete documents in " + _node.Path);

                // GetFiles is called again for the loop, so a file that appears after the
                // emptiness check above is still deleted.
                foreach (FileInfo file in di.GetFiles())
                {
                    try
                    {
                        DebugLog("Deleting file: " + file.FullName);
                        File.Delete(file.FullName);
                    }
                    catch (Exception ex)
                    {
                        var trace = new StackTrace(ex, true);
                        int line = trace.GetFrame(0).GetFileLineNumber();
                        ErrorLog("Unexpected Error at line " + line + " deleting " + file.FullName + " from " + _node.Path + ": " + ex.Message, "ClearConversionFolder");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "ClearConversionFolder");
            }
            return false;
        }

        /// <summary>
        /// Deletes every file directly inside folderPath and returns false at the first failure. It
        /// has no outer try, so a missing or unreadable folder throws to the caller; Continue
        /// checks that the folder exists before calling it.
        /// </summary>
        private bool ClearFolder(string folderPath)
        {
            DebugLog("Looking for documents in the folder " + folderPath);
            bool docsFound = false;
            var di = new DirectoryInfo(folderPath);
            if (di.GetFiles().Any())
                DebugLog("Attempting to delete documents");
            foreach (FileInfo file in di.GetFiles())
            {
                docsFound = true;
                try
                {
                    DebugLog("Deleting file: " + file.FullName);
                    File.Delete(file.FullName);
                }
                catch (Exception ex)
                {
                    var trace = new StackTrace(ex, true);
                    int line = trace.GetFrame(0).GetFileLineNumber();
                    ErrorLog("Unexpected Error at line " + line + " deleting " + file.FullName + " :" + ex.Message, "ClearFolder");
                    return false;
                }
            }
            if (docsFound == false)
                DebugLog("No files found in the folder " + folderPath);

            return true;
        }

        /// <summary>
        /// Claims and processes at most one job per tick. The timer stays stopped for the whole
        /// tick, including the conversion in HandleConversion, which can take minutes, and it is
        /// restarted at the end whatever happened, so ticks never overlap. When GetJob finds a job,
        /// the tick records the converter start time, loads the job's site, empties the working
        /// folder and runs the conversion.
        /// </summary>
        private void TimerTick(object sender, EventArgs e)
        {
            _timer.Stop();
            // Look for a document to convert
            int count = 0;
            try
            {
                count = 1;
                _job = DatabaseHelper.GetJob(dbContext, _PdfConverterId);
                count = 2;
                if (_job != null && _job.JobId != Guid.Empty)
                {
                    DebugLog("Found JobID " + _job.JobId);
                    // The start time has to be stored before HandleConversion runs: the watchdog
                    // times the job from it, and with none stored it only checks the online flag.
                    if (DatabaseHelper.SetConverterStartTime(dbContext, _PdfConverterId))
                    {
                        DateTime? startTime = DatabaseHelper.GetConverterStartTime(dbContext, _PdfConverterId);
                        if (startTime != null)
                        {
                            DebugLog("PDF Converter Start Time set to " + startTime);
                        }
                        else
                        {
                            ErrorLog("PDF Converter Start Time not set", "TimerTick");
                        }
                    }
                    else
                        DebugLog("! Unable to set PDF Converter " + _PdfConverterId + " Start Time");

                    count = 3;
                    _skylineInstance = DatabaseHelper.GetSkylinInstanceFromJob(dbContext, _job);
                    count = 4;
                    // A failure to clear the folder is logged, but the job still goes ahead.
                    if (ClearConversionFolder() == false)
                    {
                        ErrorLog("Unable to clear the local PDF Converter folder", "TimerTick");
                    }
                    count = 5;
                    _startTime = DateTime.Now;

                    DebugLog("Calling the PDF Conversion");
                    count = 6;
                    HandleConversion();
                }
            }
            catch (Exception ex)
            {
                // An exception only logs the stage reached; nothing here resets the job or the
                // converter.
                ErrorLog("Unexpected Error at stage " + count + ": " + ex.Message, "TimerTick");
            }
            _timer.Start();
        }

        /// <summary>
        /// Processes the job in _job for the site in _skylineInstance. It checks that the job is
        /// still assigned here and is not the one just finished, waits for the upload, moves it
        /// into the node folder, creates the job's document folder and converts by extension. It
        /// then reports the outcome, clears the node folder, writes a ConversionHistory row and
        /// calls SetToComplete. Early failures report error, delete the job and reset Neevia, then
        /// call SetToComplete and return without writing history.
        /// </summary>
        private void HandleConversion()
        {
            DebugLog("HandleConversion - Setting URL to http://" + _skylineInstance.SkylineUrl + "/External/External.asmx");
            _proxy = new External();
            _proxy.Url = "http://" + _skylineInstance.SkylineUrl + "/External/External.asmx";

            int count = 0;
            try
            {
                // Make sure that the job is still assigned to me
                Guid assignedPdfConverter = DatabaseHelper.GetAssignedPdfConverter(dbContext, _job.Guid);
                // If another converter owns the job now, this one clears its own allocations and
                // returns to Ready without reporting anything for the document.
                if (assignedPdfConverter != _PdfConverterId)
                {
                    ErrorLog("The job ID: " + _job.Guid + " is no longer assigned to this PDF converter. Ignoring it", "HandleConversion");
                    SetToReady();
                    return;
                }

                // Check that this document has not already been converted
                if (_lastDocumentId != Guid.Empty)
                {
                    // Only back-to-back repeats are caught: a Guid equal to _lastDocumentId is
                    // skipped, but a job last seen two jobs ago is processed again.
                    if (_job.Guid == _lastDocumentId)
                    {
                        DebugLog("The document ID " + _lastDocumentId + " has already been converted.");
                        SetToReady();
                        return;
                    }
                }

                string fileName = _job.Filename;
                string uploadFolder = _skylineInstance.UploadFolder;
                // The upload is expected at UploadFolder plus the job's Filename, and it keeps
                // that name when moved into the node folder.
                string localFileName = Path.Combine(uploadFolder, fileName);
                DebugLog("HandleConversion - Looking for file: '" + localFileName + "'");
                // Wait until the document is uploaded to the server
                while (IsFileReady(localFileName, count) == false)
                {
                    // IsFileReady receives the attempt number only for its log lines. The wait
                    // sleeps 1 second per failed check and gives up when count reaches 11, about
                    // 11 seconds after the first check.
                    count++;
                    Thread.Sleep(1000);
                    if (count > 10)
                    {
                        ErrorLog("Uploaded file was still not found after 10 seconds: " + localFileName, "HandleConversion");
                        ErrorLog("Setting the document status to Error", "HandleConversion");
                        _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "error");
                        DeleteJobAndResetConverter();
                        SetToComplete();
                        return;
                    }
                }
                DebugLog("HandleConversion - Found source file after " + count + " seconds : '" + localFileName + "'");

                // Copy the local file to the PDF Converter folder
                string destFileName = Path.Combine(_node.Path, _job.Filename);
                DebugLog("HandleConversion - Moving file '" + localFileName + "' to '" + destFileName + "'");
                // File.Move takes the file out of the upload folder. From here on, the node folder
                // holds the only copy, and ClearConversionFolder deletes it at the end of the job.
                File.Move(localFileName, destFileName);

                // Wait for up to 30 seconds for the document to copy
                count = 0;
                // File.Move has already returned, so this wait normally passes at once; otherwise
                // it polls once a second and fails after 31 seconds.
                while (File.Exists(destFileName) == false)
                {
                    count++;
                    Thread.Sleep(1000);
                    if (count > 30)
                    {
                        ErrorLog("Unable to find destination file: " + destFileName, "HandleConversion");
                        ErrorLog("Setting the document status to Error", "HandleConversion");
                        _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "error");
                        DeleteJobAndResetConverter();
                        SetToComplete();
                        return;
                    }
                }
                DebugLog("HandleConversion - Found destination file after " + count + " seconds : '" + destFileName + "'");
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "HandleConversion");
                ErrorLog("Setting the document status to Error", "HandleConversion");
                _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "error");
                DeleteJobAndResetConverter();
                SetToComplete();
                return;
            }
            bool success = false;

            // Create the local document folder
            DebugLog("HandleConversion - Creating document folder: " + Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString()));
            // CreateDocumentFolder creates DocumentsFolder\<job Guid> on the site, and every
            // converted file is later copied into that folder.
            if (CreateDocumentFolder() == false)
            {
                ErrorLog("Unable to create document folder: " + Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString()), "HandleConversion");
                ErrorLog("Setting the document status to Error", "HandleConversion");
                _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "error");
                DeleteJobAndResetConverter();
                SetToComplete();
                return;
            }

            DebugLog("HandleConversion - File extention: " + _job.FileExtn);
            // The extension is compared in lower case, so .ZIP and .Pdf take the zip and PDF
            // paths. Any other extension, including an empty one, goes through the full PDF
            // conversion.
            switch (_job.FileExtn.ToLower())
            {
                case ".zip":
                    success = HandleZip();
                    break;
                case ".pdf":
                    DebugLog("HandleConversion - PDF Converter set to create thumbnail of first page only");
                    success = HandlePdf();
                    break;
                default:
                    success = ConvertDocumentToPdf();
                    break;
            }
            if (success)
            {
                // File size and page count are read from the node folder at this point, which is
                // why ClearConversionFolder runs only after this report. A zip job reports the
                // zip's size, and a page count of 0 unless a PDF is also present.
                _proxy.DocumentStatusChange(_job.Guid, GetFileSize(), GetPageCount(), _job.FileExtn, "complete"); // get PDF filesize and page count
                DebugLog("HandleConversion - PDF Convertion completed OK");
            }
            else
            {
                _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "error");
                DebugLog("Error converting document " + _job.Filename + " to PDF on PC " + _pcName + " at URL " + _skylineInstance.SkylineUrl);
                // After a failure the job row is not deleted here. ResetConverter kills Office and
                // restarts Neevia, and the SetToComplete call at the end deletes every job for
                // this converter.
                ResetConverter();
            }
            DebugLog("HandleConversion - Clearing the PDF Conversion folder");

            // Clear the local PDF converter folder
            if (ClearConversionFolder())
                DebugLog("HandleConversion - PDF Conversion folder cleared OK");
            else
                ErrorLog("Unable to clear the PDF Conversion folder", "HandleConversion");

            // The Guid is recorded after both success and failure, so the same job is not
            // converted again if it is handed out straight away.
            _lastDocumentId = _job.Guid;

            // Add the job to the converter history
            DebugLog("Adding the job to the History table");
            using (EntitiesModel dbContext = new EntitiesModel(_connectionString))
            {
                Guid errStatusId = DatabaseHelper.GetStatusId("Error", dbContext);
                Guid completeStatusId = DatabaseHelper.GetStatusId("Complete", dbContext);
                DateTime endTime = DateTime.Now;
                // TotalTime is stored in seconds, including fractions: a job started at 10:00:00
                // that ends at 10:01:30.5 records 90.5.
                TimeSpan TotalTime = endTime - _startTime;

                var newItem = new ConversionHistory
                {
                    DocumentId = _job.Filename,
                    OriginalFilename = _job.OriginalFilename,
                    SkylineInstanceId = _skylineInstance.SkylineInstanceId,
                    PdfConverterId = _node.PdfConverterId,
                    StatusId = success ? completeStatusId : errStatusId,
                    StartTime = _startTime,
                    EndTime = endTime,
                    TotalTime = TotalTime.TotalSeconds
                };
                DatabaseHelper.SaveObjectToDb(dbContext, newItem);
            }

            // On this path SetToComplete runs after failed conversions too, so the converter
            // always passes through Complete before returning to Ready.
            SetToComplete();
        }

        /// <summary>
        /// Returns the machine to a clean state after a failed conversion without touching the job
        /// row. It kills Office processes, restarts DCStart, which also clears the Neevia and
        /// conversion folders, and then clears the conversion folder again. Failures are logged and
        /// never returned.
        /// </summary>
        private void ResetConverter()
        {
            DebugLog("ResetConverter - Killing Office instances");
            string error;
            if (KillOfficeProgramsNow(out error) == false)
            {
                ErrorLog("!!! Error trying to shut down Office program in function ResetConverter: " + error, "ResetConverter");
            }
            // Restart the Neevia service to unlock the DLLs
            DebugLog("ResetConverter - Stopping service DCStart, clearing the Neevia folders and restarting DCStart");
            string error1 = string.Empty;
            if (RestartNeeviaService("HandleConversion", out error1) == false)
            {
                ErrorLog("!!! Error resetting the Neevia Service: " + error1, "ResetConverter");
            }
            // Clean out the conversion folder
            DebugLog("ResetConverter - Clearing Convertsion folder");
            ClearConversionFolder();
        }

        /// <summary>
        /// Same steps as ResetConverter, preceded by deleting the current job's row by JobId. Its
        /// log lines carry the ResetConverter and HandleConversion names.
        /// </summary>
        private void DeleteJobAndResetConverter()
        {
            DatabaseHelper.DeleteJob(dbContext, _job.JobId);

            DebugLog("ResetConverter - Killing Office instances");
            string error;
            if (KillOfficeProgramsNow(out error) == false)
            {
                ErrorLog("!!! Error trying to shut down Office program in function ResetConverter: " + error, "ResetConverter");
            }
            // Restart the Neevia service to unlock the DLLs
            DebugLog("ResetConverter - Stopping service DCStart, clearing the Neevia folders and restarting DCStart");
            string error1 = string.Empty;
            if (RestartNeeviaService("HandleConversion", out error1) == false)
            {
                ErrorLog("!!! Error resetting the Neevia Service: " + error1, "ResetConverter");
            }
            // Clean out the conversion folder
            DebugLog("ResetConverter - Clearing Convertsion folder");
            ClearConversionFolder();
        }

        /// <summary>
        /// Returns the size in bytes of &lt;job Guid&gt;.zip in the node folder if it exists,
        /// otherwise of &lt;job Guid&gt;.pdf, otherwise 0. A file of 2 GiB or more overflows
        /// Convert.ToInt32, and the catch turns that into 0.
        /// </summary>
        public int GetFileSize()
        {
            try
            {
                FileInfo fileInfo = null;
                if (File.Exists(Path.Combine(_node.Path, _job.Guid + ".pdf")))
                    fileInfo = new FileInfo(Path.Combine(_node.Path, _job.Guid + ".pdf"));
                if (File.Exists(Path.Combine(_node.Path, _job.Guid + ".zip")))
                    fileInfo = new FileInfo(Path.Combine(_node.Path, _job.Guid + ".zip"));

                if (fileInfo != null)
                    return Convert.ToInt32(fileInfo.Length);

                DebugLog("! GetFileSize: Unable to get the file size of " + _node.Path + "\\" + _job.Guid);
                return 0;
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "GetFileSize");
                return 0;
            }
        }

        /// <summary>
        /// Returns true only when the trimmed path exists, can be opened with no sharing and is not
        /// empty. Opening with FileShare.None fails while another process still has the file open,
        /// and a zero-length file also returns false, so a freshly created file keeps the wait
        /// going.
        /// </summary>
        public bool IsFileReady(String sFilename, int count)
        {
            string sFilenameTrimmed = sFilename.Trim();
            if (!File.Exists(sFilenameTrimmed))
            {
                DebugLog(count + " Waiting for file: " + sFilenameTrimmed);
                return false;
            }
            else
            {
                DebugLog(count + " Checking if the file is locked: " + sFilenameTrimmed);
                try
                {
                    // If we can open the file, it's probably not locked by another process
                    using (FileStream inputStream = File.Open(sFilenameTrimmed, FileMode.Open, FileAccess.Read, FileShare.None))
                    {
                        return inputStream.Length > 0;
                    }
                }
                catch (Exception)
                {
                    DebugLog(count + " Error checking file: " + sFilenameTrimmed);
                    return false;
                }
            }
        }

        /// <summary>
        /// Path for uploaded PDFs, which only need a thumbnail. It reports the size and page count
        /// with the thumbnails status, sets the converter row to Creating Thumbnails, renders the
        /// preview and copies the PDF and thumbnail to the site. Each stage has its own catch, and
        /// any failure returns false so HandleConversion reports error.
        /// </summary>
        private bool HandlePdf()
        {
            int count = 0;
            var fileSize = GetFileSize();
            int pageCount = GetPageCount();

            count = 1;
            try
            {
                _proxy.DocumentStatusChange(_job.Guid, fileSize, pageCount, _job.FileExtn, "thumbnails");
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + count + ": " + ex.Message, "HandlePdf");
                return false;
            }

            count = 2;
            try
            {
                _node.StatusId = DatabaseHelper.GetStatusId("Creating Thumbnails", dbContext);
                DatabaseHelper.UpdatePdfConverterStatus(dbContext, _node);
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + count + ": " + ex.Message, "HandlePdf");
                return false;
            }

            count = 3;
            try
            {
                if (CreateSinglePagePreview() == false)
                    return false;

                count = 4;
                return CopyFilesToServer();
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + count + ": " + ex.Message, "HandlePdf");
                return false;
            }
        }

        /// <summary>
        /// Creates DocumentsFolder\&lt;job Guid&gt; if it is absent. An existing folder counts as
        /// success, so HandleZip and CreatePdf can call it again after HandleConversion has.
        /// </summary>
        private bool CreateDocumentFolder()
        {
            // Create a document folder on the server
            if (Directory.Exists(Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString())) == false)
            {
                try
                {
                    Directory.CreateDirectory(Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString()));
                }
                catch (Exception ex)
                {
                    var trace = new StackTrace(ex, true);
                    int line = trace.GetFrame(0).GetFileLineNumber();
                    ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "CreateDocumentFolder");
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Zip uploads are copied without conversion: CopyFilesToServer finds no &lt;job
        /// Guid&gt;.pdf, falls back to &lt;job Guid&gt;.zip, and copies a 00001.jpg thumbnail only
        /// if one exists.
        /// </summary>
        private bool HandleZip()
        {
            // Move the ZIP (and PDF) files to the server
            // Create a document folder on the server (if it does not exist)
            try
            {
                if (CreateDocumentFolder() == false)
                {
                    DebugLog("!! Error in HandleZip. Unable to create document folder");
                    return false;
                }
                return CopyFilesToServer();
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "HandleZip");
                return false;
            }
        }
        /// <summary>
        /// Returns CreateSinglePagePreview's result unchanged; ConvertDocumentToPdf calls this for
        /// its second step.
        /// </summary>
        private bool CreateSinglePagePdf()
        {
            return CreateSinglePagePreview();
        }

        /// <summary>
        /// Converts the document in the node folder to PDF with a Neevia docConverter created from
        /// its COM class id. It sets the parser timeout to _neeviaTimeout in seconds, then submits
        /// the file with the node folder as output and the site's errors folder for failures. It
        /// polls checkStatusEx once a second until the status leaves InProgress or the wait passes
        /// the same limit. On success the source document is deleted from the node folder.
        /// </summary>
        public bool CreatePdf()
        {
            // Set up Neevia docConverter object, setup the input and output file spec and Output Format
            int section = 0;
            try
            {
                section = 1;
                DebugLog("Setting up Neevia Converter");
                // For some reason the Neevia docconverter object does not seem to be able to do this in VB.NET or C# using an object declaration. Have to use this syntax instead
                Neevia.docConverter docConverter = (Neevia.docConverter)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("01DFEFEE-D2DA-4F55-AA57-746A3DFB3151")));

                // The parameter is passed in minutes, and the Neevia Converter works in seconds
                int converterTimeout = _neeviaTimeout * 60;
                DebugLog("Neevia Timeout in seconds: " + converterTimeout);
                // Example: the default 7 minutes gives a ParserTimeout of 420 seconds, the same
                // limit the polling loop below enforces.
                docConverter.setParserParameter("PSPDF", "ParserTimeout", converterTimeout.ToString());

                section = 2;
                // Create the local document folder - it should already be created
                if (Directory.Exists(Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString())) == false)
                {
                    var localFolder = Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString());
                    DebugLog("! Creating document folder: " + localFolder);
                    Directory.CreateDirectory(localFolder);
                }

                section = 3;
                docConverter.setParameter("DocumentOutputFormat", "PDF");

                section = 4;
                string localFileName = Path.Combine(_node.Path, _job.Filename);
                DebugLog("Submitting document to Neevia PDF Converter: " + localFileName);
                Stopwatch stopWatch = Stopwatch.StartNew();

                // Convert the document, start with the Neevia conversion timeout
                int docConverterStatus;

                section = 5;
                // A non-zero return means the file was not accepted, and the method fails at once
                // without polling.
                docConverterStatus = docConverter.submitFileEx(localFileName, _node.Path, _skylineInstance.ErrorsFolder, _node.Path);

                section = 6;
                if (docConverterStatus != DocConverterReturnStatus.DocConverter_OK)
                {
                    ErrorLog("PDF Converter could not be initialised", "CreatePdf");
                    docConverter = null;
                    return false;
                }

                // Wait for the conversion to complete/fail or time out

                section = 7;
                // initialise the status to InProgress
                docConverterStatus = DocConverterReturnStatus.DocConverter_InProgress;
                int secondsWaited = 0;
                DebugLog("Waiting for the PDF Conversion to complete: " + localFileName);
                // checkStatusEx is read before any sleep, so a conversion that has already
                // finished is seen on the first pass. DoEvents pumps pending messages between
                // polls.
                while (docConverterStatus == DocConverterReturnStatus.DocConverter_InProgress)
                {
                    docConverterStatus = docConverter.checkStatusEx(localFileName, _node.Path, _skylineInstance.ErrorsFolder);
                    Application.DoEvents();
                    // still running, sleep for another second
                    if (docConverterStatus == DocConverterReturnStatus.DocConverter_InProgress)
                    {
                        docConverter.doSleep(1000);
                        secondsWaited = secondsWaited + 1;
                        // The counter is bumped once per doSleep(1000). With a 7 minute Neevia
                        // timeout the loop gives up after 420 seconds and reports "waiting:60",
                        // "waiting:120" and so on to the site.
                        if (secondsWaited % 60 == 0) // every 60 seconds
                        {
                            DebugLog("Still waiting after " + secondsWaited + " seconds");
                            _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "waiting:" + secondsWaited);
                        }
                    }
                    // see if it's timed out
                    if (secondsWaited > converterTimeout)
                    {
                        // Setting GeneralFailed both ends the loop and makes the check after it
                        // return false.
                        ErrorLog("PDF Conversion timed out", "CreatePdf");
                        docConverterStatus = DocConverterReturnStatus.DocConverter_GeneralFailed;
                        docConverter = null;
                    }
                }
                section = 8;
                if (docConverterStatus == DocConverterReturnStatus.DocConverter_GeneralFailed)
                {
                    docConverter = null;
                    return false;
                }
                section = 9;
                // Only OK reaches the success branch. GeneralFailed has already returned above,
                // and any other final status returns false in the else.
                if (docConverterStatus == DocConverterReturnStatus.DocConverter_OK)
                {
                    stopWatch.Stop();

                    DebugLog("Time taken for PDF conversion: " + stopWatch.Elapsed.ToString(@"hh\:mm\:ss\:fff"));
                    try
                    {
                        // A failure to delete the source is logged, but the conversion still
                        // counts as a success.
                        File.Delete(Path.Combine(_node.Path, _job.Filename));
                    }
                    catch (Exception ex)
                    {
                        var trace = new StackTrace(ex, true);
                        int line = trace.GetFrame(0).GetFileLineNumber();
                        ErrorLog("Unexpected error at line " + line + ": " + ex.Message, "CreatePdf");
                    }
                }
                else
                {
                    docConverter = null;
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + section + ": " + ex.Message, "CreatePdf");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Counts the pages of &lt;job Guid&gt;.pdf in the node folder. It returns 0 when that file
        /// does not exist, -1 when Common.GetPdfPageCount throws, and otherwise that call's result,
        /// which callers pass straight to DocumentStatusChange.
        /// </summary>
        public int GetPageCount()
        {
            var inFile = Path.Combine(_node.Path, _job.Guid + ".pdf");
            if (!File.Exists(inFile))
                return 0;

            int docPageCount = -1;

            // Get PDF page count
            try
            {
                docPageCount = Common.Common.GetPdfPageCount(inFile);
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "GetPageCount");
            }

            return docPageCount;
        }

        /// <summary>
        /// Produces the small first-page thumbnail 00001.jpg in the node folder from &lt;job
        /// Guid&gt;.pdf. It checks the job, reports the thumbnails status, sets the converter row
        /// to Creating Thumbnails, waits for the PDF, resets its attributes, renders page 1 with
        /// Render and resizes with ImageHelper. Exceptions in rendering or resizing are only
        /// logged, and the final wait for 00001.jpg decides the result.
        /// </summary>
        public bool CreateSinglePagePreview()
        {
            int section = 0;

            try
            {
                section = 1;
                // The job, its Guid and its FileExtn are all checked before anything is reported,
                // since the status call and every path below depend on them.
                if (_job == null)
                {
                    ErrorLog("Unable to extract the first page from the PDF: _job == null", "CreateSinglePagePreview");
                    return false;
                }
                if (_job.Guid == Guid.Empty)
                {
                    ErrorLog("Unable to extract the first page from the PDF: the job GUID is empty", "_job.FileExtn");
                    return false;
                }

                if (string.IsNullOrWhiteSpace(_job.FileExtn))
                {
                    ErrorLog("Unable to extract the first page from the PDF: the job filename is empty", "_job.FileExtn");
                    return false;
                }

                section = 2;
                // Set the Thumbnail status
                _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "thumbnails");

                // Set the PDF Converter status
                section = 3;
                _node.StatusId = DatabaseHelper.GetStatusId("Creating Thumbnails", dbContext);
                DatabaseHelper.UpdatePdfConverterStatus(dbContext, _node);

                // Wait for the PDF to be saved on serevr
                section = 4;
                string pdfFileName = _job.Guid.ToString() + ".pdf";
                var localFile = Path.Combine(_node.Path, pdfFileName);
                var count = 0;
                // Waits in 500 ms steps and fails on the 101st step, about 50 seconds after it
                // started.
                while (File.Exists(localFile) == false)
                {
                    Thread.Sleep(500);
                    count = count + 1;
                    if (count > 100)
                    {
                        ErrorLog("Unable to find file " + localFile + " in section " + section, "CreateSinglePagePreview");
                        return false;
                    }
                }

                // If we have a hidden PDF - which can happen when live editing - set its attributes to normal
                section = 5;
                try
                {
                    // FileAttributes.Normal clears every attribute, including Hidden and ReadOnly,
                    // before the PDF is rendered and copied. If this fails, the preview fails.
                    File.SetAttributes(localFile, FileAttributes.Normal);
                }
                catch (Exception ex)
                {
                    ErrorLog("Unexpected Error setting file attributes in section " + section + ": " + ex.Message, "CreateSinglePagePreview");
                    return false;
                }



                // Render the 1st page of the PDF an an image using MuPDF
                // https://www.mupdf.com/
                section = 6;
                try
                {
                    Render pdf = new Render();
                    // RenderPdfToImages receives the PDF, the node folder as output and the values
                    // 1 and 72; a false return fails the preview at once.
                    if (pdf.RenderPdfToImages(localFile, _node.Path, 1, 72) == false)
                    {
                        ErrorLog("Error creating preview image for file " + localFile, "CreateSinglePagePreview");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("Unexpected Error setting file attributes in section " + section + ": " + ex.Message, "CreateSinglePagePreview");
                }

                // Resize the rendered image into the small thumbnail
                section = 8;
                try
                {
                    // ImageHelper.ResizeImages works on _node's folder with the value 80 and the
                    // jpg extension; the wait below then looks for 00001.jpg.
                    if (ImageHelper.ResizeImages(System.Drawing.Imaging.ImageFormat.Jpeg, null, _node, 80, "jpg") == false)
                    {
                        ErrorLog("Error resizing preview image for file " + localFile + " in section " + section, "CreateSinglePagePreview");
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("Unexpected Error setting file attributes in section " + section + ": " + ex.Message, "CreateSinglePagePreview");
                }

                // Wait for the preview image
                section = 9;
                count = 0;
                // CopyFilesToServer copies this fixed name as the thumbnail. The wait allows 11
                // half-second steps, about 5.5 seconds.
                var previewFile = Path.Combine(_node.Path, "00001.jpg");
                while (File.Exists(previewFile) == false)
                {
                    Thread.Sleep(500);
                    count = count + 1;
                    if (count > 10)
                    {
                        ErrorLog("Unable to find preview file " + previewFile + " in section " + section, "CreateSinglePagePreview");
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + section + ": " + ex.Message, "CreateSinglePagePreview");
                return false;
            }
        }

        /// <summary>
        /// Builds a larger first-page image. It extracts page 1 of &lt;job Guid&gt;.pdf into
        /// page1.pdf, converts that to JPG with Neevia and resizes into .jpeg and .jpg versions
        /// through ImageHelper. It copies 00001.jpg and 00001.jpeg into the job's document folder
        /// when present, then deletes page1.pdf and page11.jpg. Only the PDF wait, the extraction,
        /// the submission and a conversion lasting over 61 seconds return false.
        /// </summary>
        public bool CreateSinglePageForFullThumnail()
        {
            // This function works out with the 1st page preview image is too small on the detail view page.
            // The website code should point to a bigger thumbnail if it exists
            try
            {
                // Wait for the PDF to be saved on serevr
                var localFile = Path.Combine(_node.Path, _job.Guid + ".pdf");
                DebugLog(System.DateTime.Now + " Checking that the PDF file exists: " + localFile);
                var count = 0;
                // Twenty-one half-second checks give the 10 seconds named in the error message.
                while (File.Exists(localFile) == false)
                {
                    Thread.Sleep(500);
                    count = count + 1;
                    if (count > 20)
                    {
                        ErrorLog("Unable to find the PDF after 10 seconds", "CreateSinglePageForFullThumnail");
                        return false;
                    }
                }

                // If we have a hidden PDF - which can happen when live editing - set its attributes to normal
                try
                {
                    File.SetAttributes(localFile, System.IO.FileAttributes.Normal);
                }
                catch (Exception ex)
                {
                    var trace = new StackTrace(ex, true);
                    int line = trace.GetFrame(0).GetFileLineNumber();
                    ErrorLog("Unexpected error at line " + line + " setting file attributes: " + ex.Message, "CreateSinglePageForFullThumnail");
                }


                // Extract the first page of the PDF
                DebugLog(System.DateTime.Now + " Extracting 1st page from: " + localFile);
                var newPdf = Path.Combine(_node.Path, "page1.pdf");
                Neevia.docConverter docConverter1 = (Neevia.docConverter)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("01DFEFEE-D2DA-4F55-AA57-746A3DFB3151")));

                // extractPDFpages is asked for page 1 through page 1, so page1.pdf holds a single
                // page; any non-OK status fails the method.
                int docConverterStatus = docConverter1.extractPDFpages(localFile, newPdf, 1, 1);
                if (docConverterStatus != DocConverterReturnStatus.DocConverter_OK)
                {
                    ErrorLog("Error extracting the 1st page " + _node.PdfConverterId + "-" + _skylineInstance.SkylineInstanceId + "-" + docConverterStatus, "CreateSinglePageForFullThumnail");
                    docConverter1 = null;
                    return false;
                }

                // Now convert it to an image
                docConverter1.setParameter("DocumentOutputFormat", "JPG");
                // Rotation is set on the same converter object that did the extraction, and the
                // JPG output lands in the node folder beside the PDF.
                docConverter1.setParameter("PDFAutoRotatePage", "All");
                DebugLog(System.DateTime.Now + " Generating 1st page preview");

                // For some reason Neevia converts new PDF page to a file names "page1", so lets cater for it
                docConverterStatus = docConverter1.submitFileEx(newPdf, _node.Path, "", "");
                if (docConverterStatus != DocConverterReturnStatus.DocConverter_OK)
                {
                    ErrorLog("Error Generating the 1st page preview " + _node.PdfConverterId + "-" + _skylineInstance.SkylineInstanceId + "-" + docConverterStatus, "CreateSinglePageForFullThumnail");
                    docConverter1 = null;
                    return false;
                }

                // Wait for the conversion to complete
                docConverterStatus = DocConverterReturnStatus.DocConverter_InProgress;
                var timeout = 0;
                // The status is read before each 1-second sleep, and the 61st pass without a final
                // status fails the method.
                while (docConverterStatus == DocConverterReturnStatus.DocConverter_InProgress)
                {
                    docConverterStatus = docConverter1.checkStatusEx(newPdf, _node.Path, "");
                    docConverter1.doSleep(1000);
                    timeout = timeout + 1;
                    if (timeout > 60)
                    {
                        ErrorLog("Timeout error generating the 1st page preview", "CreateSinglePageForFullThumnail");
                        docConverter1 = null;
                        return false;
                    }
                }

                docConverter1 = null;
                // Two resize passes run: 450 with the jpeg extension and 80 with jpg. Their
                // results are only looked for by the fixed names below, and the return values are
                // not checked.
                ImageHelper.ResizeImages(System.Drawing.Imaging.ImageFormat.Jpeg, null, _node, 450, "jpeg");
                ImageHelper.ResizeImages(System.Drawing.Imaging.ImageFormat.Jpeg, null, _node, 80, "jpg");

                timeout = 0;
                // Waits up to 11 half-second steps for 00001.jpg, then moves on whether or not it
                // appeared.
                while (!(File.Exists(Path.Combine(_node.Path, "00001.jpg"))))
                {
                    Thread.Sleep(500);
                    timeout = timeout + 1;
                    if (timeout > 10)
                        break;
                }
                try
                {
                    // See if Neevia produced a 00001.jpg file
                    if (File.Exists(Path.Combine(_node.Path, "00001.jpg")))
                    {
                        // File.Copy without overwrite throws if the target already exists. The
                        // catch logs this, and the method still returns true.
                        File.Copy(Path.Combine(_node.Path, "00001.jpg"), Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), "00001.jpg"));
                    }

                    // See if Neevia produced a 00001.jpeg file
                    if (File.Exists(Path.Combine(_node.Path, "00001.jpeg")))
                    {
                        File.Copy(Path.Combine(_node.Path, "00001.jpeg"), Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), "00001.jpeg"));
                    }
                }
                catch (Exception ex)
                {
                    var trace = new StackTrace(ex, true);
                    int line = trace.GetFrame(0).GetFileLineNumber();
                    ErrorLog("Unexpected error at line " + line + ": " + ex.Message, "CreateSinglePageForFullThumnail");
                }

                // Delete extra files
                try
                {
                    // Both deletions share one try, so if page1.pdf cannot be deleted, page11.jpg
                    // is not attempted; either failure is only logged.
                    File.Delete(Path.Combine(_node.Path, "page1.pdf"));
                    File.Delete(Path.Combine(_node.Path, "page11.jpg"));
                }
                catch (Exception ex)
                {
                    var trace = new StackTrace(ex, true);
                    int line = trace.GetFrame(0).GetFileLineNumber();
                    ErrorLog("Unexpected error at line " + line + " deleting file: " + ex.Message, "CreateSinglePageForFullThumnail");
                }
                return true;
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "CreateSinglePageForFullThumnail");
                return false;
            }
        }

        /// <summary>
        /// Sets the converter row to Resizing Thumbnails and resizes the rendered page images
        /// through ImageHelper with the values 450 and 600 for jpeg and 80 and 100 for jpg. It then
        /// moves into the job's document folder every file in the node folder whose name does not
        /// start with the job Guid and is not 00001.jpg or 00001.jpeg.
        /// </summary>
        public bool ResizeImages()
        {
            try
            {
                _node.StatusId = DatabaseHelper.GetStatusId("Resizing Thumbnails", dbContext);
                DatabaseHelper.UpdatePdfConverterStatus(dbContext, _node);

                var localFile = new FileInfo(Path.Combine(_node.Path, _job.Guid + ".pdf"));
                // Reading Length throws FileNotFoundException when <job Guid>.pdf is missing, so
                // control goes to the catch and the method returns false before any resizing.
                Convert.ToInt32(localFile.Length);

                // Resize the image
                ImageHelper.ResizeImages(450, 600, System.Drawing.Imaging.ImageFormat.Jpeg, null, _node, "jpeg");
                ImageHelper.ResizeImages(80, 100, System.Drawing.Imaging.ImageFormat.Jpeg, null, _node, "jpg");

                // Move any extracted images (videos/audia) to the document folder
                var di = new DirectoryInfo(_node.Path);
                foreach (FileInfo file in di.GetFiles())
                {
                    // Files starting with the job Guid, such as the PDF itself, stay in the node
                    // folder, as do the two first-page images. File.Move throws if the target
                    // already exists, which ends the loop through the catch.
                    if (file.Name.StartsWith(_job.Guid.ToString()) == false)
                    {
                        if (file.Name.ToLower() != "00001.jpg" && file.Name.ToLower() != "00001.jpeg")
                            File.Move(file.FullName, Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), file.Name));
                    }
                }
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "ResizeImages");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies &lt;job Guid&gt;.pdf into the job's document folder unless it is already there,
        /// then converts that PDF into JPG page images in the node folder with Neevia, allowing
        /// 1800 seconds for the converter and both parsers. It polls once a second with no limit of
        /// its own and returns true only for a final OK status.
        /// </summary>
        public bool CreateImages()
        {
            try
            {
                // Copy the PDF to the document folder on the server (if it is not already there)
                if (File.Exists(Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), _job.Guid + ".pdf")) == false)
                    File.Copy(Path.Combine(_node.Path, (_job.Guid + ".pdf")), Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), _job.Guid + ".pdf"));
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "CreateImages 1");
                return false;
            }

            try
            {
                // The converter's own timeOut and the parser timeouts are all set to 1800 seconds
                // before the file is submitted.
                Neevia.docConverter docConverter = (Neevia.docConverter)Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("01DFEFEE-D2DA-4F55-AA57-746A3DFB3151")));
                docConverter.timeOut = 1800; // 30 minutes
                docConverter.setParameter("DocumentOutputFormat", "JPG");
                docConverter.setParserParameter("IMAGE/OCR", "ParserTimeout", "1800"); // 30 minutes
                docConverter.setParserParameter("PSPDF", "ParserTimeout", "1800"); // 30 minutes
                docConverter.setParameter("PDFAutoRotatePage", "All");

                // Empty strings are passed for the error folder and the last path, unlike
                // CreatePdf, which passes the site's errors folder.
                int docConverterStatus = docConverter.submitFileEx(Path.Combine(_node.Path, (_job.Guid + ".pdf")), _node.Path, "", "");
                if (docConverterStatus != DocConverterReturnStatus.DocConverter_OK)
                {
                    return false;
                }

                // Wait for the conversion to complete
                docConverterStatus = DocConverterReturnStatus.DocConverter_InProgress;

                while (docConverterStatus == DocConverterReturnStatus.DocConverter_InProgress)
                {
                    docConverterStatus = docConverter.checkStatusEx(Path.Combine(_node.Path, (_job.Guid + ".pdf")), _node.Path, "");
                    docConverter.doSleep(1000);
                }

                if (docConverterStatus == DocConverterReturnStatus.DocConverter_OK)
                {
                    return true;
                }
                // unable to create the small image file

                return false;
            }
            catch (Exception ex)
            {
                var trace = new StackTrace(ex, true);
                int line = trace.GetFrame(0).GetFileLineNumber();
                ErrorLog("Unexpected Error at line " + line + ": " + ex.Message, "CreateImages 2");
                return false;
            }
        }

        /// <summary>
        /// Full path for non-PDF, non-zip uploads. It reports the pdf status to the site, marks the
        /// converter row Creating Pdf, runs CreatePdf, builds the first-page preview from the new
        /// PDF and copies the results to the site. If the preview fails, it still copies whatever
        /// files exist and returns false, so the site receives the files but the job is reported as
        /// error.
        /// </summary>
        private bool ConvertDocumentToPdf()
        {
            int section = 0;
            try
            {
                section = 1;
                // call the programs to convert the document to PDF
                DebugLog("Changing customer status on upload page to 'Creating PDF'");
                // This status reaches the site before any database or converter work, so the
                // upload page changes even if the later steps fail.
                _proxy.DocumentStatusChange(_job.Guid, 0, 0, _job.FileExtn, "pdf");

                // Set the PDF Converter status
                section = 2;
                DebugLog("Changing PDF Converter status to 'Creating PDF'");
                _node.StatusId = DatabaseHelper.GetStatusId("Creating Pdf", dbContext);
                DatabaseHelper.UpdatePdfConverterStatus(dbContext, _node);

                section = 3;
                // Create main PDF

                try
                {
                    if (CreatePdf() == false)
                        return false;
                }
                catch (Exception ex)
                {
                    ErrorLog("Unexpected Error in section " + section + ": " + ex.Message, "ConvertDocumentToPdf");
                    return false;
                }

                // Create 1 page PDF
                section = 4;
                try
                {
                    if (CreateSinglePagePdf() == false)
                    {
                        ErrorLog("Could not extract the first PDF page of document " + _job.Guid, "ConvertDocumentToPdf");
                        CopyFilesToServer(); // the document might not be a actually be a PDF
                        return false;
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("Unexpected Error in section " + section + ": " + ex.Message, "ConvertDocumentToPdf");
                    return false;
                }

                section = 5;

                // Move the files to the web server
                DebugLog("Copying the files to the server");
                return CopyFilesToServer();

            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + section + ": " + ex.Message, "ConvertDocumentToPdf");
                return false;
            }
        }
        /// <summary>
        /// Copies &lt;job Guid&gt;.pdf, or if that is absent &lt;job Guid&gt;.zip, from the node
        /// folder into DocumentsFolder\&lt;job Guid&gt;, skipping the copy when the target exists,
        /// then handles 00001.jpg the same way. It returns false when neither main file exists or a
        /// copy throws. It still returns true when the thumbnail is already on the site or missing
        /// locally.
        /// </summary>
        private bool CopyFilesToServer()
        {
            int section = 0;
            try
            {
                section = 1;
                // Copy the PDF to the server
                var localFileName = Path.Combine(_node.Path, _job.Guid + ".pdf");
                DebugLog("Looking for PDF: " + localFileName);

                string serverFileName;
                // The PDF is looked for first, so a zip job that also has a PDF in the node folder
                // copies only the PDF.
                if (File.Exists(localFileName))
                {
                    serverFileName = Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), _job.Guid + ".pdf");
                    DebugLog("Copying PDF file to the server: " + serverFileName);
                }
                else // The source file might have been a Zip
                {
                    DebugLog("PDF not found: " + localFileName);
                    localFileName = Path.Combine(_node.Path, _job.Guid + ".zip");
                    DebugLog("Looking for ZIP: " + localFileName);
                    if (File.Exists(localFileName))
                    {
                        serverFileName = Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), _job.Guid + ".zip");
                        DebugLog("Copying ZIP file to the server: " + serverFileName);
                    }
                    else
                    {
                        ErrorLog("Unable to find local filename: " + localFileName, "CopyFilesToServer");
                        return false;
                    }
                }

                section = 2;
                DebugLog("Local filename: " + localFileName);
                try
                {
                    // An existing server file is left unchanged and counts as copied, so a second
                    // run for the same Guid does not fail here.
                    if (File.Exists(serverFileName) == false)
                    {
                        DebugLog("Copying " + localFileName + " to " + serverFileName);
                        File.Copy(localFileName, serverFileName);
                    }
                    else
                    {
                        DebugLog("CopyFilesToServer - PDF already on the server");
                    }
                }
                catch (Exception ex)
                {
                    ErrorLog("Unexpected error in section " + section + " copying File " + localFileName + " To " + serverFileName + ": " + ex.Message, "CopyFilesToServer");
                    return false;
                }

                section = 3;
                localFileName = Path.Combine(_node.Path, "00001.jpg");
                DebugLog("Thumbnail image name: " + localFileName);
                serverFileName = Path.Combine(_skylineInstance.DocumentsFolder, _job.Guid.ToString(), "00001.jpg");
                DebugLog("Copying small jpg thumbnail to the server: " + serverFileName);

                // An existing thumbnail ends the method with success before the local copy is even
                // looked for.
                if (File.Exists(serverFileName))
                {
                    DebugLog("!! Thumbnail already on the server");
                    return true; // the verify job will handle the error
                }


                section = 4;
                // Check that the file exists in the converter folder
                try
                {
                    // A missing local thumbnail skips the copy without error, and the method still
                    // returns true.
                    if (File.Exists(localFileName))
                    {
                        File.Copy(localFileName, serverFileName);
                    }
                }
                catch (Exception ex) // Copy access sometimes denied
                {
                    ErrorLog("Unexpected Error in section " + section + ": " + ex.Message, "CopyFilesToServer 2");
                    return false;
                }
            }
            catch (Exception ex)
            {
                ErrorLog("Unexpected Error in section " + section + ": " + ex.Message, "ConvertDocumentToPdf");
                return false;
            }
            return true;
        }



        // Common functions

        private void SendEmail(string subject, string message)
        {
            // Sends one message per recipient through EmailHelper.SendMessage, with the company
            // name added in front of the subject. Nothing is sent while the company name is the
            // placeholder set in Start, or when the SMTP address or the sender is empty. Any
            // exception while sending goes only to the debug log, so a mail failure does not
            // propagate out of ErrorLog.
            if (_companyName == "* Not Set *")
            {
                DebugLog("! SendEmail: Cannot send email. '_companyName == * Not Set *'");
                return;
            }
            subject = "Skyline PDF Converter at: " + _companyName + " - " + subject;

            if (string.IsNullOrEmpty(_smtpAddress))
            {
                DebugLog("! SendEmail: Cannot send email. _smtpAddress is empty");
                return;
            }
            if (string.IsNullOrEmpty(_emailFrom))
            {
                DebugLog("! SendEmail: Cannot send email. _emailFrom is empty");
                return;
            }

            try
            {
                foreach (string email in _emailTo)
                {
                    EmailHelper.SendMessage(_smtpAddress, _smtpUsername, _smtpPassword, email, _emailFrom, subject, message);
                }
            }
            catch (Exception ex)
            {
                DebugLog("!! SendMail: " + ex.Message);
            }
        }

        /// <summary>
        /// Writes every error to ConverterService.txt whatever the DebugMode setting is. Once a
        /// connection string exists, it also adds a row to the errors table through a fresh
        /// context, tagged with the current converter and site, and then sends mail if error mail
        /// is on.
        /// </summary>
        private void ErrorLog(string errorMessage, string function)
        {
            DebugHelper.LogMessage("!! " + function + ": " + errorMessage, "ConverterService.txt");
            // Before ConnectToDabatabase has run, the file entry is all that is written; no
            // database row and no mail.
            if (_connectionString == null)
                return;

            // The database row needs both _node and _skylineInstance; if either is null the row is
            // skipped, but mail can still be sent.
            if (_node != null && _skylineInstance != null)
            {
                var newError = new Error()
                    {
                        PdfConverterId = _node.PdfConverterId,
                        Function = function,
                        SkylineInstanceId = _skylineInstance.SkylineInstanceId,
                        Error1 = errorMessage,
                        Date = DateTime.Now
                    };

                using (EntitiesModel db = new EntitiesModel(_connectionString))
                {
                    DatabaseHelper.AddError(db, newError);
                }
            }

            if (_emailErrors)
                SendEmail("Skyline PDF Converter at: " + _pcName, " Error in function " + function + ". Error message: " + errorMessage);
        }

        /// <summary>
        /// Writes to the same file as ErrorLog, but only while _debugMode is on.
        /// </summary>
        private void DebugLog(string message)
        {
            if (_debugMode)
                DebugHelper.LogMessage(message, "ConverterService.txt");
        }
        /// <summary>
        /// Checks write and delete access by creating test.txt with fixed text and then deleting
        /// it; an existing test.txt is overwritten and removed. showMessage adds a message box, and
        /// the error is logged either way.
        /// </summary>
        private bool TestDir(string path, bool showMessage)
        {
            string testFile = Path.Combine(path, "test.txt");
            try
            {
                File.WriteAllText(testFile, "File access test");
            }
            catch (Exception)
            {
                if (showMessage)
                    MessageBox.Show("The PDF Converter does not have Write access to this folder\n\n" + path, "Access Permissions", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ErrorLog("The PDF Converter does not have Write access to this folder: " + path, "TestDir");
                return false;
            }
            try
            {
                File.Delete(testFile);
            }
            catch (Exception)
            {
                if (showMessage)
                    MessageBox.Show("The PDF Converter does not have Delete access to this folder\n\n" + path, "Access Permissions", MessageBoxButtons.OK, MessageBoxIcon.Error);

                ErrorLog("The PDF Converter does not have Delete access to this folder: " + path, "TestDir");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Container created in InitializeComponent and disposed in Dispose.
        /// </summary>
        private IContainer components;

        /// <summary>
        /// Disposes the component container only on an explicit dispose, then lets ServiceBase
        /// release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the container and sets ServiceName to NodeService, the name the service
        /// controller uses for this service.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            ServiceName = "NodeService";
        }
    }
}
