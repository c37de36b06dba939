/*
 * Keeps a chiller's control state, forwards operator commands and records recent customer
 * communication for display. Commands enter through Chiller.AcceptCommand, which edits only
 * RequestedCore and then always passes the command to the Broker. UpdateCore later copies the
 * requested flags into Core, and Core turns its flags into hex bitmask strings.
 * CustomerCommunication keeps up to ten of the most recent sent and received messages, skipping a
 * message identical to the one just before it. HrrConstants supplies the shared tables, setting
 * limits and the command list used across the model.
 */
using System;
using System.Collections.Generic;

namespace HRR.Model.Chiller
{
    /// <summary>
    /// Owns a chiller's sub-models and the two-stage control state. Broker must be assigned before
    /// AcceptCommand or StartCommunication is called, because both call it with no null check.
    /// </summary>
    public class Chiller : IDisposable
    {
        /// <summary>
        /// Holds the flags the commands ask for; it is written by AcceptCommand and
        /// StartCommunication and is copied into Core only by UpdateCore.
        /// </summary>
        public Core RequestedCore { get; private set; } = new Core();
        /// <summary>
        /// Holds the flags currently in effect. AcceptCommand reads these flags to decide what to
        /// toggle, but only UpdateCore changes them.
        /// </summary>
        public Core Core { get; private set; } = new Core();
        /// <summary>
        /// The name resolves to the Type class of this namespace rather than System.Type, because
        /// members of the enclosing namespace take precedence over the using directive.
        /// </summary>
        public Type Type { get; private set; } = new Type();
        public OperationTimes OperationTimes { get; private set; } = new OperationTimes();
        public OperationStatus OperationStatus { get; private set; } = new OperationStatus();
        public Settings Settings { get; private set; } = new Settings();
        public Alarms Alarms { get; private set; } = new Alarms();
        public CustomerCommunication CustomerCommunication { get; private set; } = new CustomerCommunication();
        /// <summary>
        /// Raised only by Refresh. Handlers run synchronously on the thread that calls Refresh.
        /// </summary>
        public event EventHandler ChillerRefreshed;

        /// <summary>
        /// Property initializers run before this body, so Type and Settings already exist here.
        /// ProcessData receives those same instances, and because their setters are private they
        /// stay shared for the object's lifetime.
        /// </summary>
        public Chiller()
        {
            ProcessData = new ProcessData(Type, Settings);
        }

        /// <summary>
        /// Set only by the constructor, so it is never null after construction.
        /// </summary>
        public ProcessData ProcessData { get; private set; }

        /// <summary>
        /// Public and unset by default. It stays null until the owner assigns it.
        /// </summary>
        public Broker Broker { get; set; }

        /// <summary>
        /// Disposes only the live data table and the log file writer held by ProcessData. The other
        /// sub-models are not disposed here.
        /// </summary>
        public void Dispose()
        {
            ProcessData.LiveData.Table.Dispose();
            ProcessData.LogFileWriter.Dispose();
        }

