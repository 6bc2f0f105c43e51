/*
 * Shows the event log of one monitoring job in a data grid and keeps it current. The constructor
 * reads command-line switches into fields. Window_Loaded then loads the config, checks the
 * license, resolves the job and its channel settings, creates the event reader, and starts a
 * one-second timer and a named-pipe listener. Each timer tick saves changed window bounds and
 * calls RefreshListView. RefreshListView merges newly modified events into eventList and updates
 * the DataTable bound to dgTable, reading channel values at each event's time. Buttons, check
 * boxes and the context menu change settings or events, then most of them force a rebuild and save
 * the settings.
 */
using dct;
using dmslib;
using print;
using WindowResizeBar;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using static dmslib.EventLogger;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.IO;
using System.Globalization;

namespace EventLogger
{
    public partial class MainWindow : Window
    {
        #region Defines/Locals
        /// <summary>
        /// Set in the constructor before InitializeComponent, so other code can reach the open
        /// window through this static field.
        /// </summary>
        public static MainWindow Instance;
        /// <summary>
        /// Started at the end of Window_Loaded with a one-second interval. Each tick saves moved or
        /// resized window bounds and refreshes the list.
        /// </summary>
        DispatcherTimer timer1 = new DispatcherTimer();
        public LngDictionary dictionary = new LngDictionary(Application.Current.Resources);
        public string primaryServer = ""; //input from dms.exe
        public string secondaryServer = ""; //input from dms.exe
        string dmsConfigFilepath = ""; //input from dms.exe
        MainData mainData = null;
        List<DatabaseType> databases = new List<DatabaseType>();
        /// <summary>
        /// Index into databases, where -1 means no job is resolved. Code that indexes databases
        /// with it checks both indices for -1 first, or runs only after they are set.
        /// </summary>
        int currentDbIndex = -1;
        /// <summary>
        /// Index into the job list of databases[currentDbIndex]; -1 when no job matched the
        /// requested identifier.
        /// </summary>
        int currentJobIndex = -1;
        /// <summary>
        /// Filled from repeated connected-server switches, with each value added once, and later
        /// passed to DB.GetServerList in SetupChannels.
        /// </summary>
        List<string> serverIpList = new List<string>(); //input from dms.exe, filled from command line
        /// <summary>
        /// Bound to dgTable through its DefaultView. Forced reloads and SortByValue replace it with
        /// a new table.
        /// </summary>
        DataTable dataTable;
        public LDData ldData;
        DB db;
        /// <summary>
        /// Created only once a job is resolved. RefreshListView returns at once while it is still
        /// null.
        /// </summary>
        dmslib.EventLogger eventLogger = null;
        /// <summary>
        /// Cleared while the add, edit and remove handlers run, so timer ticks skip RefreshListView
        /// during those dialogs.
        /// </summary>
        bool autoRefreshing = true;
        string currentSettingsFilepath = ""; //input from dms.exe        
        string selectedJob = ""; //input from dms.exe
        bool quickJobReport = false; //input from dms.exe
        public bool showModifiedData = true;
        /// <summary>
        /// Replaced in Window_Loaded by a name that Serialization.GetFilename derives from the
        /// loaded config. It names the settings file in the temporary folder, which SaveSettings
        /// writes and RemoveTemporarySaveFile deletes.
        /// </summary>
        string settingsFilename = "xxx";
        public string jobReportDestinationPictureFile = ""; //input from dms.exe
        public string jobReportDestinationSettingsFile = ""; //input from dms.exe
        private DateTimeFormatInfo dti;
        ExportData ed;
        DataExportOptionsType dataFormatOptions;
        /// <summary>
        /// Every event read so far for the current job, matched by databaseID. A forced reload
        /// empties it, so the next read starts again from the beginning.
        /// </summary>
        List<EventType> eventList = new List<EventType>();
        /// <summary>
        /// Job bounds passed to TryGetSavedEvents. Both stay at default DateTime when their
        /// switches are missing or fail to parse.
        /// </summary>
        DateTime JobStart = new DateTime();
        DateTime JobEnd = new DateTime();
        Checker.Statuses licStatus = new Checker.Statuses();
        /// <summary>
        /// Newest ModificationDateTimeUTC seen so far. Each read asks only for events modified
        /// after it, and it returns to default DateTime whenever eventList is empty.
        /// </summary>
        DateTime previousReadEventsTimeStamp = new DateTime();
        /// <summary>
        /// Labels for the type and state columns. ChangeDataGridStyle replaces them with
        /// translations before GenerateDataRow uses them for any row.
        /// </summary>
        string alarmTranslation = "alarm";
        string warningTranslation = "warning";
        string informationTranslation = "information";
        string activeTranslation = "active";
        string inactiveTranslation = "inactive";
        #endregion

        #region Constructor
        /// <summary>
        /// Each command-line argument, the executable path included, is tested against the switch
        /// prefixes in the order of this else-if chain. The first prefix that matches wins, and the
        /// text after it becomes the value. A switch with nothing after its prefix is ignored,
        /// apart from the two flag switches below.
        /// </summary>
        public MainWindow()
        {
            if (Environment.GetCommandLineArgs().Length != 0)
            {
                foreach (var argument in Environment.GetCommandLineArgs())
                {
                    if (argument.StartsWith(Constants.DMSCONFIG))
                    {
                        if (argument.Length > Constants.DMSCONFIG.Length)
                        {
                            var text = argument.Remove(0, Constants.DMSCONFIG.Length);
                            // The config path is kept only if the file exists. Without it,
                            // Window_Loaded closes the window before doing anything else.
                            if (File.Exists(text)) { dmsConfigFilepath = text; }
                        }
                    }
                    else if (argument.StartsWith(Constants.PRIMARYSERVER))
                    {
                        if (argument.Length > Constants.PRIMARYSERVER.Length)
                        {
                            try
                            {
                                var text = argument.Remove(0, Constants.PRIMARYSERVER.Length);
                                primaryServer = text;
                            }
                            catch { }
                        }
                    }
                    else if (argument.StartsWith(Constants.SECONDARYSERVER))
                    {
                        if (argument.Length > Constants.SECONDARYSERVER.Length)
                        {
                            try
                            {
                                var text = argument.Remove(0, Constants.SECONDARYSERVER.Length);
                                secondaryServer = text;
                            }
                            catch { }
                        }
                    }
                    else if (argument.StartsWith(Constants.CONNECTEDSERVER))
                    {
                        if (argument.Length > Constants.CONNECTEDSERVER.Length)
                        {
                            var ip = argument.Remove(0, Constants.CONNECTEDSERVER.Length);
                            // Repeated connected-server values are dropped, so passing the same
                            // server twice yields one entry.
                            if (!serverIpList.Exists((x => x == ip))) { serverIpList.Add(ip); }
                        }
                    }
                    else if (argument.StartsWith(Constants.CURRENTSETTINGS))
                    {
                        if (argument.Length > Constants.CURRENTSETTINGS.Length)
                        {
                            var text = argument.Remove(0, Constants.CURRENTSETTINGS.Length);
                            if (File.Exists(text)) { currentSettingsFilepath = text; }
                        }
                    }
                    else if (argument.StartsWith(Constants.SELECTEDJOB))
                    {
                        if (argument.Length > Constants.SELECTEDJOB.Length)
                        {
                            selectedJob = argument.Remove(0, Constants.SELECTEDJOB.Length);
                        }
                    }
                    else if (argument.StartsWith(Constants.LIMITEDACCESS))
                    {
                        // Recognised and skipped, so this switch never falls through to the
                        // switches tested after it.
                        continue;
                    }
                    else if (argument.StartsWith(Constants.AP_QUICK_JOBREPORT))
                    {
                        // The prefix alone turns quick-report mode on, and any text after it is
                        // not read. In that mode the refresh task closes the window once it has
                        // sized the grid for the report picture.
                        quickJobReport = true;
                    }
                    else if (argument.StartsWith(Constants.DESTINATION_PICTUREFILE))
                    {
                        if (argument.Length > Constants.DESTINATION_PICTUREFILE.Length)
                        {
                            var text = argument.Remove(0, Constants.DESTINATION_PICTUREFILE.Length);
                            jobReportDestinationPictureFile = text;
                        }
                    }
                    else if (argument.StartsWith(Constants.DESTINATION_SETTINGSFILE))
                    {
                        if (argument.Length > Constants.DESTINATION_SETTINGSFILE.Length)
                        {
                            var text = argument.Remove(0, Constants.DESTINATION_SETTINGSFILE.Length);
                            jobReportDestinationSettingsFile = text;
                        }
                    }
                    else if (argument.StartsWith(Constants.JOB_START))
                    {
                        if (argument.Length > Constants.JOB_START.Length)
                        {
                            DateTime dt = new DateTime();
                            // JobStart keeps its default value when ParseFromSQLFormat rejects the
                            // text; JobEnd below follows the same rule.
                            if (DateTimeFunction.ParseFromSQLFormat(argument.Remove(0, Constants.JOB_START.Length), ref dt)) JobStart = dt;
                        }
                    }
                    else if (argument.StartsWith(Constants.JOB_END))
                    {
                        if (argument.Length > Constants.JOB_END.Length)
                        {
                            DateTime dt = new DateTime();
                            if (DateTimeFunction.ParseFromSQLFormat(argument.Remove(0, Constants.JOB_END.Length), ref dt)) JobEnd = dt;
                        }
                    }
                }
            }
            // Set before InitializeComponent, so the static reference already points to this
            // window while the XAML is being built.
            Instance = this;
            InitializeComponent();
        }
        #endregion

