/*
 * Shell view model for the main window: it hosts one swappable sub view model, owns the serial
 * link to a chiller, and routes prompts and answers between the user and the views. A port refresh
 * from ComPorts ends in OnComPortsFetched, which may start an automatic search on chillerSearcher.
 * Its ChillerConnectionCompleted event reaches OnChillerConnectionCompleted, which builds a new
 * Chiller, rewires its events and starts communication. PromptUser sets bound trigger properties
 * and remembers the pending action; EvaluateUserFeedback later sends the answer to this class or
 * to the current sub view. The flags forceAutoConnect, isBooting, Disconnecting and connectionMode
 * carry state between these handlers, so the order in which they are set matters.
 */
using HRR.Model;
using HRR.Model.Chiller;
using HRR.Model.Communication;
using HRR.Model.FileOperation;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Reflection;
using System.Windows;
using System.Windows.Input;

namespace HRR.ViewModel
{
    /// <summary>
    /// Holds the one Chiller object and the sub view model shown in the grid cell given by the
    /// SubViewModelGrid* and SubViewModelZIndex properties.
    /// </summary>
    public class MainWindowViewModel : ViewModel
    {
        #region Properties

        public bool ChillerIsConnected
        {
            get { return chillerIsConnected; }
            set
            {
                // Only a real change runs the side effects, so assigning the same value twice
                // neither repeats the reconnection logic nor raises events.
                if (chillerIsConnected != value)
                {
                    // A link that was up and drops while not booting and not during a
                    // user-requested disconnect resets to the About screen, clears
                    // forceAutoConnect and refreshes the ports. A new connection skips the block.
                    if (chillerIsConnected && !isBooting && !Disconnecting)
                    {
                        ChangeViewModel(ViewModelDescriptor.ViewName.About);
                        forceAutoConnect = false;
                        comPorts.RefreshComPorts();
                    }

                    // The field is written after the drop check above, so that check still sees
                    // the old value.
                    chillerIsConnected = value;

                    if (chillerIsConnected)
                    {
                        // Inactive parts of the window are drawn fully opaque while a link exists
                        // and at InactiveOpacityHigh (0.3) without one.
                        InactiveOpacity = 1;
                    }
                    else
                    {
                        InactiveOpacity = InactiveOpacityHigh;
                        // On a drop, the mode chosen in OnUserFeedbackReceived runs once: Manual
                        // reconnects to ActiveComPort, Auto refreshes the ports so
                        // OnComPortsFetched can search automatically.
                        if (connectionMode == ConnectionMode.Manual) chillerSearcher.ManuallyConnectChiller(ActiveComPort);
                        if (connectionMode == ConnectionMode.Auto) comPorts.RefreshComPorts();
                        // Reset so a later drop does not repeat the pending reconnection.
                        connectionMode = ConnectionMode.None;
                    }

                    OnPropertyChanged("ChillerIsConnected");
                    // ChillerNotConnected has no field of its own, so bindings only re-read it
                    // through this extra notification.
                    OnPropertyChanged("ChillerNotConnected");

                    // Cleared after every change, so one Disconnecting flag covers exactly one
                    // transition.
                    Disconnecting = false;
                }
            }
        }

        /// <summary>
        /// Inverse of ChillerIsConnected for bindings that need the negated value.
        /// </summary>
        public bool ChillerNotConnected
        {
            get { return !chillerIsConnected; }
        }

        /// <summary>
        /// Set true by PromptUser for ConfirmedInformation prompts and back to false by
        /// UserInformationConfirmedCommand.
        /// </summary>
        public bool ConfirmedUserInformationTrigger
        {
            get { return confirmedUserInformationTrigger; }
            set
            {
                confirmedUserInformationTrigger = value;
                OnPropertyChanged("ConfirmedUserInformationTrigger");
            }
        }

        /// <summary>
        /// Set true just before a requested Disconnect so the drop that follows skips the
        /// unexpected-loss handling in the ChillerIsConnected setter.
        /// </summary>
        public bool Disconnecting { get; set; }

        /// <summary>
        /// True while a ConfirmedAction prompt waits for an answer; EvaluateUserFeedback clears it
        /// together with RequestUserFeedbackTrigger.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public bool LanguageSelectionOpened
        {
            get { return languageSelectionOpened; }
            set
            {
                languageSelectionOpened = value;
                OnPropertyChanged("LanguageSelectionOpened");
            }
        }

        public bool ShowCommunicationFeedback
        {
            get { return showCommunicationFeedback; }
            set
            {
                showCommunicationFeedback = value;
                OnPropertyChanged("ShowCommunicationFeedback");
            }
        }

        public bool RequestUserFeedbackTrigger
        {
            get { return requestUserFeedbackTrigger; }
            set
            {
                requestUserFeedbackTrigger = value;
                OnPropertyChanged("RequestUserFeedbackTrigger");
            }
        }