        /// <summary>
        /// The null-conditional invoke makes this a no-op when nothing is subscribed. The sender
        /// passed to handlers is this chiller.
        /// </summary>
        public void Refresh()
        {
            ChillerRefreshed?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Changes RequestedCore only for the three commands handled below. Every command,
        /// including the ones that change nothing, is then forwarded to the Broker.
        /// </summary>
        public void AcceptCommand(HrrConstants.Commands command)
        {
            switch (command)
            {
                case HrrConstants.Commands.SwitchOperation:
                    // When customer rights are set, the request is left unchanged, but the command
                    // still reaches the Broker.
                    if (!OperationStatus.CustomerRights)
                    {
                        // The toggle is based on Core, not on the previous request. For example,
                        // with Core.Running false, two calls before UpdateCore both set
                        // RequestedCore.Running to true rather than flipping it back to false.
                        RequestedCore.Running = !Core.Running;
                    }
                    break;

                case HrrConstants.Commands.SwitchMaintenance:
                    // Like SwitchOperation, this inverts the applied state, so repeated calls
                    // before UpdateCore request the same value each time.
                    RequestedCore.Maintenance = !Core.Maintenance;
                    // Leaving maintenance also withdraws the run permission and the run request,
                    // so the chiller is not asked to run outside maintenance.
                    if (!RequestedCore.Maintenance)
                    {
                        RequestedCore.RunningEnabled = false;
                        RequestedCore.Running = false;
                    }
                    else
                    {
                        // Entering maintenance grants run permission. A run is requested only when
                        // OperationStatus.Chiller is true; otherwise RequestedCore.Running keeps
                        // whatever value it already had.
                        RequestedCore.RunningEnabled = true;
                        if (OperationStatus.Chiller)
                        {
                            RequestedCore.Running = true;
                        }
                    }
                    break;

                // Clears all three control requests at once. BatchWrite and Initialization are
                // left as they are.
                case HrrConstants.Commands.Disconnect:
                    RequestedCore.Maintenance = false;
                    RequestedCore.RunningEnabled = false;
                    RequestedCore.Running = false;
                    break;

                // Every other command leaves RequestedCore untouched, and the Broker alone handles
                // it.
                default:
                    break;
            }

            // This runs after the request has been updated, so the Broker already sees the new
            // RequestedCore values when it processes the command.
            Broker.ProcessChillerCommand(command);
        }

        public void StartCommunication()
        {
            // Only the requested flag is cleared. Core.BatchWrite keeps its old value until the
            // next UpdateCore.
            RequestedCore.BatchWrite = false;
            Broker.StartBroking();
        }

        /// <summary>
        /// Copies all five flags in one step, so Core's OperationMode, OperationRights and
        /// OperationRequest strings change only after this call.
        /// </summary>
        public void UpdateCore()
        {
            Core.BatchWrite = RequestedCore.BatchWrite;
            Core.Initialization = RequestedCore.Initialization;
            Core.Maintenance = RequestedCore.Maintenance;
            Core.RunningEnabled = RequestedCore.RunningEnabled;
            Core.Running = RequestedCore.Running;
        }
    }

    /// <summary>
    /// Plain flag set, used both as the request and as the applied state. It also renders its flags
    /// as the three hex strings below.
    /// </summary>
    public class Core
    {
        public bool Maintenance { get; set; }
        public bool Initialization { get; set; }
        public bool BatchWrite { get; set; }
        public bool Running { get; set; }
        public bool RunningEnabled { get; set; }

        /// <summary>
        /// Recomputed on every read from the current flags. "X4" formats the mask as uppercase
        /// hexadecimal padded to at least four digits.
        /// </summary>
        public string OperationMode
        {
            get
            {
                // The two false entries hold their places in the array, so Initialization and
                // BatchWrite sit at the fourth and fifth array positions.
                return Helpers.CreateBitMask(new[]
                {
                    Maintenance,
                    false,
                    false,
                    Initialization,
                    BatchWrite
                }).ToString("X4");
            }
        }

        /// <summary>
        /// Built from a single flag. The string changes only when RunningEnabled does.
        /// </summary>
        public string OperationRights
        {
            get
            {
                return Helpers.CreateBitMask(new[]
                {
                    RunningEnabled
                }).ToString("X4");
            }
        }

        /// <summary>
        /// Built from the Running flag alone, formatted the same way as the other two properties.
        /// </summary>
        public string OperationRequest
        {
            get
            {
                return Helpers.CreateBitMask(new[]
                {
                    Running
                }).ToString("X4");
            }
        }
    }

    /// <summary>
    /// Tracks sent and received traffic separately, each with its own latest message, a text copy
    /// without timestamp, and a history of at most communicationHistorySize entries.
    /// </summary>
    public class CustomerCommunication
    {
        private const int communicationHistorySize = 10;
        private bool isRtu;
        /// <summary>
        /// Becomes true once more than communicationHistorySize new messages have arrived and never
        /// resets. From then on, each new message evicts the oldest one.
        /// </summary>
        private bool receivedQueueCapacityReached;
        private bool sentQueueCapacityReached;

        /// <summary>
        /// Counts new, non-repeated messages. After the capacity flag is set it is no longer read,
        /// because the short-circuit &amp;&amp; skips it.
        /// </summary>
        private int receivedCounter;
        private int sentCounter;

        /// <summary>
        /// Holds the raw input of the last recorded message. Because it starts as null, the first
        /// message is always recorded.
        /// </summary>
        private string previousReceived;
        private string previousSent;

        /// <summary>
        /// Backing fields filled through the properties, so NUL characters are already replaced
        /// when they are stored.
        /// </summary>
        private string sentCustomerCommunication;
        private string receivedCustomerCommunication;

