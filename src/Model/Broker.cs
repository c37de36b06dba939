/*
 * Runs a request/response loop with the chiller over a serial messenger. Commands from the view
 * model and data from the device become requests queued in the shared IHoldRequests holder, and
 * each batch of responses is applied to the shell's chiller model before the next exchange starts.
 * StartBroking queues the first reads and handshakes, and the first ReadOperationStatus response
 * then queues the initial requests for each view. Settings writes, factory reset and alarm reads
 * keep their progress in private flags and counters, and each response queues the next request. A
 * communication error or a disconnect stops the loop, removes the event handlers and disposes and
 * clears the chiller.
 */
namespace HRR.Model
{
    using Communication;
    using Chiller;
    using HRR.ViewModel;
    using System;
    using System.Diagnostics;
    using System.Globalization;
    using System.Threading;
    using RequestType = Communication.Request.RequestType;

    /// <summary>
    /// Class includes communication management functions
    /// </summary>
    public class Broker
    {
        /// <summary>
        /// Formats an integer as four upper-case hex digits, so alarm index 19 is sent as "0013".
        /// </summary>
        private const string FourDigitsFormat = "X4";
        /// <summary>
        /// Number of alarm records read by the current and recent alarm commands.
        /// </summary>
        private const int RecentAlarmCount = 20;

        private readonly MainWindowViewModel shell;
        private readonly SerialMessenger serialMessenger;
        private readonly IHoldRequests messages;
        /// <summary>
        /// Measures the time since a factory reset started; ReadSettings responses read again while
        /// under 4000 ms and end the reset after that.
        /// </summary>
        private readonly Stopwatch factoryTimer = new Stopwatch();

        /// <summary>
        /// True from a SetSettings command until a ReadSettings response matches the requested
        /// settings in both compared ranges.
        /// </summary>
        private bool writingSettings;
        /// <summary>
        /// True from a FactoryReset command until a ReadSettings response arrives after more than
        /// 4000 ms.
        /// </summary>
        private bool factoryReset;
        /// <summary>
        /// Set by GetSettings so that the next ReadSettings response shows the settings-read prompt
        /// once.
        /// </summary>
        private bool readingSettings;
        /// <summary>
        /// Set by GetCurrentAlarms so that the collected records are filtered to current alarms
        /// after the last one arrives.
        /// </summary>
        private bool currentAlarms;
        /// <summary>
        /// This flag and onlySetTemperature choose the prompt shown when a settings write ends;
        /// nothing in this class clears either of them.
        /// </summary>
        private bool allSettings;
        private bool onlySetTemperature;
        /// <summary>
        /// Controls whether OnResponsesReceived starts another exchange; once cleared on error or
        /// stop, no further exchange is started here.
        /// </summary>
        private bool communicate = true;
        /// <summary>
        /// Set by StartBroking; the first ReadOperationStatus response clears it and queues the
        /// initial requests.
        /// </summary>
        private bool initial;
        /// <summary>
        /// Limits the power-off prompt to one per power-off period; it is cleared when the
        /// indication goes away.
        /// </summary>
        private bool powerOffMessageTriggered;
        /// <summary>
        /// Alarm records still to read in the current batch; each ReadAlarmRecord response
        /// decrements it.
        /// </summary>
        private int remainingAlarmsToRead;
        /// <summary>
        /// Sub view whose static requests are active; replaced on each view change.
        /// </summary>
        private string subViewModelName;

        /// <summary>
        /// Initializes a new instance of the Broker class
        /// Starts the communication with the chiller
        /// </summary>
        public Broker(MainWindowViewModel shell, IHoldRequests messages, SerialMessenger serialMessenger, string subViewModelName)
        {
            this.shell = shell;
            this.messages = messages;
            this.serialMessenger = serialMessenger;
            this.subViewModelName = subViewModelName;
            // Handlers are attached here but no exchange starts until StartBroking; error and stop
            // both remove all three.
            this.shell.SubViewModelChanged += this.OnSubviewModelChanged;
            this.serialMessenger.CommunicationErrorOccured += this.OnCommunicationError;
            this.serialMessenger.ResponsesReceived += this.OnResponsesReceived;
        }

        /// <summary>
        /// When set, a SetOperationMode response with status bit 0 clear shuts the application
        /// down, and a Disconnect in maintenance runs shutdown /a.
        /// </summary>
        public bool ShutDown { get; set; }