        public bool ShowMessageHistory
        {
            get { return showMessageHistory; }
            set
            {
                showMessageHistory = value;
                OnPropertyChanged("ShowMessageHistory");
            }
        }

        /// <summary>
        /// The five placement properties are set together by LoadDefaultSubViewModelSize,
        /// LoadSmallSubViewModelSize and FullScreenSubViewModel, and notify only on a real change.
        /// </summary>
        public int SubViewModelGridColumn
        {
            get { return subViewModelGridColumn; }
            set
            {
                if (subViewModelGridColumn != value)
                {
                    subViewModelGridColumn = value;
                    OnPropertyChanged("SubViewModelGridColumn");
                }
            }
        }

        public int SubViewModelGridColumnSpan
        {
            get { return subViewModelGridColumnSpan; }
            set
            {
                if (subViewModelGridColumnSpan != value)
                {
                    subViewModelGridColumnSpan = value;
                    OnPropertyChanged("SubViewModelGridColumnSpan");
                }
            }
        }

        public int SubViewModelGridRow
        {
            get { return subViewModelGridRow; }
            set
            {
                if (subViewModelGridRow != value)
                {
                    subViewModelGridRow = value;
                    OnPropertyChanged("SubViewModelGridRow");
                }
            }
        }

        public int SubViewModelGridRowSpan
        {
            get { return subViewModelGridRowSpan; }
            set
            {
                if (subViewModelGridRowSpan != value)
                {
                    subViewModelGridRowSpan = value;
                    OnPropertyChanged("SubViewModelGridRowSpan");
                }
            }
        }

        public int SubViewModelZIndex
        {
            get { return subViewModelZIndex; }
            set
            {
                if (subViewModelZIndex != value)
                {
                    subViewModelZIndex = value;
                    OnPropertyChanged("SubViewModelZIndex");
                }
            }
        }

        /// <summary>
        /// Starts at InactiveOpacityHigh from its field initializer, so the window opens dimmed
        /// until a chiller connects.
        /// </summary>
        public double InactiveOpacity
        {
            get { return inactiveOpacity; }
            set
            {
                inactiveOpacity = value;
                OnPropertyChanged("InactiveOpacity");
            }
        }

        public string ActiveComPort
        {
            get { return activeComPort; }
            set
            {
                // Compares the raw value with the stored long name, so a short name such as "COM3"
                // still passes and gets resolved again.
                if (activeComPort != value)
                {
                    if (value != null)
                    {
                        // Stores the full listed name, for example "COM3" becomes "USB Serial Port
                        // (COM3)"; a name absent from ComPorts resolves to null.
                        activeComPort = LengthenComPortName(value);
                    }
                    else
                    {
                        // A null assignment is stored as an empty string.
                        activeComPort = "";
                    }
                    OnPropertyChanged("ActiveComPort");
                }
            }
        }

        /// <summary>
        /// Each localized text property looks up its value on every read, so a language change only
        /// needs a PropertyChanged to refresh a binding.
        /// </summary>
        public string AutoConnectionFailedText
        {
            get { return Localization.GetLocalizedValue("AutoConnectionFailedText"); }
        }

        public string AutoConnectionText
        {
            get { return Localization.GetLocalizedValue("AutoConnectionText"); }
        }

        /// <summary>
        /// Grows by one timestamped entry each time PromptUser is called with log set to true.
        /// </summary>
        public string CommunicationFeedbackHistory
        {
            get { return communicationFeedbackHistory; }
            set
            {
                communicationFeedbackHistory = value;
                OnPropertyChanged("CommunicationFeedbackHistory");
            }
        }

        /// <summary>
        /// Only PromptUser writes this, for FadingInformation prompts.
        /// </summary>
        public string CommunicationFeedback
        {
            get { return communicationFeedback; }
            private set
            {
                communicationFeedback = value;
                OnPropertyChanged("CommunicationFeedback");
            }
        }

        /// <summary>
        /// Accumulates every ConfirmedInformation message until the user confirms;
        /// UserInformationConfirmedCommand then empties it.
        /// </summary>
        public string ConfirmedUserInformation
        {
            get { return confirmedUserInformation; }
            set
            {
                confirmedUserInformation = value;
                OnPropertyChanged("ConfirmedUserInformation");
            }
        }

        public string DataUsageText
        {
            get { return Localization.GetLocalizedValue("DataUsageText"); }
        }

        public string DisconnectionWarningText
        {
            get { return Localization.GetLocalizedValue("DisconnectionWarningText"); }
        }

        public string FirmwareVersion
        {
            get { return Localization.GetLocalizedValue("FirmwareVersion"); }
        }