        /// <summary>
        /// FIFO queues, so the oldest entry is dequeued first and enumerates first.
        /// </summary>
        private Queue<string> sentCustomerCommunicationHistory;
        private Queue<string> receivedCustomerCommunicationHistory;

        /// <summary>
        /// Public fields holding the latest message without timestamp and with CR and LF removed.
        /// They are updated only when a new message is recorded.
        /// </summary>
        public string ReceivedWithoutTime;
        public string SentWithoutTime;

        /// <summary>
        /// Both histories start empty. A history getter called before any Parse call returns an
        /// empty string.
        /// </summary>
        public CustomerCommunication()
        {
            sentCustomerCommunicationHistory = new Queue<string>();
            receivedCustomerCommunicationHistory = new Queue<string>();
            receivedCounter = 0;
            sentCounter = 0;
            receivedQueueCapacityReached = false;
            sentQueueCapacityReached = false;
        }

        /// <summary>
        /// Joins the received entries from oldest to newest with nothing inserted between them. A
        /// new string is built on each read.
        /// </summary>
        public string ReceivedHistory
        {
            get
            {
                string history = "";
                foreach (string entry in receivedCustomerCommunicationHistory)
                {
                    history += entry;
                }
                return history;
            }
        }

        /// <summary>
        /// Same concatenation as ReceivedHistory, applied to the sent queue.
        /// </summary>
        public string SentHistory
        {
            get
            {
                string history = "";
                foreach (string entry in sentCustomerCommunicationHistory)
                {
                    history += entry;
                }
                return history;
            }
        }

        public string SentCustomerCommunication
        {
            get { return sentCustomerCommunication; }
            // Replaces every NUL character with a space so the text displays cleanly. The value
            // must not be null, because Replace is called on it directly.
            set { sentCustomerCommunication = value.Replace('\0', ' '); }
        }

        public string ReceivedCustomerCommunication
        {
            get { return receivedCustomerCommunication; }
            // Same NUL replacement as the sent property. ParseReceived always assigns this through
            // the property.
            set { receivedCustomerCommunication = value.Replace('\0', ' '); }
        }

        /// <summary>
        /// Converts the raw input to text first, then records it only if it differs from the
        /// previous raw input. Only back-to-back repeats are skipped, so a message that comes back
        /// after a different one is recorded again.
        /// </summary>
        public void ParseReceived(string rawReceived, bool isRtu)
        {
            this.isRtu = isRtu;
            string noTimeStamp;
            // Text in RTU mode goes through TrimRtuMessage to drop trailing zero bytes. Any other
            // text goes through Helpers.ExtractStringFromAscii.
            if (isRtu)
            {
                noTimeStamp = TrimRtuMessage(rawReceived);
            }
            else
            {
                noTimeStamp = Helpers.ExtractStringFromAscii(rawReceived);
            }
            // The comparison uses the raw string, not the converted text. Two raw inputs that
            // differ only in trailing "00" pairs therefore count as different messages.
            if (previousReceived != rawReceived)
            {
                previousReceived = rawReceived;
                receivedCounter++;
                // Trace: messages 1 to 10 are simply enqueued. The 11th pushes the counter to 11,
                // which is greater than 10, so the flag flips and from then on the queue holds
                // exactly 10 entries.
                if (!receivedQueueCapacityReached && receivedCounter > communicationHistorySize)
                {
                    receivedQueueCapacityReached = true;
                }
                // The timestamped line is what goes into the history. ReceivedWithoutTime is built
                // from the untimestamped text instead.
                ReceivedCustomerCommunication = Helpers.LineWithStamp(noTimeStamp);
                ReceivedWithoutTime = noTimeStamp.Replace("\n", "").Replace("\r", "");
                if (receivedQueueCapacityReached)
                {
                    // Removing the oldest entry before adding the new one keeps the count at
                    // communicationHistorySize. The queue is never empty here, because the flag
                    // can only be set after more than that many enqueues.
                    receivedCustomerCommunicationHistory.Dequeue();
                    receivedCustomerCommunicationHistory.Enqueue(ReceivedCustomerCommunication);
                }
                else
                {
                    receivedCustomerCommunicationHistory.Enqueue(ReceivedCustomerCommunication);
                }
            }
        }