        /// <summary>
        /// Starts broking with initial messages
        /// </summary>
        public void StartBroking()
        {
            // Set before the first exchange so that the first ReadOperationStatus response
            // generates the initial requests.
            this.initial = true;
            foreach (RequestType request in Request.InitialRead)
            {
                this.messages.AddDynamicRequest(request, string.Empty);
            }

            // The "MainWindow" static requests are always added; the sub view's set is added only
            // when the dictionary has an entry for it. Static requests stay queued after their
            // responses, while dynamic ones are removed once answered.
            foreach (RequestType handshakeRequest in Request.StaticRequests["MainWindow"])
            {
                this.messages.AddStaticRequest(handshakeRequest);
            }

            if (Request.StaticRequests.ContainsKey(this.subViewModelName))
            {
                foreach (RequestType subHandshakeRequest in Request.StaticRequests[this.subViewModelName])
                {
                    this.messages.AddStaticRequest(subHandshakeRequest);
                }
            }

            // Starts the first exchange; OnResponsesReceived starts each later one.
            this.serialMessenger.InitiateCommunication();
            ProcessData.StartTime = DateTime.Now;
        }

        /// <summary>
        /// Parse Chiller Commands recieved from the controls
        /// </summary>        
        public void ProcessChillerCommand(HrrConstants.Commands command)
        {
            // Commands only queue requests and set flags, and their effects reach the chiller
            // model later through UpdateChiller. The content of SetOperation requests is read from
            // RequestedCore at queuing time, so its fields must already hold the wanted state.
            switch (command)
            {
                case HrrConstants.Commands.SwitchOperation:
                    // While customer rights are on, the user is prompted and nothing is sent.
                    if (this.shell.Chiller.OperationStatus.CustomerRights)
                    {
                        this.shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("CustomerRightsOn"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                    }
                    else
                    {
                        this.messages.AddDynamicRequest(RequestType.SetOperationRequest, this.GetDynamicRequestContent(RequestType.SetOperationRequest));
                        this.messages.AddDynamicRequest(RequestType.SetOperationRights, this.GetDynamicRequestContent(RequestType.SetOperationRights));
                    }

                    break;
                case HrrConstants.Commands.SwitchMaintenance:
                    this.messages.AddDynamicRequest(RequestType.SetOperationMode, this.GetDynamicRequestContent(RequestType.SetOperationMode));
                    this.messages.AddDynamicRequest(RequestType.SetOperationRequest, this.GetDynamicRequestContent(RequestType.SetOperationRequest));
                    this.messages.AddDynamicRequest(RequestType.SetOperationRights, this.GetDynamicRequestContent(RequestType.SetOperationRights));
                    break;
                case HrrConstants.Commands.GetCurrentAlarms:
                    // The alarm commands clear the list and start at index 0. Current and recent
                    // alarms read 20 records, and all alarms read the saved count.
                    this.shell.Chiller.Alarms.Records.Clear();
                    this.shell.Chiller.Alarms.SelectedAlarm = 0;
                    this.shell.Chiller.Alarms.FillDictionary();
                    this.remainingAlarmsToRead = RecentAlarmCount;
                    this.messages.AddDynamicRequest(RequestType.SetReadAlarmRecord, this.shell.Chiller.Alarms.SelectedAlarm.ToString(FourDigitsFormat));
                    // Marks the batch so it is filtered to current alarms after its last record.
                    this.currentAlarms = true;
                    break;
                case HrrConstants.Commands.GetRecentAlarms:
                    this.shell.Chiller.Alarms.Records.Clear();
                    this.shell.Chiller.Alarms.SelectedAlarm = 0;
                    this.shell.Chiller.Alarms.FillDictionary();
                    this.remainingAlarmsToRead = RecentAlarmCount;
                    this.messages.AddDynamicRequest(RequestType.SetReadAlarmRecord, this.shell.Chiller.Alarms.SelectedAlarm.ToString(FourDigitsFormat));
                    break;
                case HrrConstants.Commands.GetAllAlarms:
                    this.shell.Chiller.Alarms.Records.Clear();
                    this.shell.Chiller.Alarms.SelectedAlarm = 0;
                    this.shell.Chiller.Alarms.FillDictionary();
                    this.remainingAlarmsToRead = this.shell.Chiller.Alarms.SavedAlarmCount;
                    // A saved count of 0 becomes 150 reads.
                    if (this.remainingAlarmsToRead == 0)
                    {
                        this.remainingAlarmsToRead = 150;
                    }

                    this.messages.AddDynamicRequest(RequestType.SetReadAlarmRecord, this.shell.Chiller.Alarms.SelectedAlarm.ToString(FourDigitsFormat));
                    break;
                case HrrConstants.Commands.GetSettings:
                    this.readingSettings = true;
                    this.messages.AddDynamicRequest(RequestType.ReadSettings, string.Empty);
                    break;
                case HrrConstants.Commands.SetSettings:
                    // The view name picks the completion prompt; from any other view neither flag
                    // is set here.
                    if (this.subViewModelName == "Settings")
                    {
                        this.allSettings = true;
                    }

                    if (this.subViewModelName == "Graph")
                    {
                        this.onlySetTemperature = true;
                    }

                    // Stays busy until the read-back matches: the WriteSettings response sends
                    // SetOperationMode, whose response with bit 4 starts reading the settings
                    // back.
                    this.shell.IsBusy = true;
                    this.writingSettings = true;

                    this.messages.AddDynamicRequest(RequestType.WriteSettings, this.shell.Chiller.Settings.RequestedSettings);
                    break;
                case HrrConstants.Commands.FactoryReset:
                    // Reset comes before Start so that the 4000 ms window counts from this command
                    // even if the timer ran before.
                    this.factoryTimer.Reset();
                    this.factoryTimer.Start();
                    this.shell.IsBusy = true;
                    // Initialization is raised before SetOperationMode is queued so that the
                    // request content carries it.
                    this.shell.Chiller.RequestedCore.Initialization = true;
                    this.factoryReset = true;
                    this.messages.AddDynamicRequest(RequestType.SetOperationMode, this.GetDynamicRequestContent(RequestType.SetOperationMode));
                    break;
                case HrrConstants.Commands.Disconnect:
                    this.shell.IsBusy = false;
                    // A SetOperationMode response with bit 0 clear later stops communication when
                    // the shell is disconnecting.
                    this.messages.AddDynamicRequest(RequestType.SetOperationRights, this.GetDynamicRequestContent(RequestType.SetOperationRights));
                    this.messages.AddDynamicRequest(RequestType.SetOperationMode, this.GetDynamicRequestContent(RequestType.SetOperationMode));
                    if (this.shell.Chiller.Core.Maintenance && this.ShutDown)
                    {
                        // On Windows, shutdown /a aborts a pending system shutdown.
                        Process.Start("shutdown", "/a");
                    }

                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Ends the loop after the messenger reports a failure. Unlike StopCommunication, it leaves
        /// the port open and checks the chiller for null before disposing it.
        /// </summary>
        private void OnCommunicationError(object sender, CommunicationErrorEventArgs e)
        {
            if (this.subViewModelName == "Welcome")
            {
                this.shell.LoadDefaultSubViewModelSize();
            }
            // Cleared first so that OnResponsesReceived starts no further exchange.
            this.communicate = false;
            this.shell.SubViewModelChanged -= this.OnSubviewModelChanged;
            this.serialMessenger.CommunicationErrorOccured -= this.OnCommunicationError;
            this.serialMessenger.ResponsesReceived -= this.OnResponsesReceived;
            this.shell.ChillerIsConnected = false;
            this.shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("CommunicationErrorText") + e.ErrorMessage, true, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
            this.shell.SaveLog();
            if (this.shell.Chiller != null)
            {
                this.shell.Chiller.Dispose();
            }
            this.shell.Chiller = null;
        }

        private void OnResponsesReceived(object sender, EventArgs e)
        {
            foreach (Message response in this.messages.Responses)
            {
                // A response to a dynamic request removes every queued request of that type,
                // duplicates included, so a dynamic request is sent each cycle until it is
                // answered. Responses are applied only while a chiller exists.
                if (!response.Static)
                {
                    this.messages.Requests.RemoveAll(
                        message => message.Type == response.Type);
                }

                if (this.shell.Chiller != null)
                {
                    this.UpdateChiller(response);
                }
            }

            // Cleared before the next exchange so that the next batch holds only new responses.
            this.messages.Responses.Clear();
            if (this.communicate)
            {
                this.serialMessenger.InitiateCommunication();
            }
        }

        /// <summary>
        /// Called only from UpdateChiller, where the chiller exists, so Dispose is called without a
        /// null check.
        /// </summary>
        private void StopCommunication()
        {
            this.communicate = false;
            this.serialMessenger.ResponsesReceived -= this.OnResponsesReceived;
            this.serialMessenger.ClosePort();
            this.shell.SubViewModelChanged -= this.OnSubviewModelChanged;
            this.serialMessenger.CommunicationErrorOccured -= this.OnCommunicationError;
            this.shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, Localization.GetLocalizedValue("DisconnectionText"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
            this.shell.Chiller.Dispose();
            this.shell.Chiller = null;
            this.shell.ChillerIsConnected = false;
        }

        /// <summary>
        /// Applies one response to the chiller model and queues any follow-up request. It ends with
        /// Refresh except when communication is stopped.
        /// </summary>
        private void UpdateChiller(Message response)
        {
            switch (response.Type)
            {
                case RequestType.SetOperationMode:
                    // Only bits 0, 3 and 4 of this table are tested below.
                    var chillerStatus = Helpers.RegisterToTruthTable(response.Content);

                    // if the factory setings were transferred to chiller
                    if (this.factoryReset == true && chillerStatus[3] || (this.writingSettings == true && chillerStatus[4]))
                    {
                        this.messages.AddDynamicRequest(RequestType.ReadSettings, string.Empty);
                        this.shell.Chiller.UpdateCore();
                    }
                    else
                    {
                        // With bit 0 clear, ShutDown closes the application and a disconnecting
                        // shell stops communication.
                        if (chillerStatus[0] == false)
                        {
                            if (this.ShutDown)
                            {
                                Logger.Close();
                                System.Windows.Application.Current.Shutdown();
                            }

                            if (this.shell.Disconnecting)
                            {
                                this.StopCommunication();
                                // The return skips the final Refresh, which would otherwise run on
                                // the chiller that StopCommunication just set to null.
                                return;
                            }
                        }

                        this.shell.Chiller.UpdateCore();
                    }

                    break;
                case RequestType.SetOperationRights:
                case RequestType.SetOperationRequest:
                    this.shell.Chiller.UpdateCore();
                    break;
                case RequestType.ReadProcessData:
                    this.shell.Chiller.ProcessData.RawProcessData = response.Content;
                    // Three responses in a row with the indication set give one prompt; another
                    // prompt needs a response without the indication in between.
                    if (this.shell.Chiller.ProcessData.PowerOffIndication && !this.powerOffMessageTriggered)
                    {
                        this.shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("ChillerTurnedOffText"), true, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        this.powerOffMessageTriggered = true;
                    }

                    if (!this.shell.Chiller.ProcessData.PowerOffIndication && this.powerOffMessageTriggered)
                    {
                        this.powerOffMessageTriggered = false;
                    }

                    break;
                case RequestType.ReadPortIoStatus:
                    this.shell.Chiller.OperationStatus.RawPortIoStatus = response.Content;
                    break;
                case RequestType.ReadChillerType:
                    this.shell.Chiller.Type.RawChillerType = response.Content;
                    // Copies DiSensor into the alarm model from the type just parsed.
                    this.shell.Chiller.Alarms.DiSensor = this.shell.Chiller.Type.DiSensor;
                    break;
                case RequestType.ReadFirmwareVersion:
                    this.shell.Chiller.Type.RawChillerVersion = response.Content;
                    this.shell.Chiller.Type.ValidFirmware = this.FirmwareIsValid();

                    // The prompt appears on each ReadFirmwareVersion response that fails the
                    // check.
                    if (!this.shell.Chiller.Type.ValidFirmware)
                    {
                        this.shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, "Firmware not supported. With this firmware version it is not possible to modify the device settings using this software.", true, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                    }

                    break;
                case RequestType.ReadAlarmStatus:
                    this.shell.Chiller.Alarms.RawAlarms = response.Content;
                    if (this.shell.Chiller.Alarms.NewAlarmOccured == true)
                    {
                        string alarmNumbers = string.Empty;
                        // Alarm numbers are 1-based, so set entries 0 and 5 of the 32-entry table
                        // give "| 1 || 6 |".
                        for (int i = 0; i < 32; i++)
                        {
                            if (this.shell.Chiller.Alarms.NewAlarmTable[i])
                            {
                                alarmNumbers += "| " + (i + 1) + " |";
                            }
                        }

                        // Running is cleared before the request is queued so that the request
                        // content asks for a stop.
                        if (this.shell.Chiller.Alarms.ChillerMustStop)
                        {
                            this.shell.Chiller.RequestedCore.Running = false;
                            this.messages.AddDynamicRequest(RequestType.SetOperationRequest, this.GetDynamicRequestContent(RequestType.SetOperationRequest));
                        }

                        this.shell.PromptUser(ViewModelDescriptor.UserPrompts.ConfirmedInformation, Localization.GetLocalizedValue("AlarmsOccuredText") + "\r\n" + alarmNumbers, true, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                    }

                    break;
                case RequestType.ReadDiValue:
                    // The hex content is parsed as a signed 16-bit value, so "FFFE" becomes -2
                    // before division; the result has one decimal and a dot separator.
                    double diValue =
                        Convert.ToDouble(Convert.ToInt16(response.Content, 16)) / HrrConstants.DiDivisor;
                    this.shell.Chiller.ProcessData.DiValue =
                        diValue.ToString("F1", CultureInfo.InvariantCulture);
                    break;
                case RequestType.ReadOperationTimes:
                    this.shell.Chiller.OperationTimes.RawOperationTimes = response.Content;
                    break;
                case RequestType.ReadSetTemperature:
                    // Same signed hex parse as the DI value, divided by TemperatureDivisor and
                    // shown with one decimal; N1 also adds group separators from 1000 up.
                    this.shell.Chiller.Settings.SetTemperature =
                        (Convert.ToDouble(Convert.ToInt16(response.Content, 16)) / HrrConstants.TemperatureDivisor).ToString("N1", CultureInfo.InvariantCulture);
                    break;
                case RequestType.ReadOperationStatus:
                    this.shell.Chiller.OperationStatus.RawOperationStatus = response.Content;

                    // generates requests based on the app state (start condition of the app) 
                    if (this.initial == true)
                    {
                        this.initial = false;
                        // Copies the reported chiller state into RequestedCore.Running before the
                        // initial requests read their content from RequestedCore.
                        this.shell.Chiller.RequestedCore.Running = this.shell.Chiller.OperationStatus.Chiller;
                        this.GenerateInitialMessages(this.subViewModelName);
                    }

                    break;
                case RequestType.ReadSettings:
                    this.shell.Chiller.Settings.RawSettings = response.Content;
                    // Both maintenance times are hex entries of the processed settings, parsed as
                    // unsigned 16-bit values.
                    this.shell.Chiller.OperationTimes.DiFilterMaintenanceTime =
                        Convert.ToUInt16(this.shell.Chiller.Settings.ProcessedSettings[(int)SettingConstants.Setting.MentDiTm], 16);
                    this.shell.Chiller.OperationTimes.DustFilterMaintenanceTime =
                        Convert.ToUInt16(this.shell.Chiller.Settings.ProcessedSettings[(int)SettingConstants.Setting.MentFilterTm], 16);
                    this.shell.Chiller.Alarms.UpdateAlarmConfiguration(this.shell.Chiller.Settings.ProcessedSettings);

                    if (this.readingSettings == true)
                    {
                        this.readingSettings = false;
                        this.shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, Localization.GetLocalizedValue("SettingsRead"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                    }

                    if (this.shell.Chiller.Settings.RequestedSettings != null)
                    {
                        // Compares characters 0 to 207 and 215 to 318 of the settings strings; the
                        // 7 characters in between are not compared. While writing and they differ,
                        // settings are read again.
                        if (this.writingSettings == true && (this.shell.Chiller.Settings.RawSettings.Substring(0, 208) != this.shell.Chiller.Settings.RequestedSettings.Substring(0, 208) || this.shell.Chiller.Settings.RawSettings.Substring(215, 104) != this.shell.Chiller.Settings.RequestedSettings.Substring(215, 104)))
                        {
                            // Each mismatching read queues another read, so the read-back repeats
                            // every cycle until the chiller reports the requested values.
                            this.messages.AddDynamicRequest(RequestType.ReadSettings, string.Empty);
                        }
                    }

                    // A match ends the write by clearing BatchWrite and sending SetOperationMode
                    // with it. These Substring calls need both strings to be at least 319
                    // characters long. While writing, exactly one of this block and the read above
                    // runs.
                    if (this.writingSettings == true && this.shell.Chiller.Settings.RawSettings.Substring(0, 208) == this.shell.Chiller.Settings.RequestedSettings.Substring(0, 208) && this.shell.Chiller.Settings.RawSettings.Substring(215, 104) == this.shell.Chiller.Settings.RequestedSettings.Substring(215, 104))
                    {
                        this.writingSettings = false;
                        this.shell.IsBusy = false;

                        this.shell.Chiller.RequestedCore.BatchWrite = false;
                        this.messages.AddDynamicRequest(RequestType.SetOperationMode, this.GetDynamicRequestContent(RequestType.SetOperationMode));

                        if (this.allSettings)
                        {
                            this.shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, Localization.GetLocalizedValue("SettingsToChillerTransferredText"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        }

                        if (this.onlySetTemperature)
                        {
                            this.shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, Localization.GetLocalizedValue("SetTemperatureChangedText"), false, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                        }
                    }

                    // Within 4000 ms of the command, each settings response queues another read. A
                    // later response ends the reset, clears Initialization and sends
                    // SetOperationMode without it.
                    if (this.factoryReset == true && this.factoryTimer.ElapsedMilliseconds < 4000)
                    {
                        this.messages.AddDynamicRequest(RequestType.ReadSettings, string.Empty);
                    }

                    if (this.factoryReset == true && this.factoryTimer.ElapsedMilliseconds > 4000)
                    {
                        this.shell.IsBusy = false;
                        this.factoryReset = false;
                        this.shell.Chiller.RequestedCore.Initialization = false;
                        this.messages.AddDynamicRequest(RequestType.SetOperationMode, this.GetDynamicRequestContent(RequestType.SetOperationMode));
                        this.shell.PromptUser(ViewModelDescriptor.UserPrompts.FadingInformation, Localization.GetLocalizedValue("FactorySettingsTransferredText"), true, ViewModelDescriptor.ConfirmedAction.ManualConnection, ViewModelDescriptor.ViewType.Shell);
                    }

                    break;
                case RequestType.ReadReceivedCustomerCommunication:
                    this.shell.Chiller.CustomerCommunication.ParseReceived(response.Content, this.shell.Chiller.Settings.IsRtu);
                    break;
                case RequestType.ReadSentCustomerCommunication:
                    this.shell.Chiller.CustomerCommunication.ParseSent(response.Content, this.shell.Chiller.Settings.IsRtu);
                    break;
                case RequestType.SetReadAlarmRecord:
                    // The ReadAlarmRecord that follows uses the value of SelectedAlarm after
                    // parsing.
                    this.shell.Chiller.Alarms.ParseSelectedAlarm(response.Content);
                    // Blocks the response handler for 50 ms per record, so a batch of 20 records
                    // spends at least one second here.
                    Thread.Sleep(50);
                    this.messages.AddDynamicRequest(
                        RequestType.ReadAlarmRecord,
                        this.shell.Chiller.Alarms.SelectedAlarm.ToString(FourDigitsFormat));
                    break;
                case RequestType.ReadAlarmRecord:
                    this.shell.IsBusy = true;
                    this.shell.Chiller.Alarms.AddAlarmRecord(response.Content);
                    // With 20 to read, the record at index 19 ("0013") brings the count to 0 and
                    // ends the batch. Before that, each record raises the index and queues the
                    // next select-then-read pair.
                    this.remainingAlarmsToRead--;
                    if (this.remainingAlarmsToRead <= 0)
                    {
                        if (this.currentAlarms == true)
                        {
                            this.currentAlarms = false;
                            this.shell.Chiller.Alarms.FilterCurrentAlarms();
                        }

                        this.shell.IsBusy = false;
                    }
                    else
                    {
                        this.shell.Chiller.Alarms.SelectedAlarm++;
                        this.messages.AddDynamicRequest(
                            RequestType.SetReadAlarmRecord,
                            this.shell.Chiller.Alarms.SelectedAlarm.ToString(FourDigitsFormat));
                    }

                    break;

                case RequestType.WriteSettings:
                    // The WriteSettings response turns on BatchWrite and sends it in
                    // SetOperationMode; that response with bit 4 then starts the read-back.
                    this.shell.Chiller.RequestedCore.BatchWrite = true;
                    this.messages.AddDynamicRequest(RequestType.SetOperationMode, this.GetDynamicRequestContent(RequestType.SetOperationMode));
                    break;

                default:
                    break;
            }

            // Runs for every response type, unhandled ones included.
            this.shell.Chiller.Refresh();
        }

        /// <summary>
        /// Supplies content for the three Set requests from RequestedCore; any other type gets an
        /// empty string.
        /// </summary>
        private string GetDynamicRequestContent(RequestType type)
        {
            switch (type)
            {
                case RequestType.SetOperationMode:
                    return this.shell.Chiller.RequestedCore.OperationMode;
                case RequestType.SetOperationRights:
                    return this.shell.Chiller.RequestedCore.OperationRights;
                case RequestType.SetOperationRequest:
                    return this.shell.Chiller.RequestedCore.OperationRequest;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Queues the "MainWindow" initial requests, then those of the given view if it has any,
        /// with content from GetDynamicRequestContent.
        /// </summary>
        private void GenerateInitialMessages(string subViewModelName)
        {
            foreach (RequestType initialRequest in Request.InitialRequests["MainWindow"])
            {
                this.messages.AddDynamicRequest(initialRequest, this.GetDynamicRequestContent(initialRequest));
            }

            if (Request.InitialRequests.ContainsKey(subViewModelName))
            {
                foreach (RequestType subInitialRequest in Request.InitialRequests[subViewModelName])
                {
                    this.messages.AddDynamicRequest(subInitialRequest, this.GetDynamicRequestContent(subInitialRequest));
                }
            }
        }

        /// <summary>
        /// Moves the static requests from the old view to the new one and queues the new view's
        /// initial requests with empty content instead of going through GetDynamicRequestContent.
        /// The name is stored last because the removal needs the old name.
        /// </summary>
        private void OnSubviewModelChanged(object sender, SubViewModelChangedEventArgs e)
        {
            if (Request.StaticRequests.ContainsKey(this.subViewModelName))
            {
                foreach (RequestType handshakeRequest in Request.StaticRequests[this.subViewModelName])
                {
                    this.messages.RemoveStaticRequest(handshakeRequest);
                }
            }

            if (Request.StaticRequests.ContainsKey(e.Name))
            {
                foreach (RequestType subHandshakeRequest in Request.StaticRequests[e.Name])
                {
                    this.messages.AddStaticRequest(subHandshakeRequest);
                }
            }

            if (Request.InitialRequests.ContainsKey(e.Name))
            {
                foreach (RequestType subInitialRequest in Request.InitialRequests[e.Name])
                {
                    this.messages.AddDynamicRequest(subInitialRequest, string.Empty);
                }
            }

            this.subViewModelName = e.Name;
        }

        private bool FirmwareIsValid()
        {
            // Scales the version by 10 and rounds to even, so "1.2" becomes 12 and "2.25" becomes
            // 22.
            int firmwareVersion = Convert.ToInt16(Convert.ToDouble(this.shell.Chiller.Type.FirmwareVersion, CultureInfo.InvariantCulture) * 10);
            // Power supply 40 always passes, and 10 needs at least 13. Otherwise capacities 12 to
            // 30 without T1 need 23, capacity 10 needs 12, capacity 50 needs 11, and any other
            // capacity passes. For example, capacity 20 without T1 and version "2.2" gives 22,
            // below 23, so the check fails.
            if (Convert.ToInt16(this.shell.Chiller.Type.PowerSupply) == 40)
            {
                return true;
            }
            else if (Convert.ToInt16(this.shell.Chiller.Type.PowerSupply) == 10)
            {
                if (firmwareVersion < 13)
                {
                    return false;
                }

                return true;
            }
            else
            {
                if (this.shell.Chiller.Type.ChillerCapacity >= 12
                    && this.shell.Chiller.Type.ChillerCapacity <= 30
                    && firmwareVersion < 23
                    && !this.shell.Chiller.Type.T1Type)
                {
                    return false;
                }

                if (this.shell.Chiller.Type.ChillerCapacity == 10
                    && firmwareVersion < 12)
                {
                    return false;
                }

                if (this.shell.Chiller.Type.ChillerCapacity == 50
                    && firmwareVersion < 11)
                {
                    return false;
                }

                return true;
            }
        }
    }
}
