/*
 * Runs the serial layer end to end over pseudo-terminals. ChillerSearcher connects by hand and
 * automatically, SerialMessenger and Messages run polling cycles, and writes change the unit's
 * state. HrrCommunication's error texts are checked for exception replies, wrong checksums and
 * replies of the wrong length. StandInLines starts either the chiller program from stubs on COM7
 * or a raw STDIO line that the test fills with replies before it sends, and Dispose stops them.
 * Private constants are read by reflection so the asserts follow the texts the code uses.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using HRR.Model;
using HRR.Model.Chiller;
using HRR.Model.Communication;
using Xunit;
using RequestType = HRR.Model.Communication.Request.RequestType;

namespace HRR.Tests
{
    /// <summary>
    /// Tests in this collection run one at a time, because they share port names and the processes
    /// behind them.
    /// </summary>
    [CollectionDefinition(Name, DisableParallelization = true)]
    public class SerialLineCollection
    {
        public const string Name = "Serial line";
    }

    /// <summary>
    /// The serial layer talking to the chiller stand-in of stubs/ over a pseudo-terminal; each
    /// test starts the peers it needs and they are stopped after it.
    /// </summary>
    [Collection(SerialLineCollection.Name)]
    public class SerialLayerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so each test gets fresh peers, and Dispose
        /// stops them.
        /// </summary>
        private readonly StandInLines lines = new StandInLines();

        public void Dispose()
        {
            lines.Dispose();
        }

        [Fact]
        public void ManualConnectOpensThePortOfTheCaptionAndFailsWithNothingBehindIt()
        {
            // COM7 has the chiller program behind it, and per the test name ManuallyConnectChiller
            // opens the port named in the caption's brackets.
            lines.StartChiller();
            var searcher = new ChillerSearcher();
            ChillerConnectionCompletedEventArgs result = null;
            searcher.ChillerConnectionCompleted += (sender, e) => result = e;

            searcher.ManuallyConnectChiller("USB Serial Port (COM7)");

            Assert.True(result.ChillerConnected);
            Assert.True(result.HrrCommunication.SerialPort.IsOpen);
            // Closed so that COM7 is free again for the next connect and for Dispose.
            result.HrrCommunication.SerialPort.Close();

            // Nothing runs behind COM5, so the connect fails and no communication object comes
            // back.
            searcher.ManuallyConnectChiller("USB Serial Port (COM5)");

            Assert.False(result.ChillerConnected);
            Assert.Null(result.HrrCommunication);
        }

        [Fact]
        public async Task AutomaticConnectTakesThePortCarryingTheDeviceName()
        {
            lines.StartChiller();

            // Only the second caption carries the device name, so COM7 is the port expected.
            var result = await AutomaticallyConnect("USB Serial Port (COM3)", Constant(typeof(ChillerSearcher), "DeviceName") + " (COM7)");

            Assert.True(result.ChillerConnected && result.Automatic);
            Assert.Equal("COM7", result.HrrCommunication.SerialPort.PortName);
            Assert.True(result.HrrCommunication.SerialPort.IsOpen);
            result.HrrCommunication.SerialPort.Close();
        }

        [Fact]
        public async Task AutomaticConnectPingsThePortsWhenThePortCarryingTheDeviceNameDoesNotOpen()
        {
            lines.StartChiller();

            // COM4 carries the device name but nothing is behind it, so the searcher pings the
            // ports and finds the chiller on COM7.
            var result = await AutomaticallyConnect(Constant(typeof(ChillerSearcher), "DeviceName") + " (COM4)", "USB Serial Port (COM7)");

            Assert.True(result.ChillerConnected);
            Assert.Equal("COM7", result.HrrCommunication.SerialPort.PortName);
            result.HrrCommunication.SerialPort.Close();
        }

        [Fact]
        public async Task AutomaticConnectPingsThePortsAndPassesOverAPeerFailingThePowerSupplyCheck()
        {
            lines.StartChiller();
            // A loopback answers the ping with the ping itself.
            lines.Start("COM9", "EXEC:cat", true);

            // The loopback's echo fails the power supply check, so it is passed over for COM7.
            var result = await AutomaticallyConnect("Loopback (COM9)", "USB Serial Port (COM7)");

            Assert.True(result.ChillerConnected);
            Assert.Equal("COM7", result.HrrCommunication.SerialPort.PortName);
            result.HrrCommunication.SerialPort.Close();

            // With only the loopback left, nothing qualifies and the connect fails.
            result = await AutomaticallyConnect("Loopback (COM9)");

            Assert.False(result.ChillerConnected);
        }

        [Fact]
        public void PingTakesA400VSupplyFromBits0To9BesideTheWaterCooledFlag()
        {
            // Here the test is the unit: register 8667 reads 0590, water cooled (bit 10) and 400 V.
            var unit = lines.Start("COM6", "STDIO");
            // The reply waits in the line before the ping: byte count 02, data 0590 (0x0590 &
            // 0x3FF = 0x190 = 400), and LRC 00, since 65 + 04 + 02 + 05 + 90 makes 0x100.
            unit.StandardInput.Write(":650402059000\r\n");
            unit.StandardInput.Flush();
            var searcher = new ChillerSearcher();
            ChillerConnectionCompletedEventArgs result = null;
            searcher.ChillerConnectionCompleted += (sender, e) => result = e;

            searcher.ManuallyConnectChiller("USB Serial Port (COM6)");

            Assert.True(result.ChillerConnected);
            result.HrrCommunication.SerialPort.Close();
        }

        [Fact]
        public async Task PollingCycleGivesOneMergedResponsePerTypeThatTheModelParses()
        {
            lines.StartChiller();
            var messages = new Messages();
            // The initial reads are queued once, and the main window's static requests are queued
            // for each cycle.
            foreach (var request in Request.InitialRead)
                messages.AddDynamicRequest(request);
            foreach (var request in Request.StaticRequests[HrrCommunication.Window.MainWindow])
                messages.AddStaticRequest(request);

            // Null means ResponsesReceived came before any communication error.
            Assert.Null(await RunCycle(messages));

            // One response per type, in the order the types were queued, with split reads already
            // joined.
            Assert.Equal(Request.InitialRead.Concat(Request.StaticRequests[HrrCommunication.Window.MainWindow]), messages.Responses.Select(response => response.Type));
            // Each merged content holds four hex digits per register of its type's size.
            Assert.All(messages.Responses, response => Assert.Equal(Request.RequestRegisterSize[response.Type] * 4, response.Content.Length));
            var type = new Model.Chiller.Type { RawChillerType = Content(messages, RequestType.ReadChillerType), RawChillerVersion = Content(messages, RequestType.ReadFirmwareVersion) };
            var settings = new Settings { RawSettings = Content(messages, RequestType.ReadSettings) };
            // DI is read as a signed register in tenths and given as text with one decimal.
            var processData = new ProcessData(type, settings) { DiValue = (Convert.ToInt16(Content(messages, RequestType.ReadDiValue), 16) / 10.0).ToString("F1", CultureInfo.InvariantCulture) };
            processData.RawProcessData = Content(messages, RequestType.ReadProcessData);
            // These values come from the Registers.txt table that the chiller program loads.
            Assert.Equal("HRR012-WF-20-D", type.ProductNumber);
            Assert.Equal("JC291", type.SerialNumber);
            Assert.Equal("2.40", type.FirmwareVersion);
            Assert.Equal("0898", settings.ProcessedSettings[(int)SettingConstants.Setting.TempSp]);
            Assert.Equal("22.1", processData[HrrConstants.TH1]);
            Assert.Equal("18.5", processData[HrrConstants.DischargeFlowRate]);
            Assert.Equal("0.35", processData[HrrConstants.DischargePressure]);
            // The main window's leak and level-switch lamps come from the port I/O registers.
            Assert.Equal(new string('0', 28), Content(messages, RequestType.ReadPortIoStatus));
        }

        [Fact]
        public async Task RunMaintenanceAndSetTemperatureReachTheUnitAndReadBackChanged()
        {
            lines.StartChiller();
            // Maintenance, running enabled and running give 0001 in each of the three masks.
            var requested = new Core { Maintenance = true, RunningEnabled = true, Running = true };
            var settings = new Settings();
            var writeSettings = new string[settings.ProcessedSettings.Length];
            // Only TempSp is given, as 0A28; the rest of the array is left null for
            // SetRequestedSettings.
            writeSettings[(int)SettingConstants.Setting.TempSp] = "0A28";
            settings.SetRequestedSettings(writeSettings);
            var messages = new Messages();
            messages.AddDynamicRequest(RequestType.SetOperationMode, requested.OperationMode);
            messages.AddDynamicRequest(RequestType.SetOperationRequest, requested.OperationRequest);
            messages.AddDynamicRequest(RequestType.SetOperationRights, requested.OperationRights);
            // The chiller program stores writes at 8F00 at 8600, so the ReadSettings queued after
            // the write sees the new value.
            messages.AddDynamicRequest(RequestType.WriteSettings, settings.RequestedSettings);
            messages.AddDynamicRequest(RequestType.ReadOperationStatus);
            messages.AddDynamicRequest(RequestType.ReadSettings);

            Assert.Null(await RunCycle(messages));

            // The write-single reply echoes the value, so bit 0 of the SetOperationMode response
            // is the maintenance flag as written.
            Assert.True(Helpers.RegisterToTruthTable(Content(messages, RequestType.SetOperationMode))[0]);
            // The chiller program copies bit 0 of the operation request into bit 0 of the chiller
            // status, which Operating reads back.
            Assert.True(Operating(messages));
            Assert.Equal(settings.RequestedSettings, Content(messages, RequestType.ReadSettings));

            requested.Running = false;
            // A new Messages, so the second cycle sends only the stop request and the status read.
            messages = new Messages();
            messages.AddDynamicRequest(RequestType.SetOperationRequest, requested.OperationRequest);
            messages.AddDynamicRequest(RequestType.ReadOperationStatus);

            Assert.Null(await RunCycle(messages));

            Assert.False(Operating(messages));
        }

        [Fact]
        public async Task ExceptionReplyStopsTheCycleWithTheErroneousRequestText()
        {
            lines.StartChiller();
            var messages = new Messages();
            // A read at 9000 built by hand under the ReadDiValue type; the unit answers it with
            // function 84 and code 02.
            messages.Requests.Add(new Message { Type = RequestType.ReadDiValue, Content = MessageParser.BuildRequests(MessageParser.RegisterOperations.ReadMultiple, "9000", 1)[0] });
            // Queued after the failing read; the cycle stops at the error, so Responses ends with
            // one Error entry.
            messages.AddDynamicRequest(RequestType.ReadProcessData);

            var error = await RunCycle(messages);

            // The text starts with the erroneous-response prefix, names the request error and
            // quotes the exception reply.
            Assert.StartsWith(SerialCommunication.ErroneousResponse, error.ErrorMessage);
            Assert.Contains(Constant(typeof(HrrCommunication), "RequestError"), error.ErrorMessage);
            Assert.Contains(":658402", error.ErrorMessage);
            Assert.Equal(RequestType.Error, Assert.Single(messages.Responses).Type);
        }

        [Fact]
        public void ReplyWithAWrongLrcGivesTheChecksumError()
        {
            // Here the test is the unit: what it writes to socat comes out of COM8.
            var unit = lines.Start("COM8", "STDIO");
            var hrrCommunication = new HrrCommunication(new CustomSerialPort("COM8"));
            // The frame ends in 05 where its LRC is 04, so the checksum check fails.
            unit.StandardInput.Write(":65068C04000105\r\n");
            unit.StandardInput.Flush();

            var response = hrrCommunication.Communicate(MessageParser.BuildRequests(MessageParser.RegisterOperations.WriteSingle, "8C04", 1, "0001")[0]);

            Assert.Equal(SerialCommunication.ErroneousResponse + Constant(typeof(HrrCommunication), "ChecksumError"), response);
            hrrCommunication.SerialPort.Close();
        }

        [Fact]
        public void ReadWhoseRepliesKeepHavingTheWrongLengthGivesAnErroneousResponse()
        {
            // Here the test is the unit: each of the ping's seven tries is answered with two
            // registers where one was asked for.
            var unit = lines.Start("COM8", "STDIO");
            var hrrCommunication = new HrrCommunication(new CustomSerialPort("COM8"));
            // Each frame has LRC 93 (65 + 04 + 04 = 0x6D, and 0x100 - 0x6D = 0x93), so it passes
            // the checksum and fails only on its length.
            unit.StandardInput.Write(string.Concat(Enumerable.Repeat(":6504040000000093\r\n", 7)));
            unit.StandardInput.Flush();

            var response = hrrCommunication.Communicate(MessageParser.BuildRequests(MessageParser.RegisterOperations.ReadMultiple, "8667", 1)[0], true);

            Assert.StartsWith(SerialCommunication.ErroneousResponse, response);
            hrrCommunication.SerialPort.Close();
        }

        [Fact]
        public void ExceptionReplyToAWriteMultipleGivesTheErroneousRequestText()
        {
            // Here the test is the unit: it refuses the write with exception code 02.
            var unit = lines.Start("COM8", "STDIO");
            var hrrCommunication = new HrrCommunication(new CustomSerialPort("COM8"));
            // Function 0x90 is 0x10 with its high bit set, followed by code 02 and LRC 09, since
            // 65 + 90 + 02 = 0xF7.
            unit.StandardInput.Write(":65900209\r\n");
            unit.StandardInput.Flush();

            var response = hrrCommunication.Communicate(MessageParser.BuildRequests(MessageParser.RegisterOperations.WriteMultiple, "8F00", 1, "0A28")[0]);

            Assert.StartsWith(SerialCommunication.ErroneousResponse, response);
            Assert.Contains(Constant(typeof(HrrCommunication), "RequestError"), response);
            hrrCommunication.SerialPort.Close();
        }

        /// <summary>
        /// Starts an automatic search over the given captions and returns the first completion
        /// event, or fails the test on timeout.
        /// </summary>
        private static async Task<ChillerConnectionCompletedEventArgs> AutomaticallyConnect(params string[] captions)
        {
            var searcher = new ChillerSearcher();
            var done = new TaskCompletionSource<ChillerConnectionCompletedEventArgs>();
            // TrySetResult keeps the first result if the event is raised again.
            searcher.ChillerConnectionCompleted += (sender, e) => done.TrySetResult(e);

            searcher.AutomaticallyConnectChiller(captions.ToList());

            return await Within(done.Task);
        }

        /// <summary>
        /// One communication cycle on COM7; gives the error it raised, or null when the responses
        /// came.
        /// </summary>
        private static async Task<CommunicationErrorEventArgs> RunCycle(Messages messages)
        {
            // Each cycle opens its own port to COM7 and closes it afterwards, so cycles in one
            // test do not share a port.
            var messenger = new SerialMessenger(new HrrCommunication(new CustomSerialPort(StandInLines.ChillerPort)), messages);
            var done = new TaskCompletionSource<CommunicationErrorEventArgs>();
            // Whichever event comes first settles the task, and the other is ignored.
            messenger.ResponsesReceived += (sender, e) => done.TrySetResult(null);
            messenger.CommunicationErrorOccured += (sender, e) => done.TrySetResult(e);

            messenger.InitiateCommunication();

            var error = await Within(done.Task);
            // Closed before returning, so the next cycle can open COM7 again.
            messenger.ClosePort();
            return error;
        }

        private static async Task<T> Within<T>(Task<T> task)
        {
            // Fails when the delay ends first; otherwise the task has completed, so Result does
            // not block.
            Assert.Same(task, await Task.WhenAny(task, Task.Delay(StandInLines.Timeout)));
            return task.Result;
        }

        private static string Content(Messages messages, RequestType type)
        {
            // Single fails the test when a type has no response or more than one, which also
            // checks the merging.
            return messages.Responses.Single(response => response.Type == type).Content;
        }

        private static bool Operating(Messages messages)
        {
            // Splits the status content into registers, picks the chiller status register and
            // tests its operating bit.
            var chillerStatus = Helpers.SplitRegisters(Content(messages, RequestType.ReadOperationStatus))[(int)OperationStatus.OperationStati.ChillerStatus];
            return Helpers.RegisterToTruthTable(chillerStatus)[(int)OperationStatus.ChillerStatus.OperatingStatus];
        }

        private static string Constant(System.Type type, string name)
        {
            // GetField finds only private static fields, and GetRawConstantValue works only on
            // constants, so a wrong name fails the test.
            return (string)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
        }
    }
}