        /// <summary>
        /// Mirrors ParseReceived, but uses its own counter, flag, previous value and queue. The
        /// sent history therefore fills and rolls over independently of the received history.
        /// </summary>
        public void ParseSent(string rawSent, bool isRtu)
        {
            this.isRtu = isRtu;
            string noTimeStamp;
            if (isRtu)
            {
                noTimeStamp = TrimRtuMessage(rawSent);
            }
            else
            {
                noTimeStamp = Helpers.ExtractStringFromAscii(rawSent);
            }
            // Only a change from the last raw sent string is recorded, so a command repeated
            // back-to-back appears once.
            if (previousSent != rawSent)
            {
                previousSent = rawSent;
                sentCounter++;
                // Same threshold as the received side. The eleventh distinct sent message starts
                // the eviction.
                if (!sentQueueCapacityReached && sentCounter > communicationHistorySize)
                {
                    sentQueueCapacityReached = true;
                }
                SentCustomerCommunication = Helpers.LineWithStamp(noTimeStamp);
                SentWithoutTime = noTimeStamp.Replace("\n", "").Replace("\r", "");
                // Keeps the sent queue at communicationHistorySize entries once it has filled.
                if (sentQueueCapacityReached)
                {
                    sentCustomerCommunicationHistory.Dequeue();
                    sentCustomerCommunicationHistory.Enqueue(SentCustomerCommunication);
                }
                else
                {
                    sentCustomerCommunicationHistory.Enqueue(SentCustomerCommunication);
                }
            }
        }

        /// <summary>
        /// Treats the message as two-character pairs starting at index 0. With an odd length the
        /// last single character is never examined and is cut off: "01A" returns "01".
        /// </summary>
        private string TrimRtuMessage(string message)
        {
            int trimIndex = 0;
            // Keeps the end of the last byte (hex pair) that is not "00", so the result ends just
            // before the trailing zero bytes. Example: "0103A00000" returns "0103A0" (index 6).
            for (var i = 1; i < message.Length; i += 2)
            {
                // Last non zero byte
                if (message.Substring(i - 1, 2) != "00")
                {
                    // The index points just past the current pair. Because later non-zero pairs
                    // overwrite it, the last one wins, and "00" pairs between non-zero ones stay
                    // in the result.
                    trimIndex = i + 1;
                }
            }
            // Substring with trimIndex 0 returns an empty string, so a message of zero bytes only
            // is shown as blank.
            return message.Substring(0, trimIndex);
        }
    }

    /// <summary>
    /// Shared static tables for the model. Their dictionary initializers use Add, so a duplicate
    /// key would throw when the class is first used.
    /// </summary>
    public static class HrrConstants
    {
        /// <summary>
        /// Public integer constants. Integer division by them would drop fractions, so code that
        /// needs fractional results must convert to a floating type first.
        /// </summary>
        public const int TemperatureDivisor = 100;
        public const int CurrentDivisor = 100;
        public const int PressureDivisor = 1000;
        public const int DiDivisor = 10;
        public const int FlowDivisor = 10;
        public const int NoDivisor = 1;

        public const string PT1 = "PT1";
        public const string PT2 = "PT2";
        public const string EvaporatingTemperature = "EvaporatingTemperature";
        public const string CondensingTemperature = "CondensingTemperature";
        public const string Superheat = "Superheat";
        public const string TH1 = "TH1";
        public const string TH2 = "TH2";
        public const string TH3 = "TH3";
        public const string TH4 = "TH4";
        public const string DischargePressure = "DischargePressure";
        public const string RefrigerantHighPressure = "RefrigerantHighPressure";
        public const string RefrigerantLowPressure = "RefrigerantLowPressure";
        public const string DI = "DI";
        public const string DischargeFlowRate = "DischargeFlowRate";
        public const string CT = "CT";

        /// <summary>
        /// A public static field that is not readonly, so both the array reference and its elements
        /// can be changed at runtime by any code.
        /// </summary>
        public static int[] ConversionDivisors = { 100, 1, 100, 10, 1, 10, 10, 1, 100, 100, 100, 1, 100, 100, 1, 1, 1, 100, 100, 1, 1, 1, 1, 1000, 1, 10, 1, 10, 100, 100, 1, 1, 1, 100, 1, 1, 10, 10, 10, 1000, 10, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1, 1 };