        #region Window Events
        /// <summary>
        /// The order of steps matters here. mainData must load first, because the license check,
        /// the job lookup and the settings paths all read its folders and SQL credentials.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(dmsConfigFilepath))
            {
                SaveLoadMainData saveLoadMainData = new SaveLoadMainData();
                mainData = saveLoadMainData.Load(dmsConfigFilepath);
                MyLog.Write(mainData, "Program start");
                Application.Current.Resources = dictionary.SetLanguage(mainData.language);
                settingsFilename = Serialization.GetFilename(mainData, "elv");
            }
            else
            {
                // Without a config nothing else can run, so the window closes and the handler
                // returns before any field that later code needs is set.
                Close(); return;
            }
            string LicenseFilepath = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, mainData.licenseFilename);
            bool valid = false;

            // licStatus is filled by reference here. btnAddNew_Click later reads licStatus.valid
            // to block adding events in demo mode.
            valid = Checker.Access(mainData, LicenseFilepath, Checker.Options.checkType | Checker.Options.checkExpDate, ref licStatus);
            if (valid)
            {
                // warning2 takes precedence and shows the expiry date in red. warning1 alone shows
                // it in orange, and with neither flag set the notice stays hidden.
                if (licStatus.warning1 || licStatus.warning2)
                {
                    if (licStatus.warning2) lblDemo.Foreground = Brushes.Red;
                    else lblDemo.Foreground = Brushes.Orange;

                    lblDemo.Content = dictionary.Translate("LicenseExpirationDate") + ": " + licStatus.expDate.ToShortDateString();
                    gdDemo.Visibility = Visibility.Visible;
                }
                else
                {
                    gdDemo.Visibility = Visibility.Collapsed;
                }
            }
            else
            {
                // An invalid license shows the demo-mode notice in red. The rest of loading
                // continues regardless.
                lblDemo.Foreground = Brushes.Red;
                lblDemo.Content = dictionary.Translate("DemoMode");
                gdDemo.Visibility = Visibility.Visible;
            }
            
            databases = new List<DatabaseType>();

            // selectedJob is expected as ip;identifier, and the split must yield exactly two
            // parts, otherwise currentDbIndex stays -1. The job list is read from that server and
            // searched by identifier. When no job matches, both the index and selectedJob are
            // cleared.
            if (!string.IsNullOrEmpty(selectedJob))
            { 
                string ip = "";
                string identifier = "";

                char[] separator = ";".ToArray();
                string[] parts = selectedJob.Split(separator);
                if (parts.Length == 2)
                {
                    ip = parts[0];
                    identifier = parts[1];

                    string connectionString = DB.CreateConnectionString(ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
                    DatabaseType db = new DatabaseType();
                    db.ip = ip;
                    db.port = mainData.SQLServerName;
                    databases.Add(db);

                    DB _db = new DB(connectionString, mainData);
                    currentDbIndex = 0;

                    databases[currentDbIndex].jobList = _db.ReadJobList();
                    currentJobIndex = -1;
                    if (databases[currentDbIndex].jobList.Count > 0) currentJobIndex = databases[currentDbIndex].jobList.FindIndex(x => x.identifier == identifier);

                    if (currentJobIndex == -1)
                    {
                        currentDbIndex = -1;
                        selectedJob = "";
                    }
                }
            }

            // With a settings file from the caller, its channel list is first pointed at the
            // resolved server and job identifier, when selectedJob resolved above. ReadDatabases
            // then rebuilds databases and resets both indices by reference, and channel names are
            // translated. When no job is resolved the window closes, as SetupChannels does.
            if (!string.IsNullOrEmpty(currentSettingsFilepath))
            {
                ldData = Serialization.DeserializeObject<LDData>(currentSettingsFilepath);

                if (ldData.channelList.Count > 0)
                {
                    if (currentDbIndex != -1) DB.RenameServerAndJobIdInChannelList(ldData.channelList, databases[currentDbIndex].ip, mainData.SQLServerName, databases[currentDbIndex].jobList[currentJobIndex].identifier);

                    databases = DB.ReadDatabases(ldData.channelList, mainData, null, dictionary, ref currentDbIndex, ref currentJobIndex);

                    DB.RenameChannelAcordingLanguage(ldData.channelList, databases, mainData, dictionary);
                }
                if (currentDbIndex == -1 || currentJobIndex == -1) { Close(); return; }

                // Stored window placement is restored only when the caller supplies a settings
                // file.
                LoadWindowParameters();
            }
            else
            {
                // Without a caller's settings file, defaults come from elv.cfg in the config
                // folder when it exists. The channel list is then emptied, so SetupChannels makes
                // the user pick a job and channels. If that leaves no job, loading stops here, and
                // SetupChannels has already called Close.
                ldData = new LDData();
                ldData.WindowTitle = dictionary.Translate("DMSButtonEventLogger");
                var path = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, "elv.cfg");
                if (File.Exists(path)) ldData = Serialization.DeserializeObject<LDData>(path);
                else ldData.channelList = new List<ChannelViewType>();

                if (ldData == null) ldData = new LDData();
                ldData.channelList.Clear();

                SetupChannels();
                if (currentDbIndex == -1 || currentJobIndex == -1) return;
            }

            // Settings without this block get a new one. The check boxes show the inverse of the
            // Hide flags, so HideInfo = true leaves Information unchecked.
            if (ldData.eventLoggerSettings == null) ldData.eventLoggerSettings = new EventLoggerSettings();
            cbShowEvents.IsChecked = !ldData.eventLoggerSettings.HideEvents;
            cbShowInfo.IsChecked = !ldData.eventLoggerSettings.HideInfo;
            cbShowWarnings.IsChecked = !ldData.eventLoggerSettings.HideWarnings;
            cbShowErrors.IsChecked = !ldData.eventLoggerSettings.HideAlarms;
            cbDetails.IsChecked = ldData.eventLoggerSettings.ShowDetails;
            cbShowOnlyActive.IsChecked = ldData.eventLoggerSettings.ShowOnlyActive;

            // Event reading is tied to the resolved job identifier and the server address of the
            // current database entry.
            eventLogger = new dmslib.EventLogger(databases[currentDbIndex].jobList[currentJobIndex].identifier, mainData, databases[currentDbIndex].ip);

            Title = ldData.WindowTitle + " - " + databases[currentDbIndex].jobList[currentJobIndex].name;

