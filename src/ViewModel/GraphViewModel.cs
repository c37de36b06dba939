/*
 * Drives a Windows Forms chart of chiller process data that WPF shows through two WindowsFormsHost
 * containers, one per tab, with the one form and chart moved into whichever host the selected tab
 * uses. In the live view each ProcessData.DataUpdated event goes through PaintCharts, which stores
 * the newest elapsed time in currentTime, moves the X window and binds either the in-memory live
 * table or, for windows longer than ProcessData.MaximumDataPoints, a range requested from
 * LogFileReader. The static view requests the whole log or a percentage-selected range from the
 * same reader, and each such request is bound when its DataFetched event reaches OnDataFetched.
 * Bound commands and input checks let the user send a set temperature, rescale either Y axis,
 * change the time window, reset the session or save the log. ViewModelChanged undoes the
 * subscriptions made by the constructor and CreateChart and disposes the chart, form and hosts, so
 * nothing may use the instance afterwards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Forms;
using System.Drawing;
using HRR.Model.Chiller;
using System.Globalization;
using System.Diagnostics;
using System.Data;
using System.Windows.Forms.DataVisualization.Charting;
using System.IO;
using System.Windows.Forms.Integration;
using HRR.Model.FileOperation;
using HRR.View;
using Color = System.Drawing.Color;
using MouseEventArgs = System.Windows.Forms.MouseEventArgs;
using HitTestResult = System.Windows.Forms.DataVisualization.Charting.HitTestResult;

namespace HRR.ViewModel
{
    class GraphViewModel : ViewModel
    {

        /// <summary>
        /// Seconds per minute; SetTimeWindow() also uses it as the one-minute lead kept ahead of
        /// the newest sample, and ValidateInput rejects a window of exactly this length.
        /// </summary>
        private const int MinuteMultiplier = 60;
        /// <summary>
        /// Seconds per hour, used to turn the hours text into seconds in ValidateInput, e.g. 2 h
        /// gives 7200 s.
        /// </summary>
        private const int HourMultiplier = 3600;
        /// <summary>
        /// Upper limit of the time window in seconds: 24 × 3600 = 86400, so 24 h 0 min is accepted
        /// and 24 h 1 min is not.
        /// </summary>
        private const int MaxTimeWindow = 86400;
        /// <summary>
        /// Turns the throttle stopwatch's milliseconds into whole seconds by integer division, e.g.
        /// 43999 ms gives 43.
        /// </summary>
        private const int MilliToWholeDivider = 1000;
        private const int SecondsPerHour = 3600;

        /// <summary>
        /// Series names double as DataTable column names (YValueMembers), as prefixes of
        /// localization keys (name + "LegendText") and as keys of the dictionaries below, so each
        /// series name must exist in all of them.
        /// </summary>
        private const string Temperature = "Temperature";
        private const string OutletPressure = "OutletPressure";
        private const string Di = "Di";
        private const string HeatLoad = "HeatLoad";
        private const string FlowRate = "FlowRate";
        private const string OutletTemperature = "OutletTemperature";
        private const string InletTemperature = "InletTemperature";
        private const string SetTemperature = "SetTemperature";
        private const string Live = "Live";
        private const string Stamp = "stamp";
        private const string Static = "Static";
        /// <summary>
        /// Keys for the axis-wide input limits in minimumDataValues and maximumDataValues: Primary
        /// for the left Y axis, Secondary for the right one.
        /// </summary>
        private const string Primary = "Primary";
        private const string Secondary = "Secondary";
        private const string StartingStripLine = "StartingStripLine";

        /// <summary>
        /// Accepts surrounding spaces, a leading sign and a decimal point, but no thousands
        /// separators or exponents; with the invariant culture used for every parse here, "12.5"
        /// parses while "12,5" and "1e2" do not.
        /// </summary>
        private const NumberStyles DecimalInputStyle = NumberStyles.AllowLeadingWhite | NumberStyles.AllowTrailingWhite | NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint;

        /// <summary>
        /// Background of the set-temperature box: DefaultBrush while the text passes
        /// ValidateSetTemperature, InvalidBrush otherwise.
        /// </summary>
        readonly SolidColorBrush DefaultBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFFFFFF");
        readonly SolidColorBrush InvalidBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FFFF6961");

        /// <summary>
        /// Chart background, and the colour used for axes, labels, grid lines, titles and legend
        /// text.
        /// </summary>
        readonly Color BackColor = ColorTranslator.FromHtml("#FFECF0F3");
        readonly Color ForeColor = ColorTranslator.FromHtml("#FF0073BE");

        /// <summary>
        /// previousMinutes and previousHours keep the last accepted window text so
        /// DefaultTimeWindow can restore it after rejected input; the defaults, 10 min and 0 h,
        /// agree with TimeWindow's 600 s.
        /// </summary>
        private string previousMinutes = "10";
        private string xMinutes = "10";

        private string previousHours = "0";
        private string xHours = "0";

        /// <summary>
        /// Visible span of the live X axis in seconds; 600 = 10 × 60. Changed only by
        /// SetTimeWindow(int).
        /// </summary>
        private int TimeWindow { get; set; } = 600;

        /// <summary>
        /// Texts for the primary Y axis bounds; CreateChart seeds them with the axis's 5 and 45,
        /// and ValidateInput parses them into the axis.
        /// </summary>
        private string yMin;
        private string yMax;

        /// <summary>
        /// Same for the secondary Y axis, seeded with 0 and 2.
        /// </summary>
        private string yMin2;
        private string yMax2;

        /// <summary>
        /// True while the chart is bound to the in-memory live table; false while a long window is
        /// served by the log file reader, so PaintCharts knows which source to refresh.
        /// </summary>
        private bool paintingLiveData = true;

        /// <summary>
        /// Raw text of the set-temperature box; it may hold invalid input, which only changes the
        /// background until the text is sent.
        /// </summary>
        private string setTemperatureInput;

        /// <summary>
        /// Readable times for the static range slider, derived from startTime and endTime by
        /// GetDateTimeFromPercentage.
        /// </summary>
        private string startTimeDateTime;
        private string endTimeDateTime;

        /// <summary>
        /// Static slider end as a percentage of currentTime, 0 to 100; startTime below is the
        /// slider start on the same scale, and the two property setters keep start below end.
        /// </summary>
        private int endTime = 100;

        private string selectedTab;

        private int startTime;

        /// <summary>
        /// Whole seconds to wait between throttled live redraws, set by SetTimeWindow(int) to
        /// TimeWindow / 2000 with integer division: any window under 2000 s gives 0, which redraws
        /// on every update, and 86400 s gives 43.
        /// </summary>
        private int loadingPeriod;

        /// <summary>
        /// Backs StaticEnabled: set once more than 120 s of data exist, cleared by ResetTime.
        /// </summary>
        private bool staticEnabled;

        /// <summary>
        /// Lower limits for manual Y-axis input; ValidateInput reads the Primary entry for the left
        /// axis and the Secondary entry, -50, for the right one.
        /// </summary>
        private readonly Dictionary<string, double> minimumDataValues = new Dictionary<string, double>()
        {
            //Primary Y
            {Temperature, 0 },
            //Secondary Y
            {OutletPressure, 0 },
            {Di, 0 },
            {FlowRate, 0 },
            {HeatLoad, -50 },
            {Primary, 0},
            {Secondary, -50}
        };

        /// <summary>
        /// Number format of each series' value in the click stamp; StampAnnotation indexes this by
        /// every series name on the chart, and each series CreateChart can add has an entry.
        /// </summary>
        private readonly Dictionary<string, string> processDataFormatting = new Dictionary<string, string>()
        {
            {SetTemperature, "F1" },
            {InletTemperature, "F1" },
            {OutletTemperature, "F1" },
            {OutletPressure, "F2" },
            {Di, "F1" },
            {FlowRate, "F1" },
            {HeatLoad, "F1" }
        };
        /// <summary>
        /// Upper limits for manual Y-axis input, read the same way: 70 for the left axis, 100 for
        /// the right.
        /// </summary>
        private readonly Dictionary<string, double> maximumDataValues = new Dictionary<string, double>()
        {
            //Primary Y
            {Temperature, 70 },
            //Secondary Y
            {OutletPressure, 2 },
            {Di, 50 },
            {FlowRate, 20 },
            {HeatLoad, 100 },
            {Primary, 70},
            {Secondary, 100 }
        };

        /// <summary>
        /// Visibility of each series, flipped by clicking its legend entry. OnChartCustomizeLegend
        /// reads it for every legend item, so every series name needs a key here.
        /// </summary>
        private readonly Dictionary<string, bool> visibleData = new Dictionary<string, bool>()
        {
            { SetTemperature, true },
            { InletTemperature, true },
            { OutletTemperature, true },
            { OutletPressure, true },
            { Di, true },
            { FlowRate, true },
            { HeatLoad, true }
        };

        /// <summary>
        /// Line colour of each series; CreateSeries reads it on creation, and a legend click reads
        /// it again to restore a hidden series.
        /// </summary>
        private readonly Dictionary<string, Color> seriesColors = new Dictionary<string, Color>()
        {
            { SetTemperature, Color.Black},
            { InletTemperature, Color.IndianRed},
            { OutletTemperature, Color.Blue },
            { OutletPressure, Color.DarkOliveGreen},
            { Di, Color.Violet},
            { FlowRate, Color.Orange },
            { HeatLoad, Color.DarkBlue}
        };

        private SolidColorBrush setTemperatureBackground;

        /// <summary>
        /// Commands are created by their getters on first read; each setter lets a binding replace
        /// them.
        /// </summary>
        private ICommand setTemperatureCommand;

        private ICommand resetTimePromptCommand;

        private ICommand saveLogPromptCommand;

        private ICommand validateInputCommand;

        private ICommand loadEverythingCommand;

        private ICommand loadSelectionCommand;

        /// <summary>
        /// Live and static tab containers; both live as long as the instance, and the one graphForm
        /// is the Child of whichever one the selected tab uses.
        /// </summary>
        private WindowsFormsHost liveWindowsFormsHost;

        private WindowsFormsHost staticWindowsFormsHost;

        /// <summary>
        /// Reads time ranges of the session log; results are taken from CurrentData when its
        /// DataFetched event reaches OnDataFetched.
        /// </summary>
        private LogFileReader logFileReader;

        /// <summary>
        /// The one Windows Forms form holding the chart in its MainPanel; it is moved between the
        /// two hosts rather than duplicated.
        /// </summary>
        private GraphForm graphForm;

        /// <summary>
        /// The single chart; it has one chart area, so ChartAreas[0] and ChartAreas[Live] name the
        /// same area.
        /// </summary>
        private Chart chart;

        /// <summary>
        /// Measures the time since the last throttled redraw; started in the constructor and
        /// restarted by NewGraphLoadRequired when a redraw is due.
        /// </summary>
        private Stopwatch SelectiveGraphLoading;

        /// <summary>
        /// Seconds from ProcessData.StartTime to the newest live sample, refreshed in PaintCharts;
        /// the slider percentages and the live X window are computed from it.
        /// </summary>
        private double currentTime;

        /// <summary>
        /// Shared by all instances: the first GraphViewModel constructed shows the bypass note and
        /// clears the flag, so later instances skip the note unless other code sets it back to
        /// true.
        /// </summary>
        public static bool newChiller = true;

        /// <summary>
        /// Order matters here: graphForm must exist before InitializeCharts adds the chart to its
        /// panel, and the chart must exist before a DataUpdated event can reach PaintCharts.
        /// </summary>
        public GraphViewModel(string name, MainWindowViewModel shell)
            : base(name, shell)
        {
            if(GraphViewModel.newChiller == true) 
            {
                Shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("BypassNote"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                newChiller = false;
            }
            // Reflect current chiller setup in view 
            SetTemperatureInput = shell.Chiller.Settings.SetTemperature;

            // Initialize containers
            LiveWindowsFormsHost = new WindowsFormsHost();
            StaticWindowsFormsHost = new WindowsFormsHost();

            // Started here so the first throttle interval counts from construction.
            SelectiveGraphLoading = new Stopwatch();
            SelectiveGraphLoading.Start();

            // Create window
            graphForm = new GraphForm();

            // Map forms to containers
            LiveWindowsFormsHost.Child = graphForm;

            // Init Charts
            InitializeCharts();

            //Subscribe to events
            Localization.LanguageChanged += OnLanguageChanged;
            // Removed again in ViewModelChanged, together with the LanguageChanged handler.
            shell.Chiller.ProcessData.DataUpdated += OnDataUpdated;

            // Given the Di-sensor and type flags that also decide in CreateChart which optional
            // series the chart has.
            logFileReader = new LogFileReader(Shell.Chiller.Type.DiSensor, Shell.Chiller.Type.NotZorZ1Type);
            logFileReader.DataFetched += OnDataFetched;
        }

        /// <summary>
        /// Tears the view down: detaches the handlers added in the constructor and CreateChart,
        /// then disposes the chart before its form and the form before the two hosts. Only the
        /// DataUpdated handler is guarded by a null check on Shell.Chiller.
        /// </summary>
        public override void ViewModelChanged()
        {
            chart.MouseDown -= OnChartMouseDown;
            chart.CustomizeLegend -= OnChartCustomizeLegend;
            Localization.LanguageChanged -= OnLanguageChanged;

            if (Shell.Chiller != null)
            {
                Shell.Chiller.ProcessData.DataUpdated -= OnDataUpdated;
            }

            chart.Dispose();
            graphForm.Dispose();

            LiveWindowsFormsHost.Dispose();
            StaticWindowsFormsHost.Dispose();

            logFileReader.DataFetched -= OnDataFetched;
        }

        /// <summary>
        /// Raises PropertyChanged only when a different brush instance arrives, so repeated valid
        /// input does not notify again.
        /// </summary>
        public SolidColorBrush SetTemperatureBackground
        {
            get { return setTemperatureBackground; }
            set
            {
                if (value != setTemperatureBackground)
                {
                    setTemperatureBackground = value;
                    OnPropertyChanged(nameof(SetTemperatureBackground));
                }
            }
        }

        /// <summary>
        /// Notifies on every set, even when the value is unchanged, which PaintCharts does on each
        /// update past 120 s.
        /// </summary>
        public bool StaticEnabled
        {
            get { return staticEnabled; }
            set
            {
                staticEnabled = value;
                OnPropertyChanged(nameof(StaticEnabled));
            }
        }
        /// <summary>
        /// Percentage of currentTime where the static selection starts. Negative values become 0; a
        /// start at or past endTime pushes EndTime to start + 5, e.g. end 50 and start 60 give end
        /// 65. EndTime's setter caps that at 100 and only pushes back while start is still at or
        /// past the new end, so the two setters do not keep calling each other.
        /// </summary>
        public int StartTime
        {
            get { return startTime; }
            set
            {
                if (value < 0)
                {
                    startTime = 0;
                }
                else
                {
                    startTime = value;
                    if (startTime >= endTime)
                    {
                        EndTime = startTime + 5;
                    }
                }
                OnPropertyChanged(nameof(StartTime));
                // Updated after the notification so the readable time follows the new percentage.
                StartTimeDateTime = GetDateTimeFromPercentage(startTime);
            }
        }

        public string EndTimeDateTime
        {
            get { return endTimeDateTime; }
            set
            {
                endTimeDateTime = value;
                OnPropertyChanged(nameof(EndTimeDateTime));
            }
        }

        /// <summary>
        /// Switching tabs moves graphForm between hosts. Leaving Static for Live redraws the live
        /// window at once; entering Static resets the slider and loads the whole log. Any other
        /// change only stores the value, and no PropertyChanged is raised for this property.
        /// </summary>
        public string SelectedTab
        {
            get { return selectedTab; }
            set
            {
                if (selectedTab == Static && value == Live)
                {
                    LiveWindowsFormsHost.Child = graphForm;
                    SetTimeWindow();

                    // Both sides are in seconds; past this threshold the window is requested from
                    // the log file, and OnDataFetched binds the result.
                    if (TimeWindow > ProcessData.MaximumDataPoints && currentTime > ProcessData.MaximumDataPoints)
                    {
                        paintingLiveData = false;

                        // The axis minimum is floored to a whole minute, so it can fall before the
                        // session start: with StartTime 10:00:30 and a minimum of 10:00:00 this
                        // gives -30 s, which the next check turns into 0.
                        double startingSeconds = DateTime.FromOADate(chart.ChartAreas[0].AxisX.Minimum).Subtract(ProcessData.StartTime).TotalSeconds;

                        if (startingSeconds < 0)
                        {
                            startingSeconds = 0;
                        }
                        logFileReader.GetData((int)startingSeconds, (int)currentTime);
                    }
                    else
                    {
                        // Five major X intervals across the window, by integer division, e.g. 600
                        // / 5 = 120 s.
                        chart.ChartAreas[0].AxisX.Interval = TimeWindow / 5;
                        paintingLiveData = true;
                        chart.DataSource = ExtractLiveData(Shell.Chiller.ProcessData.LiveData.Table);
                    }

                    chart.DataBind();
                }

                // With EndTime set to 100 first, StartTime = 0 stays below it and pushes nothing.
                if (value == Static)
                {
                    EndTime = 100;
                    StartTime = 0;
                    
                    // The form moves to the static host before LoadEverything disables it and
                    // requests the full log.
                    StaticWindowsFormsHost.Child = graphForm;
                    LoadEverything();

                    StartTimeDateTime = GetDateTimeFromPercentage(startTime);
                    EndTimeDateTime = GetDateTimeFromPercentage(endTime);
                }
                // Stored last so the checks above compare against the previously selected tab.
                selectedTab = value;
            }
        }

        /// <summary>
        /// Stores any text, then colours the box by ValidateSetTemperature; nothing is sent to the
        /// chiller until SetTemperatureCommand runs.
        /// </summary>
        public string SetTemperatureInput
        {
            get { return setTemperatureInput; }
            set
            {
                setTemperatureInput = value;
                if (!ValidateSetTemperature() )
                {
                    SetTemperatureBackground = InvalidBrush;
                }
                else
                {
                    SetTemperatureBackground = DefaultBrush;
                }
                OnPropertyChanged(nameof(SetTemperatureInput));
            }
        }

        public string StartTimeDateTime
        {
            get { return startTimeDateTime; }
            set
            {
                startTimeDateTime = value;
                OnPropertyChanged(nameof(StartTimeDateTime));
            }
        }

        /// <summary>
        /// Looked up on every read, so the text follows the current language.
        /// </summary>
        public string XWindowErrorMessage
        {
            get
            {
                return Localization.GetLocalizedValue("XWindowErrorMessage");
            }
        }

        /// <summary>
        /// The hour and minute texts take any input; they are checked only when
        /// ValidateInput("TimeWindow") runs.
        /// </summary>
        public string XHours
        {
            get { return xHours; }
            set
            {
                xHours = value;
                OnPropertyChanged(nameof(XHours));
            }
        }

        public string XMinutes
        {
            get { return xMinutes; }
            set
            {
                xMinutes = value;
                OnPropertyChanged(nameof(XMinutes));
            }
        }

        /// <summary>
        /// Y-axis bound texts accept any input; ValidateInput checks and applies them, and empties
        /// them on rejection.
        /// </summary>
        public string YMax
        {
            get { return yMax; }
            set
            {
                yMax = value;
                OnPropertyChanged(nameof(YMax));
            }
        }
        public string YMax2
        {
            get { return yMax2; }
            set
            {
                yMax2 = value;
                OnPropertyChanged(nameof(YMax2));
            }
        }

        public string YMaxErrorMessage
        {
            get
            {
                return Localization.GetLocalizedValue("yMaxErrorMessage");
            }
        }

        public string YMin
        {
            get { return yMin; }
            set
            {
                yMin = value;
                OnPropertyChanged(nameof(YMin));
            }
        }
        public string YMin2
        {
            get { return yMin2; }
            set
            {
                yMin2 = value;
                OnPropertyChanged(nameof(YMin2));
            }
        }

        public int EndTime
        {
            get { return endTime; }
            set
            {
                if (value > 100)
                {
                    endTime = 100;
                }
                else
                {
                    endTime = value;
                    if (startTime >= endTime)
                    {
                        StartTime = endTime - 5;
                    }
                }
                OnPropertyChanged(nameof(EndTime));
                EndTimeDateTime = GetDateTimeFromPercentage(endTime);
            }
        }

        /// <summary>
        /// Tells whether two slider percentages map to different minutes: each is turned into
        /// seconds, added to ProcessData.StartTime and floored to the minute, as LoadSelection does
        /// for the axis. With currentTime 600 s and StartTime 10:00:10, 0 % and 5 % give 10:00:10
        /// and 10:00:40, both 10:00, so the result is false. The parameters hide the fields of the
        /// same name.
        /// </summary>
        private bool IsDistinctTimeWindow(int startTime, int endTime)
        {
            DateTime temporaryMinimum = ProcessData.StartTime;
            temporaryMinimum = GetNormalizedMinimumTime(temporaryMinimum.AddSeconds(GetTimeFromPercentage(startTime)));
            double oldTime = temporaryMinimum.ToOADate();
            temporaryMinimum = ProcessData.StartTime;
            temporaryMinimum = GetNormalizedMinimumTime(temporaryMinimum.AddSeconds(GetTimeFromPercentage(endTime)));
            if (oldTime == temporaryMinimum.ToOADate())
            {
                return false;
            }
            return true;
        }

        public string YMinErrorMessage
        {
            get
            {
                return Localization.GetLocalizedValue("yMinErrorMessage");
            }
        }

        public ICommand LoadEverythingCommand
        {
            get
            {
                if (loadEverythingCommand == null)
                {
                    loadEverythingCommand = new RelayCommand((parameter) =>
                    {
                        LoadEverything();
                    });
                }
                return loadEverythingCommand;
            }
            set { loadEverythingCommand = value; }
        }

        public ICommand LoadSelectionCommand
        {
            get
            {
                if (loadSelectionCommand == null)
                {
                    loadSelectionCommand = new RelayCommand((parameter) =>
                    {
                        LoadSelection();
                    });
                }
                return loadSelectionCommand;
            }
            set { loadSelectionCommand = value; }
        }

        public ICommand SetTemperatureCommand
        {
            get
            {
                if (setTemperatureCommand == null)
                {
                    setTemperatureCommand = new RelayCommand((parameter) =>
                    {
                        SetTemperatureToChiller();
                    });
                }
                return setTemperatureCommand;
            }
            set { setTemperatureCommand = value; }
        }

        public ICommand ResetTimePromptCommand
        {
            get
            {
                if (resetTimePromptCommand == null)
                {
                    resetTimePromptCommand = new RelayCommand((parameter) =>
                    {
                        // The user's answer comes back through OnUserFeedbackReceived with
                        // ConfirmedAction.ResetTime.
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedAction, Localization.GetLocalizedValue("ResetTimePromptText"), false, ViewModelDescriptor.ConfirmedAction.ResetTime, ViewModelDescriptor.ViewType.Shell);
                    });
                }
                return resetTimePromptCommand;
            }
            set { resetTimePromptCommand = value; }
        }

        public ICommand SaveLogPromptCommand
        {
            get
            {
                if(saveLogPromptCommand == null)
                {
                    saveLogPromptCommand = new RelayCommand((parameter) =>
                    {
                        Shell.SaveLog();
                    });
                }
                return saveLogPromptCommand;
            }
            set { saveLogPromptCommand = value; }
        }

        public ICommand ValidateInputCommand
        {
            get
            {
                if (validateInputCommand == null)
                {
                    validateInputCommand = new RelayCommand((parameter) =>
                    {
                        // The parameter names the input to check: YMinPrimary, YMaxPrimary,
                        // YMinSecondary, YMaxSecondary or TimeWindow; any other name does nothing.
                        ValidateInput((string)parameter);
                    });
                }
                return validateInputCommand;
            }
            set { validateInputCommand = value; }
        }

        /// <summary>
        /// Raises PropertyChanged only when a different host is assigned.
        /// </summary>
        public WindowsFormsHost LiveWindowsFormsHost
        {
            get { return liveWindowsFormsHost; }
            set
            {
                if (liveWindowsFormsHost != value)
                {
                    liveWindowsFormsHost = value;
                    OnPropertyChanged(nameof(LiveWindowsFormsHost));
                }
            }
        }

        public WindowsFormsHost StaticWindowsFormsHost
        {
            get { return staticWindowsFormsHost; }
            set
            {
                if (staticWindowsFormsHost != value)
                {
                    staticWindowsFormsHost = value;
                    OnPropertyChanged(nameof(StaticWindowsFormsHost));
                }
            }
        }

        #region Methods

        /// <summary>
        /// Copies the chiller's set temperature into the box on each refresh unless the chiller is
        /// in maintenance, replacing any text the user has not sent yet.
        /// </summary>
        public override void OnChillerRefreshed(object sender, EventArgs e)
        {
            if (!Shell.Chiller.Core.Maintenance)
            {
                SetTemperatureInput = Shell.Chiller.Settings.SetTemperature;
            }
        }

        /// <summary>
        /// Only a confirmed ResetTime prompt acts; declined prompts and other actions are ignored.
        /// </summary>
        public override void OnUserFeedbackReceived(ViewModelDescriptor.ConfirmedAction confirmedAction, bool confirmation)
        {
            if (confirmedAction == ViewModelDescriptor.ConfirmedAction.ResetTime)
            {
                if (confirmation == true)
                {
                    ResetTime();
                }
            }
        }

        /// <summary>
        /// Starts a new session: resets the log file, then process data and live data.
        /// ProcessData.StartTime is read only after these resets, so the X axis and the starting
        /// strip line follow whatever start they leave, and the static tab stays disabled until
        /// PaintCharts again sees more than 120 s.
        /// </summary>
        public void ResetTime()
        {
            Shell.Chiller.ProcessData.LogFileWriter.ResetFile();
            Shell.Chiller.ProcessData.Reset();
            Shell.Chiller.ProcessData.LiveData.Reset();

            Axis xAxis = chart.ChartAreas[0].AxisX;
            xAxis.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime).ToOADate();
            xAxis.Maximum = GetNormalizedMinimumTime(ProcessData.StartTime).AddSeconds(TimeWindow).ToOADate();

            chart.ChartAreas[0].AxisX.Interval = TimeWindow / 5;

            // Index 0 is the starting strip line added first in CreateChart; the click stamp's
            // strip line, when present, sits at index 1.
            chart.ChartAreas[0].AxisX.StripLines[0] = CreateStartingStripLine();

            StaticEnabled = false;
        }

        /// <summary>
        /// Copies the hidden working log to the chosen path and clears only the Hidden attribute on
        /// the copy. Overwrites an existing file. A locked file prompts the user to close it; any
        /// other failure prompts that the log was not saved.
        /// </summary>
        public void SaveFile(string filePath)
        {
            try
            {
                File.Copy(LogFileWriter.GetFilePath(LogFileWriter.FileName), filePath, true);
                FileAttributes attributes = File.GetAttributes(filePath);
                attributes = RemoveAttribute(attributes, FileAttributes.Hidden);
                File.SetAttributes(filePath, attributes);
            }
            catch (Exception ex)
            {
                Shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue(ex is IOException ? "CloseSavingFile" : "LogNotSaved"));
            }
        }

        /// <summary>
        /// Constructs a Chart with predefined design
        /// </summary>
        /// <param name="name"> Chart name </param>
        /// <returns> Chart object </returns>
        private Chart CreateChart(string name)
        {
            // Builds the one chart: a single area named after the chart, a date-time X axis
            // starting at the session start floored to the minute, left and right Y axes, one
            // shared legend, the starting strip line and the series this chiller type has.
            Chart chart = new Chart()
            {
                Name = name,
                BackColor = BackColor,
                ForeColor = ForeColor,
                Dock = DockStyle.Fill,
                AntiAliasing = AntiAliasingStyles.None
            };

            chart.Padding = Padding.Empty;

            chart.ChartAreas.Add(new ChartArea()
            {
                Name = name,
                BackColor = BackColor,
                IsSameFontSizeForAllAxes = true
            });

            chart.ChartAreas[name].AxisX.LineColor = ForeColor;
            chart.ChartAreas[name].AxisX.MajorTickMark.LineColor = ForeColor;
            chart.ChartAreas[name].AxisY.MajorTickMark.LineColor = ForeColor;
            chart.ChartAreas[name].AxisY2.MajorTickMark.LineColor = ForeColor;
            chart.ChartAreas[name].AxisY.LineColor = ForeColor;
            chart.ChartAreas[name].AxisY2.LineColor = ForeColor;
            chart.ChartAreas[name].AxisX.MajorGrid.LineColor = ForeColor;
            chart.ChartAreas[name].AxisY.MajorGrid.LineColor = ForeColor;
            // The secondary Y axis carries OutletPressure and, when present, HeatLoad.
            chart.ChartAreas[name].AxisY2.Enabled = AxisEnabled.True;

            //Setting initial X values
            chart.ChartAreas[name].AxisX.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime).ToOADate();
            chart.ChartAreas[name].AxisX.Maximum = GetNormalizedMinimumTime(ProcessData.StartTime).AddSeconds(TimeWindow).ToOADate();
            chart.ChartAreas[name].AxisX.IntervalType = DateTimeIntervalType.Seconds;
            chart.ChartAreas[name].AxisX.Interval = TimeWindow / 5;
            chart.ChartAreas[name].AxisX.LabelStyle.Format = "HH:mm:ss";
            chart.ChartAreas[name].AxisX.LabelStyle.ForeColor = ForeColor;

            chart.ChartAreas[name].AxisY.LabelStyle.ForeColor = ForeColor;
            chart.ChartAreas[name].AxisY2.LabelStyle.ForeColor = ForeColor;

            chart.ChartAreas[name].AxisX.TitleAlignment = StringAlignment.Center;
            chart.ChartAreas[name].AxisX.TitleForeColor = ForeColor;
            chart.ChartAreas[name].AxisX.Title = Localization.GetLocalizedWord("Time") + " [hh:mm:ss]";

            // Initial primary range 5 to 45; the YMin and YMax texts set below mirror these
            // numbers, as YMin2 and YMax2 mirror the secondary 0 to 2.
            chart.ChartAreas[name].AxisY.Minimum = 5;
            chart.ChartAreas[name].AxisY.Maximum = 45;
            chart.ChartAreas[name].AxisY.TitleAlignment = StringAlignment.Center;
            chart.ChartAreas[name].AxisY.TitleForeColor = ForeColor;
            chart.ChartAreas[name].AxisY2.Title = "[MPa]";

            chart.ChartAreas[name].AxisX.TitleFont = new Font("Segoe UI", 10f);
            chart.ChartAreas[name].AxisY.TitleFont = new Font("Segoe UI", 10f);
            chart.ChartAreas[name].AxisY2.TitleFont = new Font("Segoe UI", 10f);

            chart.ChartAreas[name].AxisY2.TitleForeColor = ForeColor;
            chart.ChartAreas[name].AxisY2.Minimum = 0;
            chart.ChartAreas[name].AxisY2.Maximum = 2;

            YMin = "5";
            YMax = "45";
            YMin2 = "0";
            YMax2 = "2";

            // The primary axis starts with a step of 5; SetPrimaryInterval changes it after manual
            // scaling.
            chart.ChartAreas[0].AxisY.Interval = 5;
            chart.ChartAreas[0].AxisY.MajorGrid.LineDashStyle = ChartDashStyle.DashDotDot;
            chart.ChartAreas[0].AxisY2.MajorGrid.Enabled = false;

            // One legend, named Temperature, which CreateSeries assigns to every series; its items
            // are restyled in OnChartCustomizeLegend.
            chart.Legends.Add(new Legend()
            {
                Name = Temperature,
                Docking = Docking.Top,
                Alignment = StringAlignment.Center,
                BackColor = Color.Transparent,
                ForeColor = ForeColor,
                LegendStyle = LegendStyle.Table,
                BorderWidth = 1,
                BorderColor = ForeColor,
                Title = Localization.GetLocalizedValue("GraphSelection"),
                TitleForeColor = ForeColor,
                Font = new Font("Segoe UI", 8f)
            });

            // Added before any other strip line, so it stays at index 0.
            chart.ChartAreas[name].AxisX.StripLines.Add(CreateStartingStripLine());

            // Series order matters: Series[0], OutletTemperature, is the one OnChartMouseDown
            // searches for the nearest point. These four series are always present.
            chart.Series.Add(CreateSeries(OutletTemperature, AxisType.Primary, Localization.GetLocalizedValue("OutletTemperatureLegendText")));
            chart.Series.Add(CreateSeries(InletTemperature, AxisType.Primary, Localization.GetLocalizedValue("InletTemperatureLegendText")));
            chart.Series.Add(CreateSeries(OutletPressure, AxisType.Secondary, Localization.GetLocalizedValue("OutletPressureLegendText")));
            chart.Series.Add(CreateSeries(SetTemperature, AxisType.Primary, Localization.GetLocalizedValue("SetTemperatureLegendText")));

            // Each axis title lists one unit per group of series on that axis, extended below for
            // the optional series.
            string yTitle = "[°C]";
            // FlowRate and HeatLoad exist only with this type flag, Di only with a Di sensor.
            if (Shell.Chiller.Type.NotZorZ1Type)
            {
                chart.Series.Add(CreateSeries(FlowRate, AxisType.Primary, Localization.GetLocalizedValue("FlowRateLegendText")));
                chart.Series.Add(CreateSeries(HeatLoad, AxisType.Secondary, Localization.GetLocalizedValue("HeatLoadLegendText")));
                chart.ChartAreas[name].AxisY2.Title = "[kW]   |    [MPa]";
                yTitle += "       |       [L / min]";
            }
            if (Shell.Chiller.Type.DiSensor)
            {
                chart.Series.Add(CreateSeries(Di, AxisType.Primary, Localization.GetLocalizedValue("DiLegendText")));
                yTitle += "     |        [µS/cm]";
            }
            chart.ChartAreas[name].AxisY.Title = yTitle;
            // Both handlers are detached in ViewModelChanged.
            chart.MouseDown += OnChartMouseDown;
            chart.CustomizeLegend += OnChartCustomizeLegend;
            return chart;
        }

        /// <summary>
        /// Constructs chart series with predefined design
        /// </summary>
        /// <returns> Series object </returns>
        private Series CreateSeries(string name, AxisType axisType, string legendText)
        {
            // Binds by column name: the X value comes from a DateTime column holding OLE dates and
            // the Y value from the column named like the series. seriesColors must contain the
            // name, and LegendText is looked up from the name, as OnLanguageChanged does.
            return new Series()
            {
                Name = name,
                ChartType = SeriesChartType.FastLine,
                XValueType = ChartValueType.DateTime,
                BorderWidth = 2,
                Color = seriesColors[name],
                LegendText = Localization.GetLocalizedValue(name + "LegendText"),
                Legend = Temperature,
                XValueMember = "DateTime",
                YValueMembers = name,
                YAxisType = axisType
            };
        }

        /// <summary>
        /// Creates StripLine which indicates the beginning of current session
        /// </summary>
        /// <returns> StripLine object </returns>
        private StripLine CreateStartingStripLine()
        {
            // Interval 0 draws a single one-second strip at the session start instead of a
            // repeating pattern; its label shows the start time.
            return new StripLine()
            {
                Interval = 0,
                IntervalOffset = ProcessData.StartTime.ToOADate(),
                StripWidth = 1,
                StripWidthType = DateTimeIntervalType.Seconds,
                IntervalType = DateTimeIntervalType.Seconds,
                BackColor = Color.Blue,
                Text = ProcessData.StartTime.ToString("HH:mm:ss")
            };
        }

        /// <summary>
        /// Restores the last accepted hour and minute texts and re-applies TimeWindow, which
        /// rejected input never changed, forcing a repaint. The fields are written directly, so the
        /// notifications are raised explicitly afterwards.
        /// </summary>
        private void DefaultTimeWindow()
        {
            xHours = previousHours;
            xMinutes = previousMinutes;
            SetTimeWindow(TimeWindow);
            OnPropertyChanged(nameof(XHours));
            OnPropertyChanged(nameof(XMinutes));
        }

        /// <summary>
        /// Trims a live table to the visible window plus one earlier row. Scanning from the newest
        /// row down, it finds the latest row before the axis minimum and drops every row before
        /// that one, on a copy, so the live table is untouched. Rows at minutes 0 to 9 with the
        /// minimum at minute 5: row 4 is found and rows 0 to 3 are dropped. If no row from index 1
        /// up lies before the minimum, the table is returned as it is.
        /// </summary>
        private DataTable ExtractLiveData(DataTable table)
        {
            //Check if entire log needs to be loaded into the chart
            for (int i = table.Rows.Count - 1; i > 0; i--)
            {
                // DateTime cells are read as double OLE dates so they compare directly with the
                // axis minimum.
                if ((double)table.Rows[i]["DateTime"] < chart.ChartAreas[0].AxisX.Minimum)
                {
                    DataTable modifiableTable = table.Copy();

                    for (int j = 0; j < i; j++)
                    {
                        modifiableTable.Rows.RemoveAt(0);
                    }
                    return modifiableTable;
                }
            }
            return table;
        }

        /// <summary>
        /// Turns a slider percentage into a time: 25 % of a currentTime of 3600 s is StartTime plus
        /// 900 s, formatted with the invariant full date and short time pattern.
        /// </summary>
        private string GetDateTimeFromPercentage(int percent)
        {
            double fractionalPercent = percent / 100d;

            return ProcessData.StartTime.AddSeconds(currentTime * fractionalPercent).ToString("f", CultureInfo.InvariantCulture);

        }

        /// <summary>
        /// Floors a time to the start of its minute by subtracting milliseconds, then seconds:
        /// 14:23:47.250 becomes 14:23:00.
        /// </summary>
        private DateTime GetNormalizedMinimumTime(DateTime dateTime)
        {
            dateTime = dateTime.AddMilliseconds(-dateTime.Millisecond);
            return dateTime.AddSeconds(-dateTime.Second);
        }

        /// <summary>
        /// Same percentage in whole seconds, truncated: 33 % of 1000.0 s is 330.
        /// </summary>
        private int GetTimeFromPercentage(int percent)
        {
            double fractionalPercent = percent / 100d;

            return (int)(currentTime * fractionalPercent);

        }

        /// <summary>
        /// Inits charts with predefined design
        /// </summary>
        private void InitializeCharts()
        {
            // The chart is named Live, which also names its single chart area.
            chart = CreateChart(Live);

            graphForm.MainPanel.Controls.Add(chart);
        }

        /// <summary>
        /// Shows the whole session: resets the slider to 0–100 %, marks the shell busy and disables
        /// the form until OnDataFetched restores both, requests seconds 0 to currentTime and sizes
        /// the axis from the floored start to the floored current time. A one-hour span gives
        /// labels every 3600 / 5 = 720 s.
        /// </summary>
        private void LoadEverything()
        {
            EndTime = 100;
            StartTime = 0;

            Shell.IsBusy = true;
            graphForm.Enabled = false;

            logFileReader.GetData(0, (int)currentTime);

            chart.ChartAreas[0].AxisX.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime).ToOADate();
            chart.ChartAreas[0].AxisX.Maximum = GetNormalizedMinimumTime(ProcessData.StartTime.AddSeconds(currentTime)).ToOADate();
            
            chart.ChartAreas[0].AxisX.Interval = DateTime.FromOADate(chart.ChartAreas[0].AxisX.Maximum).Subtract(DateTime.FromOADate(chart.ChartAreas[0].AxisX.Minimum)).TotalSeconds / 5;
        }

        /// <summary>
        /// Loads only the slider range. A range whose ends fall in the same minute is refused with
        /// a prompt, since its floored axis minimum and maximum would be equal; otherwise it
        /// follows the same busy, request and axis steps as LoadEverything.
        /// </summary>
        private void LoadSelection()
        {
            if (!IsDistinctTimeWindow(startTime, endTime))
            {
                Shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("SelectionLoadError"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                return;
            }

            Shell.IsBusy = true;
            graphForm.Enabled = false;

            logFileReader.GetData(GetTimeFromPercentage(startTime), GetTimeFromPercentage(endTime));

            chart.ChartAreas[0].AxisX.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime.AddSeconds(GetTimeFromPercentage(startTime))).ToOADate();
            chart.ChartAreas[0].AxisX.Maximum = GetNormalizedMinimumTime(ProcessData.StartTime.AddSeconds(GetTimeFromPercentage(endTime))).ToOADate();
            chart.ChartAreas[0].AxisX.Interval = DateTime.FromOADate(chart.ChartAreas[0].AxisX.Maximum).Subtract(DateTime.FromOADate(chart.ChartAreas[0].AxisX.Minimum)).TotalSeconds / 5;
            
        }

        /// <summary>
        /// Relabels what carries localized text: series legends by their names, the legend title
        /// and the X axis title. The Y titles hold only units and stay as they are.
        /// </summary>
        private void OnLanguageChanged(object sender, EventArgs e)
        {
            foreach (var series in chart.Series)
            {
                series.LegendText = Localization.GetLocalizedValue(series.Name + "LegendText");
            }
            chart.Legends[0].Title = Localization.GetLocalizedValue("GraphSelection");
            chart.ChartAreas[0].AxisX.Title = Localization.GetLocalizedWord("Time") + " [hh:mm:ss]";
        }

        /// <summary>
        /// Every live update goes through PaintCharts, which throttles itself.
        /// </summary>
        private void OnDataUpdated(object sender, EventArgs e)
        {
            PaintCharts();
        }

        /// <summary>
        /// Completes every log-file request from either tab: binds the fetched table, redraws, then
        /// clears the busy state and re-enables the form.
        /// </summary>
        private void OnDataFetched(object sender, EventArgs e)
        {
            chart.DataSource = logFileReader.CurrentData.Table;
            chart.DataBind();
            chart.Update();

            Shell.IsBusy = false;
            graphForm.Enabled = true;
        }

        /// <summary>
        /// Handles three kinds of click: a legend entry toggles its series, the stamp callout
        /// removes the stamp, and a click in the plot area or on a point pins a stamp at the
        /// nearest sample of Series[0].
        /// </summary>
        private void OnChartMouseDown(object sender, MouseEventArgs e)
        {
            HitTestResult result = chart.HitTest(e.X, e.Y);


            if (result != null)
            {
                if (result.Object != null)
                {
                    LegendItem legendItem = result.Object as LegendItem;
                    if (legendItem != null)
                    {
                        Series series = chart.Series[legendItem.SeriesName];

                        // Flipped before the colour change; the legend's look follows the same
                        // flag in OnChartCustomizeLegend.
                        visibleData[legendItem.SeriesName] = !visibleData[legendItem.SeriesName];

                        if (series != null)
                        {
                            if (visibleData[legendItem.SeriesName])
                            {
                                series.Color = seriesColors[legendItem.SeriesName];
                            }
                            else
                            {
                                // Hidden series are made transparent rather than removed, so the
                                // legend entry stays clickable and the stamp still lists their
                                // values.
                                series.Color = Color.Transparent;
                            }
                        }
                    }


                    if (result.Object is Annotation)
                    {
                        chart.Annotations.Clear();
                        // Removes the stamp's strip line, which sits at index 1 after the starting
                        // strip line.
                        chart.ChartAreas[0].AxisX.StripLines.RemoveAt(1);
                    }

                    if (result.Object is ChartArea || result.Object is DataPoint)
                    {
                        // Pixel column converted to an OLE date on the X axis.
                        double value = chart.ChartAreas[0].AxisX.PixelPositionToValue(e.X);

                        Series firstSeries = chart.Series[0];

                        //set up closest point
                        if (firstSeries != null && firstSeries.Points.Count > 0)
                        {
                            // Nearest sample by X distance only. Ties go to the earliest index.
                            // A click while the first series has no points pins nothing.
                            double[] distance = new double[firstSeries.Points.Count];

                            for (int i = 0; i < firstSeries.Points.Count; i++)
                            {
                                distance[i] = Math.Abs(value - firstSeries.Points[i].XValue);
                            }

                            int closest = Array.IndexOf(distance, distance.Min());

                            CalloutAnnotation dataPointAnnotation = new CalloutAnnotation();

                            dataPointAnnotation.AxisX = chart.ChartAreas[0].AxisX;
                            dataPointAnnotation.AxisY = chart.ChartAreas[0].AxisY;
                            dataPointAnnotation.X = firstSeries.Points[closest].XValue;
                            // Anchored at the current maximum of the primary Y axis, the top of
                            // the plot.
                            dataPointAnnotation.Y = chart.ChartAreas[0].AxisY.Maximum;
                            // StampAnnotation reads this same index from every series, which works
                            // because all series are bound from the rows of one data source.
                            dataPointAnnotation.Text = StampAnnotation(firstSeries.Points[closest].XValue, closest);
                            dataPointAnnotation.Alignment = ContentAlignment.TopLeft;
                            dataPointAnnotation.Name = Stamp;

                            // Only one stamp exists at a time: an earlier callout and its strip
                            // line at index 1 are removed first.
                            if (chart.Annotations.Count > 0)
                            {
                                chart.Annotations.Clear();
                                chart.ChartAreas[0].AxisX.StripLines.RemoveAt(1);
                            }

                            // Green, one second wide, at the stamped sample's time.
                            StripLine stampStripLine = new StripLine()
                            {
                                Interval = 0,
                                IntervalOffset = firstSeries.Points[closest].XValue,
                                StripWidth = 1,
                                StripWidthType = DateTimeIntervalType.Seconds,
                                IntervalType = DateTimeIntervalType.Seconds,
                                BackColor = Color.Green
                            };

                            chart.Annotations.Add(dataPointAnnotation);
                            chart.ChartAreas[0].AxisX.StripLines.Add(stampStripLine);

                            // Redraws the chart and recalculates annotation positions so the new
                            // callout shows at once.
                            chart.Update();
                            chart.UpdateAnnotations();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Styles the text cell, Cells[1], of each legend item after the chart builds the legend:
        /// visible series get the chart colours, and HeatLoad gets an extra note line; hidden
        /// series are marked with a pale red background and black text.
        /// </summary>
        private void OnChartCustomizeLegend(object sender, CustomizeLegendEventArgs e)
        {
            foreach (LegendItem legendItem in e.LegendItems)
            {
                if (visibleData[legendItem.SeriesName])
                {
                    legendItem.Cells[1].BackColor = Color.Transparent;
                    legendItem.Cells[1].ForeColor = ForeColor;
                    if (legendItem.SeriesName == HeatLoad)
                    {
                        legendItem.Cells[1].Text = legendItem.Cells[1].Text + "\n\r" + Localization.GetLocalizedValue("HeatLoadNoteText");
                    }
                }
                else
                {
                    legendItem.Cells[1].BackColor = Color.PaleVioletRed;
                    legendItem.Cells[1].ForeColor = Color.Black;
                }
            }
        }

        /// <summary>
        /// Runs on every live update. It records the newest elapsed time, enables the static tab
        /// after 120 s and, when the throttle allows or forceLoad is set and the static tab is not
        /// shown, moves the live window and chooses the data source. It expects LiveData.Time to
        /// hold at least one sample.
        /// </summary>
        private void PaintCharts(bool forceLoad = false)
        {
            int last = Shell.Chiller.ProcessData.LiveData.Time.Count - 1;

            currentTime = Shell.Chiller.ProcessData.LiveData.Time[last];

            if (currentTime > 120)
            {
                StaticEnabled = true;
            }

            // NewGraphLoadRequired runs first, so its stopwatch restarts even while the static tab
            // is open; the static view keeps its loaded range.
            if (NewGraphLoadRequired(forceLoad) && SelectedTab != Static)
            {
                SetTimeWindow();

                //Live Data
                if (paintingLiveData && chart.DataSource != null)
                {
                    // Refreshes the trimmed live table on each redraw while live data is the
                    // source.
                    chart.DataSource = ExtractLiveData(Shell.Chiller.ProcessData.LiveData.Table);
                }

                // First redraw: nothing is bound yet, so live data becomes the source.
                if (chart.DataSource == null)
                {
                    chart.DataSource = ExtractLiveData(Shell.Chiller.ProcessData.LiveData.Table);
                    paintingLiveData = true;
                }

                // Same threshold as when returning to the Live tab: a long window past that much
                // elapsed time is requested from the log, from the axis minimum (never below 0 s)
                // to now, and OnDataFetched binds it.
                if (TimeWindow > ProcessData.MaximumDataPoints && currentTime > ProcessData.MaximumDataPoints)
                {
                paintingLiveData = false;

                    double startingSeconds = DateTime.FromOADate(chart.ChartAreas[0].AxisX.Minimum).Subtract(ProcessData.StartTime).TotalSeconds;

                    if (startingSeconds < 0)
                    {
                        startingSeconds = 0;
                    }
                    logFileReader.GetData((int)startingSeconds, (int)currentTime);
                }
                else if (!paintingLiveData)
                {
                    // The window is back under the threshold, for example after a shorter window
                    // was chosen, so the live table is bound again.
                    chart.DataSource = ExtractLiveData(Shell.Chiller.ProcessData.LiveData.Table);
                    paintingLiveData = true;
                }

                chart.DataBind();
        }
        }

        /// <summary>
        /// Throttles redraws. Returns true at once when loadingPeriod is 0 or a load is forced,
        /// without touching the stopwatch. Otherwise a redraw is due once the elapsed whole seconds
        /// exceed loadingPeriod, and the stopwatch restarts. With loadingPeriod 43, 43999 ms gives
        /// 43 and waits; 44000 ms gives 44 and redraws.
        /// </summary>
        private bool NewGraphLoadRequired(bool forceLoad = false)
        {
            if (loadingPeriod == 0 | forceLoad)
            {
                return true;
            }
            if (SelectiveGraphLoading.ElapsedMilliseconds / MilliToWholeDivider > loadingPeriod)
            {
                SelectiveGraphLoading.Reset();
                SelectiveGraphLoading.Start();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Clears the given bits and keeps all others: removing Hidden from Hidden | Archive leaves
        /// Archive.
        /// </summary>
        private FileAttributes RemoveAttribute(FileAttributes attributes, FileAttributes attributesToRemove)
        {
            return attributes & ~attributesToRemove;
        }

        //Manual y-axis manipulation
        private void SetPrimaryInterval()
        {
            // Spans under 10 units get a 0.5 step, wider ones a step of 5: 20 to 28 shows 17 grid
            // lines, 5 to 45 shows 9.
            if (chart.ChartAreas[0].AxisY.Maximum - chart.ChartAreas[0].AxisY.Minimum < 10)
            {
                chart.ChartAreas[0].AxisY.Interval = 0.5;
            }
            else
            {
                chart.ChartAreas[0].AxisY.Interval = 5;
            }
        }
        /// <summary>
        /// Same rule for the secondary axis; once a bound is set, a 0 to 2 range gets the 0.5 step.
        /// </summary>
        private void SetSecondaryInterval()
        {


            if (chart.ChartAreas[0].AxisY2.Maximum - chart.ChartAreas[0].AxisY2.Minimum < 10)
            {
                chart.ChartAreas[0].AxisY2.Interval = 0.5;
            }
            else
            {
                chart.ChartAreas[0].AxisY2.Interval = 5;
            }
        }

        /// <summary>
        /// Sends the typed set temperature to the chiller. It is refused while customer rights are
        /// on; invalid text brings a fading prompt and the box falls back to the chiller's current
        /// value.
        /// </summary>
        private void SetTemperatureToChiller()
        {
            if (Shell.Chiller.OperationStatus.CustomerRights)
            {
                Shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("CustomerRightsOn"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                return;
            }

            if (ValidateSetTemperature())
            {
                // Cannot fail here, since ValidateSetTemperature parsed the same text with the
                // same style and culture.
                double.TryParse(setTemperatureInput, DecimalInputStyle, CultureInfo.InvariantCulture, out double temperature);

                // The setting is sent in hundredths as a four-digit hex 16-bit value, with
                // Convert.ToInt16 rounding to the nearest integer, while the box then shows the
                // value floored to 0.1. Example: 12.57 gives 1257, sent as "04E9", and the box
                // shows 12.5.
                UserSetting.WriteSettings[(int)SettingConstants.Setting.TempSp] = Convert.ToInt16(temperature * 100).ToString("X4");

                //floor temperature to 0.1
                SetTemperatureInput = (Math.Floor(temperature * 10) / 10).ToString("F1", CultureInfo.InvariantCulture);

                // The requested settings are stored first, then the SetSettings command is given
                // to the chiller.
                Shell.Chiller.Settings.SetRequestedSettings(UserSetting.WriteSettings);
                Shell.Chiller.AcceptCommand(HrrConstants.Commands.SetSettings);
            }
            else
            {
                Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, Localization.GetLocalizedValue("setTemperatureErrorMessage"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                SetTemperatureInput = Shell.Chiller.Settings.SetTemperature;
            }
        }

        /// <summary>
        /// Valid means the text parses with DecimalInputStyle under the invariant culture and lies
        /// within the TempSp limits in HrrConstants, both ends inclusive.
        /// </summary>
        private bool ValidateSetTemperature()
        {
            if (!double.TryParse(setTemperatureInput, DecimalInputStyle, CultureInfo.InvariantCulture, out double result))
            {
                return false;
            }

            if (result < HrrConstants.MinimumSettingLimit[SettingConstants.Setting.TempSp] || result > HrrConstants.MaximumSettingLimit[SettingConstants.Setting.TempSp])
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Places the live window. Once currentTime is within a minute of the window's end it
        /// scrolls, from now minus TimeWindow to now plus one minute, both floored to the minute;
        /// before that the window stays anchored at the floored session start. With TimeWindow 600
        /// and currentTime 700 s, the axis runs from start + 100 s to start + 760 s, floored, with
        /// labels every 660 / 5 = 132 s.
        /// </summary>
        private void SetTimeWindow()
        {
            if (currentTime > TimeWindow - MinuteMultiplier)
            {
                chart.ChartAreas[0].AxisX.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime.AddSeconds(currentTime - TimeWindow)).ToOADate();
                chart.ChartAreas[0].AxisX.Maximum = GetNormalizedMinimumTime(ProcessData.StartTime.AddSeconds(currentTime + MinuteMultiplier)).ToOADate();
                chart.ChartAreas[0].AxisX.Interval = (TimeWindow + MinuteMultiplier) / 5;
            }
            else
            {
                chart.ChartAreas[0].AxisX.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime).ToOADate();
                chart.ChartAreas[0].AxisX.Maximum = GetNormalizedMinimumTime(ProcessData.StartTime).AddSeconds(TimeWindow).ToOADate();
                chart.ChartAreas[0].AxisX.Interval = TimeWindow / 5;
            }
        }

        /// <summary>
        /// Applies a new window length: sets the minimum at once, extends the maximum only while
        /// the window is longer than the elapsed time, and forces a repaint, in which
        /// SetTimeWindow() places the full window unless the static tab is shown. loadingPeriod is
        /// updated afterwards, e.g. 3600 / 2000 = 1 s.
        /// </summary>
        private void SetTimeWindow(int seconds)
        {
            TimeWindow = seconds;
            if (currentTime - TimeWindow < 0)
            {
                chart.ChartAreas[0].AxisX.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime).ToOADate();
            }
            else
            {
                chart.ChartAreas[0].AxisX.Minimum = GetNormalizedMinimumTime(ProcessData.StartTime.AddSeconds(currentTime - TimeWindow)).ToOADate();
            }

            if (TimeWindow > currentTime)
            {
                chart.ChartAreas[0].AxisX.Maximum = GetNormalizedMinimumTime(ProcessData.StartTime).AddSeconds(TimeWindow).ToOADate();
            }
            chart.ChartAreas[0].AxisX.Interval = TimeWindow / 5;

            PaintCharts(forceLoad: true);

            loadingPeriod = TimeWindow / 2000;
        }

        /// <summary>
        /// Builds the callout text: the time in the current culture's full date and time pattern,
        /// then each series' localized name and its value at the given index in its
        /// processDataFormatting format. Every series must have a point at that index. Lines are
        /// separated by "\n\r".
        /// </summary>
        private string StampAnnotation(double OADate, int index)
        {
            string message = Localization.GetLocalizedWord("Time") + ":  " + DateTime.FromOADate(OADate).ToString("F") + "\n\r";

            foreach (Series series in chart.Series)
            {
                message = message + Localization.GetLocalizedValue(series.Name + "LegendText") + ":  " + series.Points[index].YValues[0].ToString(processDataFormatting[series.Name], CultureInfo.InvariantCulture) + "\n\r";
            }

            return message;
        }

        /// <summary>
        /// Validates Y-axis (both) and X-axis manual input, allowing user to scale axes manually
        /// </summary>
        /// <param name="propertyName"></param>
        private void ValidateInput(string propertyName)
        {
            // Each Y case parses the text, checks it against the axis-wide limits and the opposite
            // bound of the same axis as currently set on the chart, rounds it to 0.1 and applies
            // it. Rejected input empties the text and prompts with the limit, even when the cause
            // was the ordering check.
            switch (propertyName)
            {
                case "YMinPrimary":
                    if (!double.TryParse(yMin, DecimalInputStyle, CultureInfo.InvariantCulture, out double tempYMin))
                    {
                        YMin = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMinErrorMessage + "> " + minimumDataValues[Primary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    // The minimum must lie in 0 to 70 and stay below the axis's current maximum;
                    // with the maximum at 45, 45 is refused and 12.34 becomes 12.3.
                    if (tempYMin < minimumDataValues[Primary] || tempYMin > maximumDataValues[Primary] || tempYMin >= chart.ChartAreas[0].AxisY.Maximum)
                    {
                        YMin = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMinErrorMessage + "> " + minimumDataValues[Primary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    tempYMin = Math.Round(tempYMin, 1);

                    // The field is written, not the property, so no PropertyChanged is raised for
                    // the rounded text.
                    yMin = tempYMin.ToString(CultureInfo.InvariantCulture);

                    chart.ChartAreas[0].AxisY.Minimum = tempYMin;

                    SetPrimaryInterval();

                    break;
                case "YMaxPrimary":
                    if (!double.TryParse(yMax, DecimalInputStyle, CultureInfo.InvariantCulture, out double tempYMax))
                    {
                        YMax = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMaxErrorMessage + "< " + maximumDataValues[Primary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    // The maximum must lie in 0 to 70 and stay above the axis's current minimum.
                    if (tempYMax < minimumDataValues[Primary] || tempYMax > maximumDataValues[Primary] || tempYMax <= chart.ChartAreas[0].AxisY.Minimum)
                    {
                        YMax = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMaxErrorMessage + "< " + maximumDataValues[Primary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    tempYMax = Math.Round(tempYMax, 1);

                    yMax = tempYMax.ToString(CultureInfo.InvariantCulture);

                    chart.ChartAreas[0].AxisY.Maximum = tempYMax;

                    SetPrimaryInterval();

                    break;

                case "YMinSecondary":
                    if (!double.TryParse(yMin2, DecimalInputStyle, CultureInfo.InvariantCulture, out double tempYMin2))
                    {
                        YMin2 = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMinErrorMessage + "> " + minimumDataValues[Secondary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    // Secondary limits are -50 to 100, again checked against the opposite bound
                    // currently on the axis.
                    if (tempYMin2 < minimumDataValues[Secondary] || tempYMin2 > maximumDataValues[Secondary] || tempYMin2 >= chart.ChartAreas[0].AxisY2.Maximum)
                    {
                        YMin2 = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMinErrorMessage + "> " + minimumDataValues[Secondary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    tempYMin2 = Math.Round(tempYMin2, 1);

                    yMin2 = tempYMin2.ToString(CultureInfo.InvariantCulture);

                    chart.ChartAreas[0].AxisY2.Minimum = tempYMin2;

                    SetSecondaryInterval();

                    break;

                case "YMaxSecondary":
                    if (!double.TryParse(yMax2, DecimalInputStyle, CultureInfo.InvariantCulture, out double tempYMax2))
                    {
                        YMax2 = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMaxErrorMessage + "< " + maximumDataValues[Secondary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    if (tempYMax2 < minimumDataValues[Secondary] || tempYMax2 > maximumDataValues[Secondary] || tempYMax2 <= chart.ChartAreas[0].AxisY2.Minimum)
                    {
                        YMax2 = string.Empty;
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, this.YMaxErrorMessage + "< " + maximumDataValues[Secondary].ToString(CultureInfo.InvariantCulture), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    tempYMax2 = Math.Round(tempYMax2, 1);

                    yMax2 = tempYMax2.ToString(CultureInfo.InvariantCulture);

                    chart.ChartAreas[0].AxisY2.Maximum = tempYMax2;

                    SetSecondaryInterval();

                    break;

                // The window is hours plus minutes, at most 24 h. Exactly one minute is rejected
                // because SetTimeWindow() scrolls with a one-minute lead. A window of 0 seconds
                // still passes; negative counts are rejected. On rejection, the last accepted
                // values are restored.
                case "TimeWindow":
                    if (!int.TryParse(xHours, NumberStyles.Integer, CultureInfo.InvariantCulture, out int hours) || !int.TryParse(xMinutes, NumberStyles.Integer, CultureInfo.InvariantCulture, out int minutes))
                    {
                        DefaultTimeWindow();
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, XWindowErrorMessage, false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    if (hours > 24 || minutes > 59 || hours < 0 || minutes < 0)
                    {
                        DefaultTimeWindow();
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, XWindowErrorMessage, false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    // E.g. 1 h 30 min gives 3600 + 1800 = 5400 s; 24 h 0 min gives exactly 86400
                    // and passes.
                    int seconds = hours * HourMultiplier + minutes * MinuteMultiplier;

                    if (seconds > MaxTimeWindow || seconds == MinuteMultiplier)
                    {
                        DefaultTimeWindow();
                        Shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, XWindowErrorMessage, false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        return;
                    }

                    // Applies the window and repaints first; only then do the texts become the new
                    // fallback for DefaultTimeWindow.
                    SetTimeWindow(seconds);

                    previousHours = xHours;
                    previousMinutes = xMinutes;
                    break;

                default:
                    break;
            }
        }



        #endregion
    }
}