        /// <summary>
        /// A mutable static field. Its entries match MinimumSettingLimitDefault, which stays
        /// available as a separate instance if this one is edited. A null value carries no number
        /// for that setting.
        /// </summary>
        public static Dictionary<SettingConstants.Setting, double?> MinimumSettingLimit = new Dictionary<SettingConstants.Setting, double?>()
        {
            { SettingConstants.Setting.TempSp, 5 },
            { SettingConstants.Setting.OffsetMd, null },
            { SettingConstants.Setting.Offset, -20 },
            { SettingConstants.Setting.PumpOutput, 60 },
            { SettingConstants.Setting.TemperatureControl, -10 },
            { SettingConstants.Setting.DiType, null },
            { SettingConstants.Setting.DiSp, 0.5 },
            { SettingConstants.Setting.DiHys, 0.1 },
            { SettingConstants.Setting.ExCtrl, null },
            { SettingConstants.Setting.ExOff, -9.9 },
            { SettingConstants.Setting.ExTempHi, 5 },
            { SettingConstants.Setting.ExTempLo, 5 },
            { SettingConstants.Setting.ExDelay, 0 },
            { SettingConstants.Setting.TempHBand, 0.1 },
            { SettingConstants.Setting.TempLBand, -9.9 },
            { SettingConstants.Setting.TBTm, 10 },
            { SettingConstants.Setting.TBStrTm, 0 },
            { SettingConstants.Setting.TBOutTm, 0 },
            { SettingConstants.Setting.TOTempHi, 5 },
            { SettingConstants.Setting.TOTempLo, 1 },
            { SettingConstants.Setting.TOStrTm, 0 },
            { SettingConstants.Setting.TOOutTm, 0 },
            { SettingConstants.Setting.TOSet, null },
            { SettingConstants.Setting.sp, null },
            { SettingConstants.Setting.AlmHiPrs, 0.05 },
            { SettingConstants.Setting.AlmHiPrsTm, 0 },
            { SettingConstants.Setting.AlmLoFlow, 2 },
            { SettingConstants.Setting.AlmLoFlowTm, 0 },
            { SettingConstants.Setting.AlmDiHiusmHi, 0.4 },
            { SettingConstants.Setting.AlmExTempHi, 10 },
            { SettingConstants.Setting.AlmExTempLo, 5 },
            { SettingConstants.Setting.AlmCommTm, 1 },
            { SettingConstants.Setting.DiDuty, 0 },
            { SettingConstants.Setting.AlmPumpTm, 0 },
            { SettingConstants.Setting.AlmPumpTemp, 5 },
            { SettingConstants.Setting.MentFilterTm, 1 },
            { SettingConstants.Setting.MentDiTm, 1 },
            { SettingConstants.Setting.AlmDiHi, null },

            { SettingConstants.Setting.AlmWrnLo, null },
            { SettingConstants.Setting.AlmWrnHi, null },
            { SettingConstants.Setting.AlmFltLo, null },
            { SettingConstants.Setting.AlmFltHi, null },
            { SettingConstants.Setting.AlmAutoLo, null },
            { SettingConstants.Setting.AlmAutoHi, null },
            { SettingConstants.Setting.CommSet, null },
            { SettingConstants.Setting.CommSAdr, null },
            { SettingConstants.Setting.DI1Sel, null },

            { SettingConstants.Setting.DI1DelayTm, 0 },
            { SettingConstants.Setting.DI1AlmTm, 0 },
            { SettingConstants.Setting.DI2Sel, null },
            { SettingConstants.Setting.DI2DelayTm, 0 },
            { SettingConstants.Setting.DI2AlmTm, 0 },
            { SettingConstants.Setting.DO1Sel, null },
            { SettingConstants.Setting.DO2Sel, null },
            { SettingConstants.Setting.DO3Sel, null },
            { SettingConstants.Setting.IntDt, null },
        };