        /// <summary>
        /// Version of the executing assembly, read through reflection on every call.
        /// </summary>
        public static string MonitoringSoftVersion
        {
            get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        public string ProductNumberText
        {
            get { return Localization.GetLocalizedValue("ProductNumber"); }
        }

        public string SerialNumberText
        {
            get { return Localization.GetLocalizedValue("SerialNumber"); }
        }

        public string UserFeedbackRequestMessage
        {
            get { return userFeedbackRequestMessage; }
            set
            {
                userFeedbackRequestMessage = value;
                OnPropertyChanged("UserFeedbackRequestMessage");
            }
        }

        /// <summary>
        /// Refreshes the COM ports to trigger an automatic connection when no chiller is connected
        /// </summary>
        public void AutoConnectChiller()
        {
            // Only refreshes the ports; the automatic search itself starts in OnComPortsFetched
            // when forceAutoConnect is still true.
            if (ChillerIsConnected == false)
            {
                comPorts.RefreshComPorts();
            }
        }

        /// <summary>
        /// Each command getter builds its RelayCommand on first use and then returns the cached
        /// instance; the public setters replace it.
        /// </summary>
        public ICommand AutoConnectChillerCommand
        {
            get
            {
                if (autoConnectChillerCommand == null)
                {
                    autoConnectChillerCommand = new RelayCommand(parameter => AutoConnectChiller());
                }
                return autoConnectChillerCommand;
            }
            set
            {
                autoConnectChillerCommand = value;
            }
        }

        public ICommand ChangeViewCommand
        {
            get
            {
                if (changeViewCommand == null)
                {
                    // The command parameter is cast to string and used as the view name.
                    changeViewCommand = new RelayCommand(parameter => ChangeViewModel((string)parameter));
                }
                return changeViewCommand;
            }
        }

        public ICommand DisconnectCommand
        {
            get
            {
                if (disconnectCommand == null)
                {
                    // Disconnecting is not immediate: the user is asked first, and passing this
                    // view's ViewType makes EvaluateUserFeedback route the answer to
                    // OnUserFeedbackReceived here.
                    disconnectCommand = new RelayCommand(parameter => PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedAction, DisconnectionWarningText, false, ViewModelDescriptor.ConfirmedAction.Disconnection, ViewType));
                }
                return disconnectCommand;
            }
        }

        public ICommand EvaluateUserFeedbackCommand
        {
            get
            {
                if (evaluateUserFeedbackCommand == null)
                {
                    // The parameter "Confirm" means yes; any other value, null included, counts as
                    // a refusal.
                    evaluateUserFeedbackCommand = new RelayCommand(parameter => EvaluateUserFeedback((string)parameter));
                }
                return evaluateUserFeedbackCommand;
            }
        }

        public ICommand HideMessageHistoryCommand
        {
            get
            {
                if (hideMessageHistoryCommand == null)
                {
                    hideMessageHistoryCommand = new RelayCommand(parameter =>
                    {
                        ShowMessageHistory = false;
                        // Hiding the history returns the sub view to the default layout.
                        LoadDefaultSubViewModelSize();
                    });
                }
                return hideMessageHistoryCommand;
            }
            set { hideMessageHistoryCommand = value; }
        }

        public ICommand ManualConnectChillerCommand
        {
            get
            {
                if (manualConnectChillerCommand == null)
                {
                    manualConnectChillerCommand = new RelayCommand(parameter =>
                    {
                        // Connecting elsewhere while a link is up drops that link, so the user
                        // confirms first; otherwise the searcher tries ActiveComPort directly.
                        if (ChillerIsConnected)
                        {
                            PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedAction, DisconnectionWarningText, false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewType);
                        }
                        else
                        {
                            chillerSearcher.ManuallyConnectChiller(ActiveComPort);
                        }
                    });
                }
                return manualConnectChillerCommand;
            }
            set { manualConnectChillerCommand = value; }
        }

        public ICommand RefreshPortsCommand
        {
            get
            {
                if (refreshPortsCommand == null)
                {
                    refreshPortsCommand = new RelayCommand(parameter =>
                    {
                        // With forceAutoConnect false, the next OnComPortsFetched shows a
                        // refreshed-ports message instead of searching; the handler then sets it
                        // back to true.
                        forceAutoConnect = false;
                        comPorts.RefreshComPorts();
                    });
                }
                return refreshPortsCommand;
            }
        }

        public ICommand SetLanguageCommand
        {
            get
            {
                if (setLanguageCommand == null)
                {
                    setLanguageCommand = new RelayCommand(parameter =>
                    {
                        SetLanguage((string)parameter);
                    });
                }
                return setLanguageCommand;
            }
            set { setLanguageCommand = value; }
        }

        public ICommand ShowMessageHistoryCommand
        {
            get
            {
                if (showMessageHistoryCommand == null)
                {
                    showMessageHistoryCommand = new RelayCommand(parameter => {
                        ShowMessageHistory = true;
                        // Showing the history switches the sub view to the small layout.
                        LoadSmallSubViewModelSize();
                    });
                }
                return showMessageHistoryCommand;
            }
            set { showMessageHistoryCommand = value; }
        }