            if (db == null)
            {
                string connectionString = DB.CreateConnectionString(databases[currentDbIndex].ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
                db = new DB(connectionString, mainData);
            }

            dti = new DateTimeFormatInfo();
            ed = new ExportData(mainData);
            dataFormatOptions = new DataExportOptionsType(mainData, DataExportOptionsType.SettingsType.Excel);
            // RefreshListView builds the table and its columns first. The styling and button-state
            // calls that follow work on that grid.
            RefreshListView();
            ChangeWindowStyle();
            UpdateTitle();
            SetBackgroundStyle();
            EnableDisableButtons();
            // The timer starts only after every field it touches has been set, so no tick sees a
            // half-loaded window.
            timer1.Tick += new EventHandler(timer1_Timer);
            timer1.Interval = TimeSpan.FromSeconds(1);
            timer1.Start();

            // The listener's pipe name is this process's id. When a settings file was given, the
            // same id is sent to the DMS pipe inside the loaded message.
            NamedPipe_StartListen(System.Diagnostics.Process.GetCurrentProcess().Id.ToString(), 1);
            if (!string.IsNullOrEmpty(currentSettingsFilepath))
            {
                System.Diagnostics.Process process = System.Diagnostics.Process.GetCurrentProcess();
                NamedPipe_SendToDMS(Constants.NP_EVENTLOGGER_LOADED + process.Id.ToString());
            }
        }
        /// <summary>
        /// In report mode, where a picture destination was given, the grid image is written while
        /// the window still exists. The temporary settings file is removed afterwards.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!string.IsNullOrEmpty(jobReportDestinationPictureFile))
            {
                ExportData(jobReportDestinationPictureFile, false);
            }
            RemoveTemporarySaveFile();
        }
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {

        }
        /// <summary>
        /// If any of the four stored bounds differs from the current window, both the bounds and
        /// the settings are saved, so a move or resize is stored within about one tick. The refresh
        /// is skipped while autoRefreshing is false, while no job is resolved, or in report mode,
        /// so the report picture is not changed by ticks.
        /// </summary>
        private void timer1_Timer(object sender, EventArgs e)
        {
            if (ldData != null)
            {
                if (ldData.WindowHeight != ResizeWindow.GetWindowCoordinates(this).Height |
                    ldData.WindowWidth != ResizeWindow.GetWindowCoordinates(this).Width |
                    ldData.WindowX != ResizeWindow.GetWindowCoordinates(this).Left |
                    ldData.WindowY != ResizeWindow.GetWindowCoordinates(this).Top)
                {
                    SaveWindowParameters();
                    SaveSettings();
                }                
            }
            if (!autoRefreshing) return;
            if (currentDbIndex != -1 && currentJobIndex != -1 && string.IsNullOrWhiteSpace(jobReportDestinationPictureFile)) RefreshListView();
        }

        #endregion

        #region NamedPipe
        /// <summary>
        /// Each incoming message is handed to NamedPipe_PipeMessage. Log text from the pipe object
        /// goes to the program log through NamedPipe_logMessage.
        /// </summary>
        private void NamedPipe_StartListen(string namedPipe, int maxNumberOfServerInstances)
        {
            NamedPipes np = new NamedPipes();
            np.logMessage += new NamedPipes.LogMessage(NamedPipe_logMessage);
            np.PipeMessage += new NamedPipes.NamedPipeMessage(NamedPipe_PipeMessage);
            np.Listen(namedPipe, maxNumberOfServerInstances);
        }
        /// <summary>
        /// Close and NewJob go through Dispatcher.Invoke, so they run on the UI thread. A
        /// job-identifier message carries the new identifier after the prefix; an empty remainder
        /// or the text "Error" is ignored.
        /// </summary>
        private void NamedPipe_PipeMessage(string message)
        {
            if(message == Constants.NP_CLOSEWINDOW)
            {
                Application.Current.Dispatcher.Invoke(new Action(() => { Close(); }));
            }
            else if (message.StartsWith(Constants.NP_JOBIDENTIFIER))
            {
                if (message.Length > Constants.NP_JOBIDENTIFIER.Length)
                {
                    var jobIdentifier = message.Remove(0, Constants.NP_JOBIDENTIFIER.Length);
                    if(jobIdentifier != "Error")
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => { NewJob(jobIdentifier); }));
                    }
                }
            }
        }
        private void NamedPipe_logMessage(string message)
        {
            MyLog.Write(mainData, message);
        }
        /// <summary>
        /// Each send creates a new NamedPipes object that writes to the pipe named DMS.
        /// </summary>
        public void NamedPipe_SendToDMS(string message)
        {
            NamedPipes np = new NamedPipes();
            np.logMessage += new NamedPipes.LogMessage(NamedPipe_logMessage);
            np.Send(message, "DMS", 1000);
        }
        #endregion

        #region Functions

        /// <summary>
        /// Shows the stored window title above the grid only when showTitle is set, otherwise
        /// collapses the label.
        /// </summary>
        public void UpdateTitle()
        {
            lblTitle.Content = ldData.WindowTitle;
            if (ldData.showTitle)
            {
                lblTitle.Visibility = Visibility.Visible;
            }
            else
            {
                lblTitle.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// colorTheme 0 is dark, 1 gray, 2 blue and 3 print view; any other value keeps the current
        /// style. Settings are saved on every call, including the one in Window_Loaded.
        /// </summary>
        public void SetBackgroundStyle()
        {
            if (ldData.colorTheme == 1) gdAll.Style = FindResource("GrayBackgroundStyle") as Style;
            else if (ldData.colorTheme == 0) gdAll.Style = FindResource("DarkBackgroundStyle") as Style;
            else if (ldData.colorTheme == 2) gdAll.Style = FindResource("BlueBackgroundStyle") as Style;
            else if (ldData.colorTheme == 3) gdAll.Style = FindResource("PrintViewBackgroundStyle") as Style;
            SaveSettings();
        }
        /// <summary>
        /// Applies the stored bounds through the resize bar; does nothing when no settings are
        /// loaded.
        /// </summary>
        private void LoadWindowParameters()
        {
            if (ldData != null)
            {
                ucResizeBar.LoadWindowParameters(this, ldData.WindowX, ldData.WindowY, ldData.WindowWidth, ldData.WindowHeight);
            }
        }
        /// <summary>
        /// Copies the current bounds from the resize bar into ldData. These are the values the
        /// timer compares against on each tick.
        /// </summary>
        private void SaveWindowParameters()
        {
            if (ldData != null)
            {
                double x, y, w, h;
                ucResizeBar.GetWindowParameters(this, out x, out y, out w, out h);
                ldData.WindowHeight = h;
                ldData.WindowWidth = w;
                ldData.WindowX = x;
                ldData.WindowY = y;
            }
        }
        /// <summary>
        /// Frame and None both show the custom close button. Any other stored value falls back to
        /// Standard and hides it. The chosen style is saved at once.
        /// </summary>
        public void ChangeWindowStyle()
        {
            if (ldData == null) return;
            if (ldData.WindowFrameStyle == (int)ResizeBar.WindowFrameStyle.Frame)
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.Frame);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(true);
            }
            else if (ldData.WindowFrameStyle == (int)ResizeBar.WindowFrameStyle.None)
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.None);
                ucCloseButton.Visibility = Visibility.Visible;
                ucCloseButton.ShowCloseButton();
                ucCloseButton.HideCloseButton(true);
            }
            else
            {
                ucResizeBar.ChangeWindowsFrameStyle(this, ResizeBar.WindowFrameStyle.Standard);
                ucCloseButton.Visibility = Visibility.Collapsed;
                ucCloseButton.HideCloseButton(false);
            }
            SaveSettings();
        }
        /// <summary>
        /// Nothing is exported unless the table has at least four columns. With exportAsCSV false,
        /// the gdTable bitmap goes to filepath. With true, a given path uses default Excel options
        /// without a dialog, while an empty path opens the save dialog, and cancelling it returns
        /// without writing. Exceptions end in a message box.
        /// </summary>
        private void ExportData(string filepath, bool exportAsCSV)
        {
            if (dataTable == null || dataTable.Columns.Count < 4) return;
            if (ldData == null) return;
            if (ldData.channelList == null) return;
            if (dataTable == null) return;
            try
            {
                if (exportAsCSV)
                {
                    ExportData excelData = null;
                    DataExportOptionsType exportOptions = default;
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        excelData = new ExportData(mainData, DataExportOptionsType.SettingsType.Excel);
                    }
                    else
                    {
                        DMSSafeFileDialog sff = new DMSSafeFileDialog(dictionary, mainData);
                        if (sff.ShowWindow("EventList", ref filepath, ref exportOptions))
                        {
                            excelData = new ExportData(mainData, exportOptions);
                        }
                        else return;
                    }

                    List<string> channelNames = new List<string>();    

                    StringBuilder sbResult = new StringBuilder();
                    // dgTable.Columns and dataTable.Columns share indices because the grid columns
                    // are generated from the table in order. Only visible grid columns are
                    // exported, and newlines in headers become spaces.
                    for (int j = 0; j < dataTable.Columns.Count; j++)
                    {
                        if (dgTable.Columns[j].Visibility == Visibility.Visible) channelNames.Add(dgTable.Columns[j].Header.ToString().Replace(Environment.NewLine, " "));                        
                    }
                    sbResult.Append(excelData.GetChannelNamesString(channelNames)  + Environment.NewLine); //header

                    string dt = excelData.DateTimeFormatDefault();
                    // The table's columns are created without a DataType, so filled cells hold
                    // strings. A DBNull cell, such as a channel with no value, writes only a
                    // separator, which keeps later columns aligned.
                    foreach (DataRow row in dataTable.Rows)
                    {
                        for (int j = 0; j < dataTable.Columns.Count; j++)
                        {
                            if (dgTable.Columns[j].Visibility == Visibility.Visible)
                            {
                                if (row[j].GetType() == typeof(string))
                                {
                                    // Columns 0 and 1 are written as they are. Column 3, the
                                    // time, is reformatted when it parses with the default format,
                                    // otherwise written raw. Column 4, the event text, has its
                                    // newlines replaced. In the other columns every '.' and ','
                                    // becomes the decimal separator, so "12.5" is written as "12,5"
                                    // when the separator is a comma.
                                    if (j <= 1)
                                    {
                                        sbResult.Append(row[j].ToString() + excelData.DataSeparator());                                        
                                    }
                                    else if (j == 3)
                                    {
                                        string strTime = row[j].ToString();
                                        
                                        if (DateTime.TryParseExact(strTime, dt, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime tm))
                                        {
                                            sbResult.Append(excelData.ConvertDateTimeFormat(tm) + excelData.DataSeparator());                                            
                                        }
                                        else sbResult.Append(row[j].ToString() + excelData.DataSeparator());                                        
                                    }
                                    else if (j == 4)
                                    {
                                        sbResult.Append(row[j].ToString().Replace(Environment.NewLine, " ") + excelData.DataSeparator());                                        
                                    }
                                    else
                                    {
                                        string strData = row[j].ToString();
                                        strData = strData.Replace(".", excelData.DecimalSeparator()).Replace(",", excelData.DecimalSeparator());
                                        sbResult.Append(strData + excelData.DataSeparator());
                                    }
                                }
                                else sbResult.Append(excelData.DataSeparator());
                            }
                        }
                        sbResult.Append(Environment.NewLine);
                    }

                    
                    if (!string.IsNullOrEmpty(filepath))
                    {
                        // The text is written as UTF-16, which is what Encoding.Unicode produces.
                        File.WriteAllText(filepath, sbResult.ToString(), Encoding.Unicode);
                    }
                }
                else
                {
                    ExportDialog.ExportBitmapToFile(PrepareScreenShot(), filepath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// At 96 DPI one device-independent unit is one pixel, so the bitmap matches gdTable's size
        /// truncated to whole pixels. Only gdTable (title, filter boxes and grid) is captured, not
        /// the buttons.
        /// </summary>
        private RenderTargetBitmap PrepareScreenShot()
        {
            double dpi = 96d;
            double dpi2 = 96d;
            RenderTargetBitmap bmp = new RenderTargetBitmap((int)gdTable.ActualWidth, (int)gdTable.ActualHeight, dpi, dpi2, PixelFormats.Pbgra32);
            bmp.Render(gdTable);
            return bmp;
        }
        /// <summary>
        /// Runs only outside report-settings mode, and once mainData has loaded. The read-only
        /// attribute is cleared first because File.Delete throws on a read-only file.
        /// </summary>
        private void RemoveTemporarySaveFile()
        {
            if (mainData != null && string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {
                var settingsPath = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, settingsFilename);
                if (File.Exists(settingsPath))
                {
                    File.SetAttributes(settingsPath, FileAttributes.Normal);
                    File.Delete(settingsPath);
                }
            }
        }

        /// <summary>
        /// In normal mode the settings go to the temporary file, and also to elv.cfg as defaults
        /// when no settings file was passed in. In report mode only the destination file is
        /// written. In both cases the attributes are reset to Normal before writing, so an existing
        /// read-only file can be replaced.
        /// </summary>
        public void SaveSettings()
        {
            if (string.IsNullOrEmpty(jobReportDestinationSettingsFile))
            {                
                string path = Path.Combine(mainData.mainDirectoryPath, mainData.LSTempFolder, settingsFilename);
                if (File.Exists(path)) File.SetAttributes(path, FileAttributes.Normal);
                Serialization.SerializeObject(path, ldData);

                if (string.IsNullOrEmpty(currentSettingsFilepath)) SaveDefaultSettings();
            }
            else
            {
                if (File.Exists(jobReportDestinationSettingsFile)) File.SetAttributes(jobReportDestinationSettingsFile, FileAttributes.Normal);
                Serialization.SerializeObject(jobReportDestinationSettingsFile, ldData);
            }
        }

        /// <summary>
        /// Any failure writing the defaults is swallowed, and the window keeps working with the
        /// settings it already has.
        /// </summary>
        public void SaveDefaultSettings()
        {
            try
            {
                string path = Path.Combine(mainData.mainDirectoryPath, mainData.configFolder, "elv.cfg");
                Serialization.SerializeObject(path, ldData);
            }
            catch { }
        }

        /// <summary>
        /// The selection dialog can change both indices, showModifiedData and two flags by
        /// reference. If the dialog returns false and no job is set, the window closes; otherwise
        /// the title is updated. If it returns true, settings are saved when isDefaultIzbrane came
        /// back true. Any path that still has no job closes the window.
        /// </summary>
        private void SetupChannels()
        {
            List<ServerIpAndPortType> ipList = DB.GetServerList(Environment.MachineName, primaryServer, secondaryServer, serverIpList, mainData.SQLServerName);
            SelectingChannels sc = new SelectingChannels(databases, true, true, showModifiedData, true, false, ldData, mainData, currentDbIndex, currentJobIndex, primaryServer, ipList, "", dictionary, null);
            bool isDefaultIzbrane = false, isDefaultNastavitve = false;
            if (!sc.ShowWindow(this, ref currentDbIndex, ref currentJobIndex, ref showModifiedData, ref isDefaultIzbrane, ref isDefaultNastavitve))
            {
                if (currentDbIndex == -1 || currentJobIndex == -1)
                {
                    Close(); return;
                }
                Title = ldData.WindowTitle + " - " + databases[currentDbIndex].jobList[currentJobIndex].name;
            }
            else
            {                
                if (isDefaultIzbrane) SaveSettings();
            }

            if (currentDbIndex == -1 || currentJobIndex == -1)
            {
                Close();
            }
        }
        #endregion

        #region New Job
        /// <summary>
        /// Called on the UI thread, through the pipe listener, with a new job identifier. It
        /// switches only while the current job has no stop time, meaning stopJob is still default
        /// DateTime, and only when channels exist. When the switch fails, the index is pointed
        /// back at the current job in the re-read job list.
        /// </summary>
        private void NewJob(string identifier)
        {
            if (currentDbIndex == -1 || currentJobIndex == -1) return;
            if (databases[currentDbIndex].jobList[currentJobIndex].stopJob != new DateTime()) return; //not a current job
            if (ldData.channelList == null) return;
            if (ldData.channelList.Count == 0) return;
            string currentIdentifier = databases[currentDbIndex].jobList[currentJobIndex].identifier;
            if (ReloadDbWithNewJob(ldData, identifier, databases, currentDbIndex, out currentJobIndex))
            {
                // Channels are relabelled with the new identifier and job name while holding a
                // lock on ldData. The reload then runs on the UI thread through Dispatcher.Invoke.
                lock (ldData)
                {
                    foreach (var chl in ldData.channelList)
                    {
                        chl.identifier = identifier;
                        chl.jobName = databases[currentDbIndex].jobList[currentJobIndex].name;
                    }
                }
                Application.Current.Dispatcher.Invoke(new Action(() => { ReloadEventLogger(); }));
            }
            else currentJobIndex = databases[currentDbIndex].jobList.FindIndex(x => x.identifier == currentIdentifier);
        }
        /// <summary>
        /// Re-reads the job list from the server of the first channel and looks up the identifier.
        /// It then loads that job's units and channel lists and marks each stored channel whose
        /// name and unit connection match. It succeeds only if every stored channel matched, so
        /// three channels with two matches return false. A unit with no channel list also returns
        /// false.
        /// </summary>
        private bool ReloadDbWithNewJob(LDData lddata, string identifier, List<DatabaseType> dbList, int selectedDbIndex, out int selectedJobIndex)
        {
            string connectionString = DB.GetConnectionString(ldData.channelList[0].serverIp, mainData);
            DB _db = new DB(connectionString, mainData);
            dbList[selectedDbIndex].jobList = _db.ReadJobList();
            selectedJobIndex = -1;
            if (dbList[selectedDbIndex].jobList.Count > 0) selectedJobIndex = dbList[selectedDbIndex].jobList.FindIndex(x => x.identifier == identifier);
            int numberOfSelectedChannels = 0;

            if (selectedJobIndex != -1)
            { 
                dbList[selectedDbIndex].jobList[selectedJobIndex].unitList = _db.ReadUnitList(identifier, dictionary);
                if (dbList[selectedDbIndex].jobList[selectedJobIndex].unitList != null)
                {
                    foreach (var unit in dbList[selectedDbIndex].jobList[selectedJobIndex].unitList)
                    {
                        unit.channelList = _db.ReadChannelList(identifier, unit.connection, dictionary);
                        if (unit.channelList != null)
                        {
                            foreach (var ch in lddata.channelList)
                            {
                                var index = unit.channelList.FindIndex(x => x.name == ch.channelName && unit.connection == ch.unitConnection);
                                if (index != -1)
                                {
                                    unit.channelList[index].isSelected = true;
                                    numberOfSelectedChannels++;
                                }
                            }
                        }
                        else return false;
                    }

                    if (lddata.channelList.Count != numberOfSelectedChannels) return false;

                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Buttons

        /// <summary>
        /// Rebuilds the event reader and database connection for the current indices, resets the
        /// title, then forces a full reload so rows from the previous job are discarded.
        /// </summary>
        private void ReloadEventLogger()
        {
            eventLogger = new dmslib.EventLogger(databases[currentDbIndex].jobList[currentJobIndex].identifier, mainData, databases[currentDbIndex].ip);
            string connectionString = DB.CreateConnectionString(databases[currentDbIndex].ip, mainData.SQLServerName, mainData.SQLAdminName, mainData.SQLAdminPassword);
            db = new DB(connectionString, mainData);

            Title = ldData.WindowTitle + " - " + databases[currentDbIndex].jobList[currentJobIndex].name;
            RefreshListView(true);
        }

        /// <summary>
        /// A forced reload empties eventList. Because eventList is then empty, the read timestamp
        /// resets and the next read is treated as the first. A missing table also forces a rebuild.
        /// </summary>
        private void RefreshListView(bool forceReload = false)
        {
            if (eventLogger == null) return;
            if (forceReload)
            {
                eventList = new List<EventType>();
            }
            bool isFirstRead = false;
            if(eventList.Count == 0)
            {
                previousReadEventsTimeStamp = new DateTime();
                isFirstRead = true;
            }
            if (dataTable == null) forceReload = true;
            List<EventType> events = null;
            // TryGetSavedEvents fills events with entries modified after
            // previousReadEventsTimeStamp within the job bounds. The body runs when it reports
            // success or when a reload is forced.
            if (eventLogger.TryGetSavedEvents(ref events, previousReadEventsTimeStamp, false, JobStart, JobEnd) | forceReload)
            {
                if (events.Count > 0 | forceReload)
                {
                    bool newDataTable = false;
                    // The timestamp advances to the newest modification seen. Each ID is looked
                    // up, then replaced or appended, since IDs may have gaps or exceed
                    // eventList.Count. For example, with five stored events, a stored ID 9
                    // replaces its entry and a new ID 10 is appended.
                    foreach (var ev in events)
                    {
                        if (ev.ModificationDateTimeUTC > previousReadEventsTimeStamp) previousReadEventsTimeStamp = ev.ModificationDateTimeUTC;
                        var index = eventList.FindIndex(x => x.databaseID == ev.databaseID);
                        if(index != -1) eventList[index] = ev;
                        else eventList.Add(ev);                                
                    }

                    // Event IDs are reassigned over the whole merged list, not only over the
                    // events from this read.
                    dmslib.EventLogger.AssignEventIDs(eventList);

                    // A new table gets its columns styled before any row is added. This also
                    // refreshes the translated labels that GenerateDataRow writes.
                    if (dataTable == null | forceReload)
                    {
                        dataTable = GenerateDataTable(ldData.channelList);
                        dgTable.ItemsSource = dataTable.DefaultView;
                        ChangeDataGridStyle();
                        newDataTable = true;

                    }

                    //selecting visible events according to filter
                    List<EventType> visibleEvents = new List<EventType>();
                    // Only events from this read are filtered. After a forced reload these are all
                    // events, because the read started from default DateTime.
                    for (int i = 0; i < events.Count; i++)
                    {
                        if (!ldData.eventLoggerSettings.IsHidden(events[i])) visibleEvents.Add(events[i]);
                    }

                    dataTable.BeginLoadData();

                    // On the first read every visible, non-deleted event gets a row, or, with Only
                    // active set, only those GetActiveEvents returns.
                    if (isFirstRead)
                    {
                        List<EventType> currentEvents = new List<EventType>();
                        if (ldData.eventLoggerSettings.ShowOnlyActive) currentEvents =  dmslib.EventLogger.GetActiveEvents(visibleEvents);
                        else currentEvents = visibleEvents;
                        for (int i = 0; i < currentEvents.Count; i++)
                        {
                            if (!currentEvents[i].Deleted)
                            {
                                DataRow row = GenerateDataRow(dataTable, currentEvents[i], ldData.channelList);
                                dataTable.Rows.Add(row);
                            }
                        }
                    }
                    else
                    {
                        // On later reads with Only active set, new events that are active or
                        // undefined and not deleted get rows. eventList is then sorted by
                        // databaseID, and the rows of events that GetDeactivatedEvents reports are
                        // removed.
                        if (ldData.eventLoggerSettings.ShowOnlyActive)
                        {
                            for (int i = 0; i < visibleEvents.Count; i++)
                            {
                                if (!visibleEvents[i].Deleted)
                                {
                                    if (visibleEvents[i].EventState ==  EventType.States.active || visibleEvents[i].EventState == EventType.States.undefined)
                                    {
                                        DataRow row = GenerateDataRow(dataTable, visibleEvents[i], ldData.channelList);
                                        dataTable.Rows.Add(row);
                                    }
                                }
                            }
                            
                            eventList.Sort((x,y)=> x.databaseID.CompareTo(y.databaseID));
                            var deactivatedEvents = dmslib.EventLogger.GetDeactivatedEvents(eventList, visibleEvents);
                            for (int i = 0; i < deactivatedEvents.Count; i++)
                            {
                                int indexDT = FindIndexInDataTable(dataTable, deactivatedEvents[i].databaseID);
                                if (indexDT != -1) dataTable.Rows.RemoveAt(indexDT);
                            }

                        }
                        else
                        {
                            // Otherwise each changed event's old row is removed, and a new row is
                            // appended unless the event is deleted. A deletion therefore drops its
                            // row, and an edited event moves to the end of the table, while the
                            // view's sort keeps the display in time order.
                            for (int i = 0; i < visibleEvents.Count; i++)
                            {
                                int indexDT = FindIndexInDataTable(dataTable, visibleEvents[i].databaseID);
                                DataRow row = GenerateDataRow(dataTable, visibleEvents[i], ldData.channelList);
                                if (indexDT != -1) dataTable.Rows.RemoveAt(indexDT);
                                if (!visibleEvents[i].Deleted) dataTable.Rows.Add(row);                                

                            }
                        }
                    }
                    // BeginLoadData and EndLoadData pause DataTable notifications and index upkeep
                    // while rows are added and removed in bulk.
                    dataTable.EndLoadData();

                    // Only a newly built table needs its view sorted here; an existing table keeps
                    // the sort already applied to its view.
                    if (newDataTable)
                    {
                        SortByTime();
                    }
                }
            }
            EnableDisableButtons();          
            
            // A task is started on every call but does nothing outside report mode. In report mode
            // it first sets the height to 10000 so the grid can lay out all its rows. It then sets
            // the width to the sum of column widths plus 30 (for example 40 + 120 + 150 gives 340)
            // and the height to the grid height plus 100. Window changes go through
            // Dispatcher.Invoke because the task runs on a thread-pool thread.
            Task task = new Task(() =>
            {
                if (!string.IsNullOrWhiteSpace(jobReportDestinationPictureFile))
                {

                    Application.Current.Dispatcher.Invoke(new Action(() => { this.Height = 10000; }));
                    System.Threading.Thread.Sleep(10);
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        double width = 0;
                        for (int i = 0; i < dgTable.Columns.Count; i++)
                        {
                            width += dgTable.Columns[i].ActualWidth;
                        }
                        this.Width = width + 30;
                        this.Height = dgTable.ActualHeight + 100;

                        ConvertDataGrid.DataGridProperties dgp = default;
                        // With a settings destination, the grid's measured properties are stored
                        // in ldData and written to that file.
                        if (!string.IsNullOrWhiteSpace(jobReportDestinationSettingsFile))
                        {
                            if (ConvertDataGrid.GetProperties(dgTable, 0, 1, ref dgp))
                            {
                                ldData.dataGridProperties = dgp;
                                SaveSettings();
                            }
                        }
                    }));
                    System.Threading.Thread.Sleep(10);
                    // Quick-report mode closes the window after sizing. Window_Closing then writes
                    // the picture file.
                    if (quickJobReport)
                    {
                        Application.Current.Dispatcher.Invoke(new Action(() => { Close(); }));
                    }
                }
            });
            task.Start();
            
        }
        /// <summary>
        /// Searches from the last row backward; rows of changed events are appended at the end.
        /// Returns -1 when no row holds the ID.
        /// </summary>
        private int FindIndexInDataTable(DataTable dataTable, int databaseID)
        {
            if(dataTable.Rows.Count > 0)
            {
                for (int i = dataTable.Rows.Count - 1; i >= 0; i--)
                {
                    if (ParseDatabaseID(dataTable.Rows[i]) == databaseID) return i;
                }
            }
            return -1;
        }
        /// <summary>
        /// Column 0 holds databaseID as text; an empty or non-numeric cell gives -1.
        /// </summary>
        private int ParseDatabaseID(DataRow row)
        {
            if (int.TryParse(row.ItemArray[0].ToString(), out int result)) return result;
            else return -1;
        }
        /// <summary>
        /// Eleven fixed columns come first, then one column per channel named channel1, channel2
        /// and so on, in channelList order. GenerateDataRow, ChangeDataGridStyle and ExportData all
        /// address these columns by position.
        /// </summary>
        public DataTable GenerateDataTable(List<ChannelViewType> allChannels)
        {
            var table = new DataTable();
            table.Columns.Add("DatabaseID");
            table.Columns.Add("ID");
            table.Columns.Add("TimeStamp");
            table.Columns.Add("Time");
            table.Columns.Add("Event");
            table.Columns.Add("Readonly");
            table.Columns.Add("SenderName");
            table.Columns.Add("TypeOfEventInt");
            table.Columns.Add("TypeOfEvent");
            table.Columns.Add("EventStateInt");
            table.Columns.Add("EventState");

            for (int i = 0; i < allChannels.Count; i++)
            {
                table.Columns.Add("channel" + (i + 1).ToString());
            }
            return table;
        }
        /// <summary>
        /// m walks the columns in order. Columns 0–10 get the database ID, event ID, SQL-format
        /// time, display time, text, read-only flag, sender ("-" when empty), type number and
        /// label, and state number and label.
        /// </summary>
        private DataRow GenerateDataRow(DataTable table, EventType ev, List<ChannelViewType> allChannels)
        {
            var m = 0;
            DataRow row = null;
            {
                row = table.NewRow();
                row[m++] = ev.databaseID;
                row[m++] = ev.eventID;
                row[m++] = DateTimeFunction.ConvertToSqlFormat(ev.Datetime);
                row[m++] = ed.ConvertDateTimeFormatDefault(ev.Datetime);
                row[m++] = ev.Text;
                row[m++] = ev.IsReadOnly;
                if (string.IsNullOrEmpty(ev.SenderName)) row[m++] = "-";
                else row[m++] = ev.SenderName;
                row[m++] = ev.TypeOfEventInt;
                if (ev.TypeOfEvent == EventType.Types.undefined) row[m++] = "-";
                else if (ev.TypeOfEvent == EventType.Types.information) row[m++] = informationTranslation;
                else if (ev.TypeOfEvent == EventType.Types.warning) row[m++] = warningTranslation;
                else if (ev.TypeOfEvent == EventType.Types.alarm) row[m++] = alarmTranslation;
                row[m++] = ev.EventStateInt;
                if(ev.EventState == EventType.States.undefined) row[m++] = "-";
                else if (ev.EventState == EventType.States.active) row[m++] = activeTranslation;
                else if (ev.EventState == EventType.States.transitioning) row[m++] = inactiveTranslation;

                // Channel values are read in runs of consecutive channels that share a
                // unitConnection, with one read per run. Channels A and B on unit u1 followed by C
                // on u2 read [A, B] at i = 1 and [C] at i = 2.
                if (allChannels.Count > 0)
                {
                    var channelList = new List<ChannelViewType>();
                    string unitConnection = "";
                    for (int i = 0; i < allChannels.Count; i++)
                    {
                        channelList.Add(allChannels[i]);
                        bool finish = false;
                        if (i == allChannels.Count - 1) finish = true;
                        else
                        {
                            if (allChannels[i + 1].unitConnection != allChannels[i].unitConnection) finish = true;
                        }  
                        if (finish)
                        {
                            unitConnection = allChannels[i].unitConnection;
                            string DataTableName = DB.GetDataTableName(allChannels[i].identifier, allChannels[i].unitConnection);

                            float[] data = db.ReadDataLineApprox(DataTableName, ev.Datetime, channelList, showModifiedData);
                            int index = 0;
                            foreach (var c in channelList)
                            {
                                // When the read returns null or too few values, the cell stays
                                // DBNull. m still advances, so later channels stay in their own
                                // columns.
                                if (data != null)
                                {
                                    if (index < data.Length) row[m] = ConvertDouble.ToDouble(data[index], dataFormatOptions.DigitsPrograms);
                                }
                                m++;
                                index++;
                            }
                            channelList.Clear();
                        }
                    }
                }
            }
            return row;
        }

        private int GetDbIndex(DataRow row)
        {
            int dbIndex = 0;
            if (dbIndex >= row.ItemArray.Length) return 0;
            if (row.ItemArray[dbIndex] == null) return 0;
            if (int.TryParse(row.ItemArray[dbIndex].ToString(), out int result)) return result;
            else return -1;
        }
        /// <summary>
        /// Locks the grid to read-only display and refreshes the translated labels. It builds a
        /// header style and three cell styles: centred, left-aligned and right-aligned.
        /// </summary>
        private void ChangeDataGridStyle()
        {
            dgTable.CanUserAddRows = false;
            dgTable.CanUserDeleteRows = false;
            dgTable.CanUserResizeRows = false;
            dgTable.CanUserReorderColumns = false;
            dgTable.IsReadOnly = true;
            dgTable.RowHeaderWidth = 0;
            dgTable.RowDetailsVisibilityMode = DataGridRowDetailsVisibilityMode.Collapsed;
            alarmTranslation = dictionary.Translate("alarm");
            warningTranslation = dictionary.Translate("warning");
            informationTranslation = dictionary.Translate("information");
            activeTranslation = dictionary.Translate("active");
            inactiveTranslation = dictionary.Translate("inactive");

            Style headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader));
            headerStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch));
            headerStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            headerStyle.Setters.Add(new Setter(FontWeightProperty, FontWeights.Bold));
            headerStyle.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10)));
            headerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 1, 1)));
            headerStyle.Setters.Add(new Setter(Control.BorderBrushProperty, Brushes.Black));
            headerStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, -1, 0)));

            Style centerStyle = new Style();
            centerStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            centerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Center));
            centerStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, -1, -1)));

            centerStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Center));
            centerStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            centerStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 20.0));
            centerStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));


            Style leftStyle = new Style();
            leftStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            leftStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Left));
            leftStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, -1, -1)));
            leftStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Left));
            leftStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            leftStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 20.0));
            leftStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));


            Style rightStyle = new Style();
            rightStyle.Setters.Add(new Setter(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch));
            rightStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
            rightStyle.Setters.Add(new Setter(FrameworkElement.MarginProperty, new Thickness(0, 0, -1, -1)));
            rightStyle.Setters.Add(new Setter(TextBlock.TextAlignmentProperty, TextAlignment.Right));
            rightStyle.Setters.Add(new Setter(Control.BorderThicknessProperty, new Thickness(0, 0, 0, 0)));
            rightStyle.Setters.Add(new Setter(FrameworkElement.MinHeightProperty, 20.0));
            rightStyle.Setters.Add(new Setter(TextBlock.PaddingProperty, new Thickness(10)));


            // num is reset for each column and incremented by every failed else-if test. By the
            // final else it equals 11, so column 11 shows channelList[0]. Columns 0, 2, 5, 7 and 9
            // are always hidden, and columns 6, 8 and 10 show only when Details is checked.
            int numOfUnits = ChannelViewType.GetNumberOfUnits(ldData.channelList);
            for (int i = 0; i < dgTable.Columns.Count; i++)
            {
                int num = 0;
                if (i == num++)
                {
                    dgTable.Columns[i].Header = dictionary.Translate("ID");
                    dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else if (i == num++)
                {
                    dgTable.Columns[i].Header = dictionary.Translate("ID");
                    dgTable.Columns[i].CellStyle = rightStyle;
                    dgTable.Columns[i].MinWidth = 30;
                }
                else if (i == num++)
                {
                    dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else if (i == num++)
                {
                    dgTable.Columns[i].Header = dictionary.Translate("Time");
                    dgTable.Columns[i].MinWidth = 120;
                    dgTable.Columns[i].CellStyle = rightStyle;
                    dgTable.Columns[i].SortDirection = ListSortDirection.Ascending;
                }
                else if (i == num++)
                {
                    dgTable.Columns[i].Header = dictionary.Translate("Event");
                    dgTable.Columns[i].CellStyle = leftStyle;
                    dgTable.Columns[i].MinWidth = 150;
                }
                else if (i == num++)
                {
                    dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else if (i == num++)
                {
                    if (cbDetails.IsChecked.GetValueOrDefault())
                    {
                        dgTable.Columns[i].Header = dictionary.Translate("Sender");
                        dgTable.Columns[i].CellStyle = centerStyle;
                        dgTable.Columns[i].MinWidth = 70;
                    }
                    else dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else if (i == num++)
                {
                    dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else if (i == num++)
                {
                    if (cbDetails.IsChecked.GetValueOrDefault())
                    {
                        dgTable.Columns[i].Header = dictionary.Translate("Type");
                        dgTable.Columns[i].CellStyle = centerStyle;
                        dgTable.Columns[i].MinWidth = 70;
                    }
                    else dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else if (i == num++)
                {
                    dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else if (i == num++)
                {
                    if (cbDetails.IsChecked.GetValueOrDefault())
                    {
                        dgTable.Columns[i].Header = dictionary.Translate("State");
                        dgTable.Columns[i].CellStyle = centerStyle;
                        dgTable.Columns[i].MinWidth = 70;
                    }
                    else dgTable.Columns[i].Visibility = Visibility.Collapsed;
                }
                else
                {
                    // With more than one unit, headers start with the abbreviated unit name, so
                    // "main unit" and channel "Temp" give "M.U.: Temp", then a new line and the
                    // unit in brackets.
                    if (numOfUnits > 1) dgTable.Columns[i].Header = FindTextShort(ldData.channelList[i - num].unitNameUser) + ": " + ldData.channelList[i - num].channelNameUser + Environment.NewLine + " [" + ldData.channelList[i - num].channelUnitNameUser + "]";
                    else dgTable.Columns[i].Header = ldData.channelList[i - num].channelNameUser + Environment.NewLine + " [" + ldData.channelList[i - num].channelUnitNameUser + "]";
                    dgTable.Columns[i].CellStyle = rightStyle;
                }
                dgTable.Columns[i].HeaderStyle = headerStyle;
            }
        }

        /// <summary>
        /// Time, Event, Sender, Type and State return without setting Handled, so the DataGrid
        /// sorts those columns itself. The ID and channel columns are sorted numerically by
        /// SortByValue. The first click sorts descending, because a column's direction starts out
        /// null, and each later click toggles it. The indicators on all other columns are cleared.
        /// </summary>
        private void dgTable_Sorting(object sender, DataGridSortingEventArgs e)
        {
            if ((string)e.Column.Header == dictionary.Translate("Time")) return;
            if ((string)e.Column.Header == dictionary.Translate("Event")) return;
            if ((string)e.Column.Header == dictionary.Translate("Sender")) return;
            if ((string)e.Column.Header == dictionary.Translate("Type")) return;
            if ((string)e.Column.Header == dictionary.Translate("State")) return;

            if (e.Column.SortDirection == ListSortDirection.Descending)
            {
                e.Column.SortDirection = ListSortDirection.Ascending;
            }
            else
            {
                e.Column.SortDirection = ListSortDirection.Descending;
            }
            for (int i = 0; i < dgTable.Columns.Count; i++)
            {
                if (e.Column == dgTable.Columns[i])
                {
                    SortByValue(dgTable, i, e.Column.SortDirection.Value);
                }
                else dgTable.Columns[i].SortDirection = null;
            }
            e.Handled = true;
        }
        /// <summary>
        /// Rows with DBNull in the column, or with values that don't both convert to numbers,
        /// compare as equal, so their place is not decided by value.
        /// </summary>
        public void SortByValue(DataGrid dataGrid, int columnId, ListSortDirection direction)
        {
            int compare(DataRow r, DataRow r2)
            {
                double d = -1;
                double d2 = -1;
                if (r[columnId] is DBNull) return 0;
                if (r2[columnId] is DBNull) return 0;
                if (ConvertDouble.TryConvertToDouble(r[columnId].ToString(), ref d) && ConvertDouble.TryConvertToDouble((string)r2[columnId], ref d2))
                {
                    if (direction == ListSortDirection.Ascending)
                        return d.CompareTo(d2);
                    else
                        return d2.CompareTo(d);
                }
                else return 0;
            }

            // Rows are copied in sorted order into a clone of the table, which is then bound.
            // Because dataTable now refers to the clone, later refreshes edit the sorted table.
            // Rebinding regenerates the columns, so the styles are applied again.
            var dt = ((DataView)dataGrid.ItemsSource).Table;
            var c = dt.Clone();   // [1] Cloning so that all columns IN SAME ORDER !!!

            var items = new List<DataRow>();
            foreach (DataRow r in dt.Rows) { items.Add(r); }    // [2] copying from DataTable to List

            items.Sort(compare);  // [3] sorting List (accurate)

            foreach (DataRow r in items) { c.Rows.Add(r.ItemArray); }   // [4] building new table

            dataGrid.ItemsSource = null;
            dataTable = c;
            dataGrid.ItemsSource = dataTable.DefaultView;  // [5] bind
            dgTable.Columns[columnId].SortDirection = direction;
            dataGrid.Items.Refresh();
            ChangeDataGridStyle();
        }

        private void dg_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.Column is DataGridBoundColumn)
            {
                DataGridBoundColumn column = e.Column as DataGridBoundColumn;
                column.Binding = null;
            }
        }
        /// <summary>
        /// Takes the first character of each space-separated word, adds a dot after each, then
        /// upper-cases the result: "main unit" gives "M.U.". An empty string gives an empty result.
        /// </summary>
        private string FindTextShort(string text)
        {
            string name = "";
            bool first = true;
            foreach (var c in text)
            {
                if (first)
                {
                    name = name + c.ToString() + ".";
                    first = false;
                }

                if (c == ' ')
                {
                    first = true;
                }
            }
            name = name.ToUpper();
            return name;
        }
        private void dgTable_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            EnableDisableButtons();
        }

        #region Buttons
        /// <summary>
        /// Demo mode blocks adding. The new event's time is now for a running job, or the job's
        /// start time when the job has a stop time. The timer's refresh is paused while the dialog
        /// runs.
        /// </summary>
        private void btnAddNew_Click(object sender, RoutedEventArgs e)
        {
            if (!licStatus.valid)
            {
                MessageBox.Show(dictionary.Translate("NotAvailableInDemoMode!"), dictionary.Translate("Warning!"));
                return;
            }
            autoRefreshing = false;
            DateTime eventDateTime = DateTime.Now;
            if (databases[currentDbIndex].jobList[currentJobIndex].stopJob != new DateTime()) eventDateTime = databases[currentDbIndex].jobList[currentJobIndex].startJob;
            EventLogger_AddEvent el = new EventLogger_AddEvent(dictionary, mainData, databases[currentDbIndex].jobList[currentJobIndex].identifier, eventDateTime, databases[currentDbIndex].ip);
            el.Owner = this;
            el.ShowButtonSavedEvents = false;
            el.AddEvent();
            EnableDisableButtons();
            autoRefreshing = true;
        }
        /// <summary>
        /// The selected row's column 0 gives the databaseID, and the event is looked up in
        /// eventList. Read-only events are refused with a message instead of opening the edit
        /// dialog.
        /// </summary>
        private void btnEdit_Click(object sender, RoutedEventArgs e)
        {
            autoRefreshing = false;
            if (dgTable.SelectedIndex == -1) return;
            DataRowView drw = dgTable.SelectedItem as DataRowView;
            int id = -1;
            if (int.TryParse((string)drw.Row[0], out id))
            {
                if (eventList != null)
                {
                    var index = eventList.FindIndex(x => x.databaseID == id);
                    if (index != -1)
                    {
                        var ev = eventList[index];
                        if (ev.IsReadOnly)
                        {
                            string mes = dictionary.Translate("CannotEditOrRemoveReadOnlyEvents");
                            MessageBox.Show(mes, dictionary.Translate("Error"));
                        }
                        else
                        {
                            EventLogger_AddEvent el = new EventLogger_AddEvent(dictionary, mainData, databases[currentDbIndex].jobList[currentJobIndex].identifier, ev.Datetime, ev.Text, databases[currentDbIndex].ip);
                            el.Owner = this;
                            el.ShowButtonSavedEvents = false;
                            el.EditEvent(ev);
                        }
                    }
                }
            }
            EnableDisableButtons();
            autoRefreshing = true;
        }
        /// <summary>
        /// The Readonly cell holds a bool converted to text ("True" or "False"), so it is compared
        /// in lower case. After confirmation the event is deleted through eventLogger. The grid row
        /// itself changes only on a later RefreshListView.
        /// </summary>
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            autoRefreshing = false;
            if (dgTable.SelectedIndex != -1)
            {
                DataRowView drw = dgTable.SelectedItem as DataRowView;
                if (drw.Row["Readonly"].ToString().ToLower() == "true")
                {
                    string mes = dictionary.Translate("CannotEditOrRemoveReadOnlyEvents");
                    MessageBox.Show(mes, dictionary.Translate("Error"));
                }
                else
                {
                    if (MyMessageBox.ShowWindow(this, dictionary.Translate("DoYouWantToRemoveEvent?"), dictionary.Translate("Warning")))
                    {
                        int id = -1;
                        if (int.TryParse((string)drw.Row[0], out id))
                        {
                            eventLogger.DeleteEvent(id);
                        }
                    }
                }
            }
            EnableDisableButtons();
            autoRefreshing = true;
        }

        private void btnRecentEvents_Click(object sender, RoutedEventArgs e)
        {
            EventLogger_RecentEvents erw = new EventLogger_RecentEvents(dictionary, mainData, databases[currentDbIndex].jobList[currentJobIndex].identifier, databases[currentDbIndex].ip);
            erw.Owner = this;
            erw.ShowDialog();
        }
        private void btnPrintOut_Click(object sender, RoutedEventArgs e)
        {
            PrintOut();
        }
        /// <summary>
        /// An empty grid prints nothing. Clearing the selection first keeps a highlighted row out
        /// of the captured image.
        /// </summary>
        private void PrintOut()
        {
            if (dgTable == null) return;
            if (dgTable.Items.Count == 0) return;

            dgTable.SelectedIndex = -1;
            Image img = new Image();
            img.Stretch = Stretch.Uniform;
            img.Source = PrepareScreenShot();

            PrintDialog1 pd1 = new PrintDialog1(img, dictionary);
            pd1.Owner = this;
            pd1.ShowDialog();

        }
        /// <summary>
        /// The empty path sends ExportData to the CSV branch with the save dialog.
        /// </summary>
        private void btnExport_Click(object sender, RoutedEventArgs e)
        {
            if (dgTable == null) return;
            ExportData("", true);
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Only the primary-server role can add, edit or remove events. Edit and remove also need a
        /// selected row, and print and export need at least one row. In other roles the print and
        /// export items are left as they are.
        /// </summary>
        private void EnableDisableButtons()
        {
            if (mainData.roleInSystem == RoleInSystem.PrimaryServer)
            {
                btnAddNew.IsEnabled = true;
                if (dgTable != null)
                {
                    if (dgTable.SelectedIndex != -1)
                    {
                        btnEdit.IsEnabled = true;
                        btnRemove.IsEnabled = true;
                    }
                    else
                    {
                        btnEdit.IsEnabled = false;
                        btnRemove.IsEnabled = false;
                    }

                    if (dgTable.Items.Count > 0)
                    {
                        cmPrint.IsEnabled = true;
                        cmExport.IsEnabled = true;
                    }
                    else
                    {
                        cmPrint.IsEnabled = false;
                        cmExport.IsEnabled = false;
                    }                    
                }
            }
            else
            {
                btnAddNew.IsEnabled = false;
                btnEdit.IsEnabled = false;
                btnRemove.IsEnabled = false;
            }
        }
        #endregion
        #region ContextMenu
        /// <summary>
        /// After the user picks channels again, the reader, connection and table are rebuilt for
        /// the indices the dialog set.
        /// </summary>
        private void cmChannels_Click(object sender, RoutedEventArgs e)
        {
            SetupChannels();
            ReloadEventLogger();
        }
        private void cmWindowFrame_Standard_Click(object sender, RoutedEventArgs e)
        {
            if (ldData == null) return;
            ldData.WindowFrameStyle = (int)ResizeBar.WindowFrameStyle.Standard;
            ChangeWindowStyle();
        }
        private void cmWindowFrame_Frame_Click(object sender, RoutedEventArgs e)
        {
            if (ldData == null) return;
            ldData.WindowFrameStyle = (int)ResizeBar.WindowFrameStyle.Frame;
            ChangeWindowStyle();
        }
        private void cmWindowFrame_None_Click(object sender, RoutedEventArgs e)
        {
            if (ldData == null) return;
            ldData.WindowFrameStyle = (int)ResizeBar.WindowFrameStyle.None;
            ChangeWindowStyle();
        }
        /// <summary>
        /// The settings dialog edits ldData directly. The view is re-sorted afterwards because
        /// ReverseSorting may have changed.
        /// </summary>
        private void cmSettingsAll_Click(object sender, RoutedEventArgs e)
        {
            Settings w = new Settings(ldData, dictionary);
            w.Owner = this;
            w.ShowDialog();

            SortByTime();
        }
        #endregion
        /// <summary>
        /// A left click anywhere in the window grid clears the selection, which through
        /// SelectionChanged disables Edit and Remove.
        /// </summary>
        private void Grid_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            dgTable.SelectedIndex = -1;
        }

        /// <summary>
        /// Each filter check box stores its value, forces a full reload and saves. The reload
        /// rebuilds the table and columns, which is how Details shows or hides the sender, type and
        /// state columns.
        /// </summary>
        private void cbDetails_Click(object sender, RoutedEventArgs e)
        {
            ldData.eventLoggerSettings.ShowDetails = cbDetails.IsChecked.Value;
            RefreshListView(true);
            SaveSettings();
        }

        private void cbShowEvents_Click(object sender, RoutedEventArgs e)
        {
            ldData.eventLoggerSettings.HideEvents = !cbShowEvents.IsChecked.Value;
            RefreshListView(true);
            SaveSettings();
        }

        private void cbShowInfo_Click(object sender, RoutedEventArgs e)
        {
            ldData.eventLoggerSettings.HideInfo = !cbShowInfo.IsChecked.Value;
            RefreshListView(true);
            SaveSettings();
        }

        private void cbShowWarnings_Click(object sender, RoutedEventArgs e)
        {
            ldData.eventLoggerSettings.HideWarnings = !cbShowWarnings.IsChecked.Value;
            RefreshListView(true);
            SaveSettings();
        }

        private void cbShowErrors_Click(object sender, RoutedEventArgs e)
        {
            ldData.eventLoggerSettings.HideAlarms = !cbShowErrors.IsChecked.Value;
            RefreshListView(true);
            SaveSettings();
        }

        private void cbShowOnlyActive_Click(object sender, RoutedEventArgs e)
        {
            ldData.eventLoggerSettings.ShowOnlyActive = cbShowOnlyActive.IsChecked.Value;
            RefreshListView(true);
            SaveSettings();
        }

        /// <summary>
        /// Sorts as soon as the grid loads, so the first rows appear in time order.
        /// </summary>
        private void dgTable_Loaded(object sender, RoutedEventArgs e)
        {
            SortByTime();
        }

        /// <summary>
        /// Sorts the view on the hidden TimeStamp column: ascending by default, descending when
        /// ReverseSorting is set. Only the view is sorted; the DataTable's row order stays as it
        /// is.
        /// </summary>
        private void SortByTime()
        {
            dgTable.Items.SortDescriptions.Clear();
            if (ldData.eventLoggerSettings.ReverseSorting) dgTable.Items.SortDescriptions.Add(new SortDescription("TimeStamp", ListSortDirection.Descending));
            else dgTable.Items.SortDescriptions.Add(new SortDescription("TimeStamp", ListSortDirection.Ascending));
            dgTable.Items.Refresh();
        }

        #region DataGridData
        class DataGridData
        {
            List<string> str { get; set; }
        }
        #endregion
        #endregion
    }
}