        /// <summary>
        /// The readonly keyword stops the field from being reassigned, but its entries can still be
        /// changed.
        /// </summary>
        public static readonly Dictionary<SettingConstants.Setting, double?> MinimumSettingLimitDefault = new Dictionary<SettingConstants.Setting, double?>()
        {
            { SettingConstants.Setting.TempSp, 5 },
            { SettingConstants.Setting.OffsetMd, null },
            { SettingConstants.Setting.Offset, -20 },
            { SettingConstants.Setting.PumpOutput, 60 },
            { SettingConstants.Setting.TemperatureControl, -10 },
            { SettingConstants.Setting.DiType, null },
            { SettingConstants.Setting.DiSp, 0.5 },
            { SettingConstants.Setting.DiHys, 0.1 },
            { SettingConstants.Setting.ExCtrl, null },
            { SettingConstants.Setting.ExOff, -9.9 },
            { SettingConstants.Setting.ExTempHi, 5 },
            { SettingConstants.Setting.ExTempLo, 5 },
            { SettingConstants.Setting.ExDelay, 0 },
            { SettingConstants.Setting.TempHBand, 0.1 },
            { SettingConstants.Setting.TempLBand, -9.9 },
            { SettingConstants.Setting.TBTm, 10 },
            { SettingConstants.Setting.TBStrTm, 0 },
            { SettingConstants.Setting.TBOutTm, 0 },
            { SettingConstants.Setting.TOTempHi, 5 },
            { SettingConstants.Setting.TOTempLo, 1 },
            { SettingConstants.Setting.TOStrTm, 0 },
            { SettingConstants.Setting.TOOutTm, 0 },
            { SettingConstants.Setting.TOSet, null },
            { SettingConstants.Setting.sp, null },
            { SettingConstants.Setting.AlmHiPrs, 0.05 },
            { SettingConstants.Setting.AlmHiPrsTm, 0 },
            { SettingConstants.Setting.AlmLoFlow, 2 },
            { SettingConstants.Setting.AlmLoFlowTm, 0 },
            { SettingConstants.Setting.AlmDiHiusmHi, 0.4 },
            { SettingConstants.Setting.AlmExTempHi, 10 },
            { SettingConstants.Setting.AlmExTempLo, 5 },
            { SettingConstants.Setting.AlmCommTm, 1 },
            { SettingConstants.Setting.DiDuty, 0 },
            { SettingConstants.Setting.AlmPumpTm, 0 },
            { SettingConstants.Setting.AlmPumpTemp, 5 },
            { SettingConstants.Setting.MentFilterTm, 1 },
            { SettingConstants.Setting.MentDiTm, 1 },
            { SettingConstants.Setting.AlmDiHi, null },

            { SettingConstants.Setting.AlmWrnLo, null },
            { SettingConstants.Setting.AlmWrnHi, null },
            { SettingConstants.Setting.AlmFltLo, null },
            { SettingConstants.Setting.AlmFltHi, null },
            { SettingConstants.Setting.AlmAutoLo, null },
            { SettingConstants.Setting.AlmAutoHi, null },
            { SettingConstants.Setting.CommSet, null },
            { SettingConstants.Setting.CommSAdr, null },
            { SettingConstants.Setting.DI1Sel, null },

            { SettingConstants.Setting.DI1DelayTm, 0 },
            { SettingConstants.Setting.DI1AlmTm, 0 },
            { SettingConstants.Setting.DI2Sel, null },
            { SettingConstants.Setting.DI2DelayTm, 0 },
            { SettingConstants.Setting.DI2AlmTm, 0 },
            { SettingConstants.Setting.DO1Sel, null },
            { SettingConstants.Setting.DO2Sel, null },
            { SettingConstants.Setting.DO3Sel, null },
            { SettingConstants.Setting.IntDt, null },
        };