        public ICommand SwitchOperationCommand
        {
            get
            {
                if (switchOperationCommand == null)
                {
                    // Needs a Chiller, which exists only after a successful connection.
                    switchOperationCommand = new RelayCommand(p => Chiller.AcceptCommand(HrrConstants.Commands.SwitchOperation));
                }
                return switchOperationCommand;
            }
            set { switchOperationCommand = value; }
        }

        public ICommand SwitchMaintenanceCommand
        {
            get
            {
                if (switchMaintenanceCommand == null)
                {
                    switchMaintenanceCommand = new RelayCommand(p => Chiller.AcceptCommand(HrrConstants.Commands.SwitchMaintenance));
                }
                return switchMaintenanceCommand;
            }
            set { switchMaintenanceCommand = value; }
        }

        public ICommand UserInformationConfirmedCommand
        {
            get
            {
                if (userInformationConfirmedCommand == null)
                {
                    userInformationConfirmedCommand = new RelayCommand(parameter =>
                    {
                        // Both the trigger and the accumulated text are reset so the next
                        // confirmed information starts empty.
                        ConfirmedUserInformationTrigger = false;
                        ConfirmedUserInformation = "";
                    });
                }
                return userInformationConfirmedCommand;
            }
            set { userInformationConfirmedCommand = value; }
        }

        public List<string> ComPorts
        {
            // Returns the list held by comPorts, so it reflects the latest refresh.
            get { return comPorts.Ports; }
        }

        /// <summary>
        /// Replaced on every successful connection in OnChillerConnectionCompleted.
        /// </summary>
        public Chiller Chiller
        {
            get { return chiller; }
            set
            {
                chiller = value;
                OnPropertyChanged("Chiller");
            }
        }