        /// <summary>
        /// The upper counterpart of MinimumSettingLimit, with the same keys. For example, TempSp
        /// spans 5 to 35 across the two tables, and TempLBand spans -9.9 to -0.1.
        /// </summary>
        public static Dictionary<SettingConstants.Setting, double?> MaximumSettingLimit = new Dictionary<SettingConstants.Setting, double?>()
        {
            { SettingConstants.Setting.TempSp, 35 },
            { SettingConstants.Setting.OffsetMd, null },
            { SettingConstants.Setting.Offset, 20 },
            { SettingConstants.Setting.PumpOutput, 100 },
            { SettingConstants.Setting.TemperatureControl, 10 },
            { SettingConstants.Setting.DiType, null },
            { SettingConstants.Setting.DiSp, 45 },
            { SettingConstants.Setting.DiHys, 10 },
            { SettingConstants.Setting.ExCtrl, null },
            { SettingConstants.Setting.ExOff, 9.9 },
            { SettingConstants.Setting.ExTempHi, 35 },
            { SettingConstants.Setting.ExTempLo, 35 },
            { SettingConstants.Setting.ExDelay, 99 },
            { SettingConstants.Setting.TempHBand, 9.9 },
            { SettingConstants.Setting.TempLBand, -0.1 },
            { SettingConstants.Setting.TBTm, 9999 },
            { SettingConstants.Setting.TBStrTm, 9999 },
            { SettingConstants.Setting.TBOutTm, 600 },
            { SettingConstants.Setting.TOTempHi, 45 },
            { SettingConstants.Setting.TOTempLo, 40 },
            { SettingConstants.Setting.TOStrTm, 9999 },
            { SettingConstants.Setting.TOOutTm, 600 },
            { SettingConstants.Setting.TOSet, null },
            { SettingConstants.Setting.sp, null },
            { SettingConstants.Setting.AlmHiPrs, 0.5 },
            { SettingConstants.Setting.AlmHiPrsTm, 60 },
            { SettingConstants.Setting.AlmLoFlow, 15 },
            { SettingConstants.Setting.AlmLoFlowTm, 600 },
            { SettingConstants.Setting.AlmDiHiusmHi, 46 },
            { SettingConstants.Setting.AlmExTempHi, 45 },
            { SettingConstants.Setting.AlmExTempLo, 40 },
            { SettingConstants.Setting.AlmCommTm, 600 },
            { SettingConstants.Setting.DiDuty, 1000000 },
            { SettingConstants.Setting.AlmPumpTm, 9999 },
            { SettingConstants.Setting.AlmPumpTemp, 45 },
            { SettingConstants.Setting.MentFilterTm, 9999 },
            { SettingConstants.Setting.MentDiTm, 9999 },
            { SettingConstants.Setting.AlmDiHi, null },

            { SettingConstants.Setting.AlmWrnLo, null },
            { SettingConstants.Setting.AlmWrnHi, null },
            { SettingConstants.Setting.AlmFltLo, null },
            { SettingConstants.Setting.AlmFltHi, null },
            { SettingConstants.Setting.AlmAutoLo, null },
            { SettingConstants.Setting.AlmAutoHi, null },
            { SettingConstants.Setting.CommSet, null },
            { SettingConstants.Setting.CommSAdr, null },
            { SettingConstants.Setting.DI1Sel, null },

            { SettingConstants.Setting.DI1DelayTm, 300 },
            { SettingConstants.Setting.DI1AlmTm, 10 },
            { SettingConstants.Setting.DI2Sel, null },
            { SettingConstants.Setting.DI2DelayTm, 300 },
            { SettingConstants.Setting.DI2AlmTm, 10 },
            { SettingConstants.Setting.DO1Sel, null },
            { SettingConstants.Setting.DO2Sel, null },
            { SettingConstants.Setting.DO3Sel, null },
            { SettingConstants.Setting.IntDt, null },
        };

        /// <summary>
        /// Unchanged copy of MaximumSettingLimit's initial values. As with the minimum default,
        /// only the reference is readonly.
        /// </summary>
        public static readonly Dictionary<SettingConstants.Setting, double?> MaximumSettingLimitDefault = new Dictionary<SettingConstants.Setting, double?>()
        {
            { SettingConstants.Setting.TempSp, 35 },
            { SettingConstants.Setting.OffsetMd, null },
            { SettingConstants.Setting.Offset, 20 },
            { SettingConstants.Setting.PumpOutput, 100 },
            { SettingConstants.Setting.TemperatureControl, 10 },
            { SettingConstants.Setting.DiType, null },
            { SettingConstants.Setting.DiSp, 45 },
            { SettingConstants.Setting.DiHys, 10 },
            { SettingConstants.Setting.ExCtrl, null },
            { SettingConstants.Setting.ExOff, 9.9 },
            { SettingConstants.Setting.ExTempHi, 35 },
            { SettingConstants.Setting.ExTempLo, 35 },
            { SettingConstants.Setting.ExDelay, 99 },
            { SettingConstants.Setting.TempHBand, 9.9 },
            { SettingConstants.Setting.TempLBand, -0.1 },
            { SettingConstants.Setting.TBTm, 9999 },
            { SettingConstants.Setting.TBStrTm, 9999 },
            { SettingConstants.Setting.TBOutTm, 600 },
            { SettingConstants.Setting.TOTempHi, 45 },
            { SettingConstants.Setting.TOTempLo, 40 },
            { SettingConstants.Setting.TOStrTm, 9999 },
            { SettingConstants.Setting.TOOutTm, 600 },
            { SettingConstants.Setting.TOSet, null },
            { SettingConstants.Setting.sp, null },
            { SettingConstants.Setting.AlmHiPrs, 0.5 },
            { SettingConstants.Setting.AlmHiPrsTm, 60 },
            { SettingConstants.Setting.AlmLoFlow, 15 },
            { SettingConstants.Setting.AlmLoFlowTm, 600 },
            { SettingConstants.Setting.AlmDiHiusmHi, 46 },
            { SettingConstants.Setting.AlmExTempHi, 45 },
            { SettingConstants.Setting.AlmExTempLo, 40 },
            { SettingConstants.Setting.AlmCommTm, 600 },
            { SettingConstants.Setting.DiDuty, 1000000 },
            { SettingConstants.Setting.AlmPumpTm, 9999 },
            { SettingConstants.Setting.AlmPumpTemp, 45 },
            { SettingConstants.Setting.MentFilterTm, 9999 },
            { SettingConstants.Setting.MentDiTm, 9999 },
            { SettingConstants.Setting.AlmDiHi, null },

            { SettingConstants.Setting.AlmWrnLo, null },
            { SettingConstants.Setting.AlmWrnHi, null },
            { SettingConstants.Setting.AlmFltLo, null },
            { SettingConstants.Setting.AlmFltHi, null },
            { SettingConstants.Setting.AlmAutoLo, null },
            { SettingConstants.Setting.AlmAutoHi, null },
            { SettingConstants.Setting.CommSet, null },
            { SettingConstants.Setting.CommSAdr, null },
            { SettingConstants.Setting.DI1Sel, null },

            { SettingConstants.Setting.DI1DelayTm, 300 },
            { SettingConstants.Setting.DI1AlmTm, 10 },
            { SettingConstants.Setting.DI2Sel, null },
            { SettingConstants.Setting.DI2DelayTm, 300 },
            { SettingConstants.Setting.DI2AlmTm, 10 },
            { SettingConstants.Setting.DO1Sel, null },
            { SettingConstants.Setting.DO2Sel, null },
            { SettingConstants.Setting.DO3Sel, null },
            { SettingConstants.Setting.IntDt, null },
        };

        /// <summary>
        /// Maps each process-value name to a position from 0 to 14. Every name here also has an
        /// entry in ProcessDataFormat.
        /// </summary>
        public static Dictionary<string, int> ProcessDataMapping = new Dictionary<string, int>()
        {
            { PT1, 0 },
            { PT2, 1 },
            { EvaporatingTemperature, 2 },
            { CondensingTemperature, 3 },
            { Superheat, 4},
            { TH1, 5 },
            { TH2, 6 },
            { TH3, 7 },
            { TH4, 8 },
            { DischargePressure, 9 },
            { RefrigerantHighPressure, 10 },
            { RefrigerantLowPressure, 11 },
            { DI, 12 },
            { DischargeFlowRate, 13 },
            { CT, 14 }
        };

        /// <summary>
        /// Standard .NET format strings: "N1" gives one decimal place with group separators, "N2"
        /// gives two, and "F0" gives a whole number without separators.
        /// </summary>
        public static Dictionary<string, string> ProcessDataFormat = new Dictionary<string, string>()
        {
            { PT1, "N1" },
            { PT2, "N1" },
            { EvaporatingTemperature, "N1" },
            { CondensingTemperature, "N1" },
            { Superheat, "N1" },
            { TH1, "N1" },
            { TH2, "N1" },
            { TH3, "N1" },
            { TH4, "N1" },
            { DischargePressure, "N2" },
            { RefrigerantHighPressure, "N2" },
            { RefrigerantLowPressure, "N2" },
            { DI, "F0" },
            { DischargeFlowRate, "N1" },
            { CT, "N1" }
        };

        /// <summary>
        /// No values are assigned explicitly, so they number 0 to 10 in declaration order.
        /// Inserting or reordering members changes the integer behind each command.
        /// </summary>
        public enum Commands
        {
            /// <summary>
            /// Along with SwitchMaintenance and Disconnect, one of only three commands that change
            /// RequestedCore in Chiller.AcceptCommand.
            /// </summary>
            SwitchOperation,
            SetTemperature,
            SwitchMaintenance,
            FactoryReset,
            GetSettings,
            SetSettings,
            GetRecentAlarms,
            GetAllAlarms,
            GetAlarmDetails,
            GetCurrentAlarms,
            Disconnect
        }
    }
}