        public ViewModel CurrentViewModel
        {
            get { return currentViewModel; }
            set
            {
                if (currentViewModel != value)
                {
                    currentViewModel = value;
                    // Listeners get the new view's name before bindings learn of the change.
                    SubViewModelChanged?.Invoke(this, new SubViewModelChangedEventArgs(value.Name));
                    OnPropertyChanged("CurrentViewModel");
                }
            }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// The shell passes null as its own shell to the base class.
        /// </summary>
        public MainWindowViewModel(string name, Localization localization, ComPorts comPorts) : base(name, null)
        {
            // Subscribed before anything else so connection results are never missed.
            chillerSearcher.ChillerConnectionCompleted += OnChillerConnectionCompleted;
            this.localization = localization;
            this.comPorts = comPorts;

            // The welcome screen opens in the full-screen layout; OnStartButtonPressed later
            // switches to the default layout.
            FullScreenSubViewModel();
            CurrentViewModel = ViewModelFactory.CreateViewModel(ViewModelDescriptor.ViewName.Welcome, this);
            // This subscription moves to each new sub view in ChangeViewModel.
            ChillerCreated += CurrentViewModel.OnChillerCreated;
            (CurrentViewModel as WelcomeViewModel).StartButtonPressed += OnStartButtonPressed;

            // Hooked after the comPorts field is set, because the handler reads ComPorts through
            // it.
            comPorts.ComPortsFetched += OnComPortsFetched;
            Localization.LanguageChanged += OnLanguageChanged;
        }
        #endregion Constructors

        #region Accesssors/mutators
        public void PromptUser(ViewModelDescriptor.UserPrompts promptType, string message, bool log = false, ViewModelDescriptor.ConfirmedAction confirmedAction = ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType viewType = ViewModelDescriptor.ViewType.Shell)
        {
            // The appended line break keeps accumulated confirmed messages on separate lines.
            message += "\r\n";
            this.viewType = viewType;
            // Every call overwrites the stored action and view type, informational prompts
            // included, with defaults ManualConnection and Shell.
            this.confirmedAction = confirmedAction;
            // The "f" format gives the full date with a short time ahead of each history entry.
            if (log) CommunicationFeedbackHistory += DateTime.Now.ToString("f") + "\n\r" + message + "\n\r\n\r";
            switch (promptType)
            {
                case ViewModelDescriptor.UserPrompts.FadingInformation:
                    CommunicationFeedback = message;
                    ShowCommunicationFeedback = false;
                    // Setting false then true makes the binding see a change even when it was
                    // already true, so the fading message starts again.
                    ShowCommunicationFeedback = true;
                    break;

                case ViewModelDescriptor.UserPrompts.ConfirmedInformation:
                    // Appended, not replaced, so several messages pile up until the user confirms
                    // them.
                    ConfirmedUserInformation += message;
                    ConfirmedUserInformationTrigger = true;
                    break;

                case ViewModelDescriptor.UserPrompts.ConfirmedAction:
                    UserFeedbackRequestMessage = message;
                    // The shell stays busy until EvaluateUserFeedback receives the answer.
                    IsBusy = true;
                    RequestUserFeedbackTrigger = true;
                    break;

                default: break;
            }
        }

        /// <summary>
        /// Handles answers to prompts raised with this view's ViewType; other answers go to the
        /// current sub view.
        /// </summary>
        public override void OnUserFeedbackReceived(ViewModelDescriptor.ConfirmedAction confirmedAction, bool confirmation)
        {
            switch (confirmedAction)
            {
                case ViewModelDescriptor.ConfirmedAction.ManualConnection:
                    if (confirmation)
                    {
                        // A Broker exists only when a chiller was created by an earlier
                        // connection.
                        if (Chiller.Broker != null)
                        {
                            // Example: lastConnectedPort "USB Serial Port (COM3)" and
                            // ActiveComPort "USB Serial Port (COM5)" disconnect COM3; the drop
                            // then lets the ChillerIsConnected setter connect COM5 because
                            // connectionMode is Manual.
                            if (ActiveComPort != lastConnectedPort)
                            {
                                Disconnecting = true;
                                Chiller.AcceptCommand(HrrConstants.Commands.Disconnect);
                                ChangeViewModel(ViewModelDescriptor.ViewName.About);
                            }
                            else
                            {
                                // Choosing the port already in use does nothing and leaves
                                // connectionMode unchanged, so no reconnection follows.
                                break;
                            }
                        }
                        connectionMode = ConnectionMode.Manual;
                    }
                    break;

                case ViewModelDescriptor.ConfirmedAction.Disconnection:
                    if (confirmation)
                    {
                        Disconnecting = true;
                        Chiller.AcceptCommand(HrrConstants.Commands.Disconnect);
                        // connectionMode stays None here, so nothing reconnects after this drop.
                        ChangeViewModel(ViewModelDescriptor.ViewName.About);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Raises both names so bindings on the chiller data and on the shell re-read them after
        /// each chiller refresh.
        /// </summary>
        public override void OnChillerRefreshed(object sender, EventArgs e)
        {
            OnPropertyChanged("Chiller");
            OnPropertyChanged("Shell");
        }
        #endregion Accessors/mutators

        #region Methods

        /// <summary>
        /// Default layout: row 5, column 2, spanning 5 rows and 54 columns at z-index 0.
        /// </summary>
        public void LoadDefaultSubViewModelSize()
        {
            SubViewModelGridRow = DefaultSubViewModelGridRow;
            SubViewModelGridColumn = DefaultSubViewModelGridColumn;
            SubViewModelGridColumnSpan = DefaultSubViewModelGridColumnSpan;
            SubViewModelGridRowSpan = DefaultSubViewModelGridRowSpan;
            SubViewModelZIndex = DefaultSubViewModelZIndex;
        }

        /// <summary>
        /// Builds a header of date, time, product number, serial number, firmware version and the
        /// given settings; fields are joined with ";" so each lands in its own CSV cell, and ";;"
        /// leaves one empty cell between pairs.
        /// </summary>
        public CommunicationLogFileWriter SaveCommunicationLog(string settings)
        {
            string baseLog = (
                DateTime.Now.ToShortDateString() + "    " + DateTime.Now.ToLongTimeString() + "\n\r" +
                "Product Number:;" + Chiller.Type.ProductNumber + ";;" +
                "Serial Number:;" + Chiller.Type.SerialNumber + ";;" +
                "Firmware Version:;" + Chiller.Type.FirmwareVersion + "\n\r" +
                settings + "\n\r"
            );

            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = "csv files (*.csv)|*.csv",
                FilterIndex = 1,
                RestoreDirectory = true
            };
            // The dialog result is not checked; whatever FileName holds goes to the writer inside
            // the try block.
            dialog.ShowDialog();

            try
            {
               return new CommunicationLogFileWriter(dialog.FileName, baseLog);
            }

            catch (Exception ex)
            {
                // Only an IOException prompts the user; every failure returns null so the caller
                // gets no writer.
                if (ex is System.IO.IOException)
                {
                    PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("CloseSavingFile"));
                }
                return null;
            }
        }

        /// <summary>
        /// Saves the running log to a path the user chooses. An IOException prompts the user to
        /// close the file. Any other failure, a cancelled dialog included, prompts that the log was
        /// not saved.
        /// </summary>
        public void SaveLog()
        {
            SaveFileDialog dialog = new SaveFileDialog
            {
                Filter = "csv files (*.csv)|*.csv",
                FilterIndex = 1,
                RestoreDirectory = true
            };
            dialog.ShowDialog();

            try
            {
                LogFileWriter.SaveFile(dialog.FileName);
            }

            catch (Exception ex)
            {
                PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue(ex is System.IO.IOException ? "CloseSavingFile" : "LogNotSaved"));
            }
        }

        /// <summary>
        /// Sets the broker's ShutDown flag, sends Disconnect, then cleans up the log writer, in
        /// that order.
        /// </summary>
        public void ShutDown()
        {
            if (Chiller != null)
            {
                try
                {
                    // The empty catch below lets closing continue even if any of these three steps
                    // throws.
                    Chiller.Broker.ShutDown = true;
                    Chiller.AcceptCommand(HRR.Model.Chiller.HrrConstants.Commands.Disconnect);
                    Chiller.ProcessData.LogFileWriter.CleanUp(false);
                }
                catch
                {
                }
            }
        }
        #endregion Methods

        #region Private
        /// <summary>
        /// Decides what the ChillerIsConnected setter does after the next drop: None nothing, Auto
        /// a port refresh, Manual a reconnect to ActiveComPort.
        /// </summary>
        private enum ConnectionMode
        {
            None,
            Auto,
            Manual,
        }

        #region Contants
        /// <summary>
        /// Placement values are cells of the main window grid.
        /// </summary>
        private const int DefaultSubViewModelGridRow = 5;
        private const int DefaultSubViewModelGridRowSpan = 5;
        private const int DefaultSubViewModelGridColumn = 2;
        private const int DefaultSubViewModelGridColumnSpan = 54;
        private const int DefaultSubViewModelZIndex = 0;

        // Full screen
        private const int FullscreenSubViewModelGridRow = 0;
        /// <summary>
        /// Full screen covers 16 rows by 57 columns from the top left, with z-index 9999 so it
        /// stacks above the rest of the grid.
        /// </summary>
        private const int FullscreenSubViewModelGridRowSpan = 16;
        private const int FullscreenSubViewModelGridColumn = 0;
        private const int FullscreenSubViewModelGridColumnSpan = 57;
        private const int FullscreenSubViewModelZIndex = 9999;

        // Small modal
        private const int SmallSubViewModelGridRow = 5;
        /// <summary>
        /// The small layout keeps the default row 5 but starts at column 14, spanning 4 rows and 42
        /// columns.
        /// </summary>
        private const int SmallSubViewModelGridRowSpan = 4;
        private const int SmallSubViewModelGridColumn = 14;
        private const int SmallSubViewModelGridColumnSpan = 42;
        private const int SmallSubViewModelZIndex = 0;

        // Other
        private const double DefaultDouble = 0;
        /// <summary>
        /// Opacity used for inactive parts while no chiller is connected.
        /// </summary>
        private const double InactiveOpacityHigh = 0.3;
        #endregion Constants

        #region Fields
        private readonly Localization localization;
        private readonly ComPorts comPorts;
        /// <summary>
        /// One searcher serves the whole lifetime; its results come back through
        /// ChillerConnectionCompleted.
        /// </summary>
        private ChillerSearcher chillerSearcher = new ChillerSearcher();

        private int subViewModelGridRow;
        private int subViewModelGridRowSpan;
        private int subViewModelGridColumn;
        private int subViewModelGridColumnSpan;
        private int subViewModelZIndex;
        private double inactiveOpacity = InactiveOpacityHigh;

        private bool requestUserFeedbackTrigger;
        private bool confirmedUserInformationTrigger;
        private bool isBusy;
        private bool chillerIsConnected;
        private bool languageSelectionOpened;
        /// <summary>
        /// True by default; a refresh runs with it false only once, because OnComPortsFetched
        /// restores it, and an unexpected drop also clears it so the refresh that follows does not
        /// search.
        /// </summary>
        private bool forceAutoConnect = true;
        private bool showCommunicationFeedback;
        private bool showMessageHistory;

        /// <summary>
        /// True until the first connection result, which then shows no prompt.
        /// </summary>
        private bool isBooting = true;
        /// <summary>
        /// Full name of the port of the current chiller, compared with ActiveComPort before a
        /// manual connection.
        /// </summary>
        private string lastConnectedPort;

        private string confirmedUserInformation = "";
        private string activeComPort;
        private string communicationFeedbackHistory;
        private string communicationFeedback;
        private string userFeedbackRequestMessage;

        /// <summary>
        /// Both values come from the last PromptUser call and steer EvaluateUserFeedback.
        /// </summary>
        private ViewModelDescriptor.ConfirmedAction confirmedAction;
        private ViewModel currentViewModel;
        private Chiller chiller;
        private ViewModelDescriptor.ViewType viewType;
        private ConnectionMode connectionMode = ConnectionMode.None;

        private ICommand disconnectCommand;
        private ICommand evaluateUserFeedbackCommand;
        private ICommand hideMessageHistoryCommand;
        private ICommand manualConnectChillerCommand;
        private ICommand refreshPortsCommand;
        private ICommand setLanguageCommand;
        private ICommand showMessageHistoryCommand;
        private ICommand switchOperationCommand;
        private ICommand switchMaintenanceCommand;
        private ICommand userInformationConfirmedCommand;
        private ICommand autoConnectChillerCommand;
        private ICommand changeViewCommand;
        #endregion Fields

        /// <summary>
        /// Raised with the new view's name on each sub view swap.
        /// </summary>
        public event EventHandler<SubViewModelChangedEventArgs> SubViewModelChanged;
        /// <summary>
        /// Raised after a new Chiller is assigned and before its communication starts; the current
        /// sub view subscribes through ChangeViewModel.
        /// </summary>
        public event EventHandler<EventArgs> ChillerCreated;

        /// <summary>
        /// Small layout: row 5, column 14, spanning 4 rows and 42 columns at z-index 0.
        /// </summary>
        private void LoadSmallSubViewModelSize()
        {
            SubViewModelGridRow = SmallSubViewModelGridRow;
            SubViewModelGridColumn = SmallSubViewModelGridColumn;
            SubViewModelGridColumnSpan = SmallSubViewModelGridColumnSpan;
            SubViewModelGridRowSpan = SmallSubViewModelGridRowSpan;
            SubViewModelZIndex = SmallSubViewModelZIndex;
        }

        /// <summary>
        /// Used by the constructor so the welcome screen covers the whole window.
        /// </summary>
        private void FullScreenSubViewModel()
        {
            SubViewModelGridRow = FullscreenSubViewModelGridRow;
            SubViewModelGridColumn = FullscreenSubViewModelGridColumn;
            SubViewModelGridColumnSpan = FullscreenSubViewModelGridColumnSpan;
            SubViewModelGridRowSpan = FullscreenSubViewModelGridRowSpan;
            SubViewModelZIndex = FullscreenSubViewModelZIndex;
        }

        private void SetLanguage(string languageIdentifier)
        {
            // Switching raises LanguageChanged, which reaches OnLanguageChanged; the selector then
            // closes.
            localization.SwitchLanguage(languageIdentifier);
            LanguageSelectionOpened = false;
        }

        private void EvaluateUserFeedback(string feedback)
        {
            IsBusy = false;
            RequestUserFeedbackTrigger = false;
            bool userFeedback = (feedback == "Confirm");    // false if denied
            // A prompt raised with this view's own ViewType is answered here; any other goes to
            // the current sub view.
            if (viewType == ViewType)
            {
                OnUserFeedbackReceived(confirmedAction, userFeedback);
            }
            else
            {
                CurrentViewModel.OnUserFeedbackReceived(confirmedAction, userFeedback);
            }
        }

        private void ChangeViewModel(string name)
        {
            // Asking for the view already shown keeps the existing instance.
            if (name == CurrentViewModel.Name) return;
            // The old view is unhooked from both events so it no longer gets chiller updates after
            // it is dropped.
            ChillerCreated -= CurrentViewModel.OnChillerCreated;
            if(Chiller != null) Chiller.ChillerRefreshed -= CurrentViewModel.OnChillerRefreshed;

            CurrentViewModel.ViewModelChanged();

            // Diagram resolves by Chiller.Type.AirCooled to the air or water variant, so it needs
            // a connected chiller.
            if (name == ViewModelDescriptor.ViewName.Diagram)
            {
                if (Chiller.Type.AirCooled)
                {
                    name = ViewModelDescriptor.ViewName.DiagramAir;
                }
                else
                {
                    name = ViewModelDescriptor.ViewName.DiagramWater;
                }
            }
            // The factory builds a fresh instance each time; no earlier view instance is reused.
            CurrentViewModel = ViewModelFactory.CreateViewModel(name, this);

            ChillerCreated += CurrentViewModel.OnChillerCreated;
            // The new view gets refresh events only while a Chiller exists; ChillerCreated reaches
            // it once one is built.
            if (Chiller != null) Chiller.ChillerRefreshed += CurrentViewModel.OnChillerRefreshed;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Alarm texts are translated again, then the texts whose getters depend on the
            // language are re-read.
            if (Chiller != null && Chiller.Alarms != null)
            {
                Chiller.Alarms.TranslateAlarms();
            }
            OnPropertyChanged("FirmwareVersion");
            OnPropertyChanged("ProductNumberText");
            OnPropertyChanged("SerialNumberText");
            OnPropertyChanged("Chiller");
        }

        /// <summary>
        /// Leaving the welcome screen reports the result of the connection made during startup,
        /// then shows the About view in the default layout.
        /// </summary>
        private void OnStartButtonPressed(object sender, EventArgs e)
        {
            if (ChillerIsConnected)
            {
                // The message is built as AutoConnectionText, the full port name and
                // DataUsageText, and is also logged to the history.
                PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, AutoConnectionText + ActiveComPort + DataUsageText, true);
            }
            else
            {
                PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, AutoConnectionFailedText);
            }
            LoadDefaultSubViewModelSize();
            ChangeViewModel(ViewModelDescriptor.ViewName.About);
        }

        /// <summary>
        /// Returns the listed port that is portName itself or contains "(portName)", or null. A
        /// short name such as "COM1" matches "USB Serial Port (COM1)" and not "(COM10)".
        /// </summary>
        private string LengthenComPortName(string portName)
        {
            // Ports are checked in list order and the first match wins.
            foreach (var port in ComPorts)
            {
                if (port == portName || port.Contains("(" + portName + ")"))
                {
                    return port;
                }
            }
            return null;
        }

        #region Event handlers
        private void OnComPortsFetched(object sender, EventArgs e)
        {
            OnPropertyChanged("ComPorts");
            // A refresh that ran with forceAutoConnect false is a user refresh, so it only shows a
            // fading message.
            if (forceAutoConnect == false)
            {
                PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, Localization.GetLocalizedValue("ComPortsRefreshedText"));
            }
            // The automatic search runs only when no chiller is connected and the refresh was not
            // a user refresh.
            if (ChillerNotConnected && forceAutoConnect)
            {
                chillerSearcher.AutomaticallyConnectChiller(ComPorts);
            }
            // Restored after each refresh, so one false value affects one refresh only.
            forceAutoConnect = true;
        }

        /// <summary>
        /// Fired when the process data detects a time skip. The log is saved before it is reset;
        /// when it is not saved, SaveLog tells the user so. The graph view resets through its own
        /// method.
        /// </summary>
        private void OnTimeSkipped(object sender, EventArgs e)
        {
            PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("TimeSkipped"));
            SaveLog();

            if (CurrentViewModel.Name == ViewModelDescriptor.ViewName.Graph)
            {
                (CurrentViewModel as GraphViewModel).ResetTime();
            }
            else
            {
                ResetTime();
            }
        }

        private void ResetTime()
        {
            // Clears the log file, the process data and the live data, in that order; needs a
            // Chiller.
            Chiller.ProcessData.LogFileWriter.ResetFile();
            Chiller.ProcessData.Reset();
            Chiller.ProcessData.LiveData.Reset();
        }
        #endregion Event handlers

        #region ChillerConnection event handler
        private void OnChillerConnectionCompleted(object sender, ChillerConnectionCompletedEventArgs e)
        {
            // The start button on the welcome screen becomes usable once the first search result
            // arrives, success or not.
            if (CurrentViewModel.Name == ViewModelDescriptor.ViewName.Welcome)
            {
                (CurrentViewModel as WelcomeViewModel).StartButtonEnabled = true;
            }

            // The flag changes before the new chiller is built, so a drop is handled through the
            // setter first.
            ChillerIsConnected = e.ChillerConnected;

            if (e.ChillerConnected)
            {
                // create communication layers
                Messages messages = new Messages();

                // The old chiller is disposed and its handlers removed so events from it reach
                // neither this class nor the sub view.
                if (Chiller != null)
                {
                    Chiller.Dispose();
                    Chiller.ProcessData.TimeSkipped -= OnTimeSkipped;
                    Chiller.ChillerRefreshed -= OnChillerRefreshed;
                    Chiller.ChillerRefreshed -= CurrentViewModel.OnChillerRefreshed;
                }

                // The broker wraps a serial messenger over the reported connection and also gets
                // the current view's name.
                Chiller = new Chiller
                {
                    Broker = new Broker(this, messages, new SerialMessenger(e.HrrCommunication, messages), CurrentViewModel.Name)
                };

                // Subscribers hear of the new chiller before its events are hooked and before
                // communication starts.
                ChillerCreated?.Invoke(this, new EventArgs());
                Chiller.ChillerRefreshed += OnChillerRefreshed;
                Chiller.ProcessData.TimeSkipped += OnTimeSkipped;
                Chiller.ChillerRefreshed += CurrentViewModel.OnChillerRefreshed;

                // Started only after every handler is attached, so the first refresh is not
                // missed.
                Chiller.StartCommunication();

                // The setter turns the short port name into the full listed name, which
                // lastConnectedPort then keeps.
                ActiveComPort = e.HrrCommunication.SerialPort.PortName;
                lastConnectedPort = ActiveComPort;

                GraphViewModel.newChiller = true;

                // The first result at startup is reported later by OnStartButtonPressed, so no
                // prompt is shown here.
                if (isBooting)
                {
                    isBooting = false;
                }
                else
                {
                    // Later results say whether the automatic search or a manual request made the
                    // link, naming the port.
                    if (e.Automatic)
                    {
                        PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, AutoConnectionText + ActiveComPort + DataUsageText, true);
                    }
                    else
                    {
                        PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("ManualConnectionText") + ActiveComPort + DataUsageText, true);
                    }
                }
            }
            else
            {
                // A failed first attempt only ends the boot phase; later failures prompt with the
                // automatic or manual failure text.
                if (isBooting)
                {
                    isBooting = false;
                }
                else
                {
                    if (e.Automatic)
                    {
                        PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, AutoConnectionFailedText);
                    }
                    else
                    {
                        PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("ManualConnectionFailedText"));
                    }
                }
            }
        }
        #endregion ChillerConnection event handler
        #endregion Private
    }
}
