/*
 * Defines the controller requests and the fixed tables Messages uses to frame them. For every
 * request type except Error, RequestAddresses gives the starting register as a hex string,
 * RequestRegisterOperations gives the register operation and RequestRegisterSize gives the
 * register count. The three tables must stay in step because each is looked up by the same key.
 * StaticRequests lists the reads polled repeatedly while a window is visible, and InitialRead and
 * InitialRequests list one-off reads for start-up and for opening a window.
 */
using System.Collections.Generic;


namespace HRR.Model.Communication
{
    /// <summary>
    /// Enumerates the seperate requests to the controller
    /// </summary>
    public static class Request
    {
        /// <summary>
        /// Every member except Error is a key in all three lookup tables below. A new member needs
        /// an entry in each table, or framing it throws on the missing key.
        /// </summary>
        public enum RequestType
        {
            /// <summary>
            /// Writes a single register at 8C00. As a non-read type, its frame is built from the
            /// caller's content on each AddDynamicRequest.
            /// </summary>
            SetOperationMode,
            /// <summary>
            /// Writes a single register at 8C01.
            /// </summary>
            SetOperationRights,
            /// <summary>
            /// Writes a single register at 8C04.
            /// </summary>
            SetOperationRequest,
            /// <summary>
            /// Writes a single register at 8C06.
            /// </summary>
            SetReadAlarmRecord,
            /// <summary>
            /// Writes a single register at 8F00, the same starting address as WriteSettings, so it
            /// writes only the first register of that 80-register block.
            /// </summary>
            SetTemperature,
            /// <summary>
            /// Reads 15 registers from 8100 and is polled while MainWindow is visible.
            /// </summary>
            ReadProcessData,
            /// <summary>
            /// Reads 27 registers from 8300. It is requested at start-up and when MainWindow opens.
            /// </summary>
            ReadFirmwareVersion,
            /// <summary>
            /// Reads 20 registers from 8580. It is requested when DiagramAir, DiagramWater or
            /// Maintenance opens.
            /// </summary>
            ReadOperationTimes,
            /// <summary>
            /// Reads 3 registers from 8250 and is polled on MainWindow.
            /// </summary>
            ReadOperationStatus,
            /// <summary>
            /// Reads 7 registers from 81A0 and is polled on MainWindow.
            /// </summary>
            ReadPortIoStatus,
            /// <summary>
            /// Reads 4 registers from 8666. It is requested at start-up and when MainWindow opens.
            /// </summary>
            ReadChillerType,
            /// <summary>
            /// Reads 48 registers from 8730 and is polled while CustomerCommunication is visible.
            /// </summary>
            ReadReceivedCustomerCommunication,
            /// <summary>
            /// Reads 48 registers from 8790, the second of the CustomerCommunication polling pair.
            /// 8790 is 96 registers above 8730, so the two 48-register blocks do not overlap.
            /// </summary>
            ReadSentCustomerCommunication,
            /// <summary>
            /// Reads 2 registers from 8200. At four hex digits per register that is 32 bits, the
            /// size of the alarm tables in Alarms. It is polled on MainWindow.
            /// </summary>
            ReadAlarmStatus,
            /// <summary>
            /// Reads 1 register from 8600, the same start as ReadSettings, so it returns only the
            /// first of the 80 settings registers. It is polled on MainWindow.
            /// </summary>
            ReadSetTemperature,
            /// <summary>
            /// Reads 26 registers from 8500, one for each AlarmRecords field in Alarms. It appears
            /// in none of the static or initial lists below.
            /// </summary>
            ReadAlarmRecord,
            /// <summary>
            /// Reads 80 registers from 8600. It is requested at start-up and when MainWindow,
            /// Maintenance or Settings opens.
            /// </summary>
            ReadSettings,
            /// <summary>
            /// Writes 80 registers starting at 8F00 and is the only WriteMultiple type, so its
            /// frames are built from the caller's content.
            /// </summary>
            WriteSettings,
            /// <summary>
            /// Reads 1 register from 815C and is polled on MainWindow.
            /// </summary>
            ReadDiValue,
            /// <summary>
            /// Has no entry in any lookup table, so passing it to either Add method of Messages
            /// throws on the lookup. SerialMessenger compares the first response's type with it to
            /// raise CommunicationErrorOccured.
            /// </summary>
            Error,  // Not really a request type, just used to handle error messages from HrrCommunication
        }

        /// <summary>
        /// Provides the hexadecimal addresses of various requests. Refer to the communications manual
        /// </summary>
        public static Dictionary<RequestType, string> RequestAddresses = new Dictionary<RequestType, string>
        {
            [RequestType.SetOperationMode]                      = "8C00",
            [RequestType.SetOperationRights]                    = "8C01",
            [RequestType.SetOperationRequest]                   = "8C04",
            [RequestType.SetReadAlarmRecord]                    = "8C06",
            [RequestType.SetTemperature]                        = "8F00",
            [RequestType.ReadProcessData]                       = "8100",
            [RequestType.ReadFirmwareVersion]                   = "8300",
            [RequestType.ReadOperationTimes]                    = "8580",
            [RequestType.ReadOperationStatus]                   = "8250",
            [RequestType.ReadPortIoStatus]                      = "81A0",
            [RequestType.ReadChillerType]                       = "8666",
            [RequestType.ReadReceivedCustomerCommunication]     = "8730",
            [RequestType.ReadSentCustomerCommunication]         = "8790",
            [RequestType.ReadAlarmStatus]                       = "8200",
            [RequestType.ReadSetTemperature]                    = "8600",
            [RequestType.ReadAlarmRecord]                       = "8500",
            [RequestType.ReadSettings]                          = "8600",
            [RequestType.WriteSettings]                         = "8F00",
            [RequestType.ReadDiValue]                           = "815C",
        };

        /// <summary>
        /// Provides the register operation of the seperate requests. Refer to the communications manual
        /// </summary>
        public static Dictionary<RequestType, MessageParser.RegisterOperations> RequestRegisterOperations = new Dictionary<RequestType, MessageParser.RegisterOperations>
        {
            [RequestType.SetOperationMode]                      = MessageParser.RegisterOperations.WriteSingle,
            [RequestType.SetOperationRights]                    = MessageParser.RegisterOperations.WriteSingle,
            [RequestType.SetOperationRequest]                   = MessageParser.RegisterOperations.WriteSingle,
            [RequestType.SetReadAlarmRecord]                    = MessageParser.RegisterOperations.WriteSingle,
            [RequestType.SetTemperature]                        = MessageParser.RegisterOperations.WriteSingle,
            [RequestType.ReadProcessData]                       = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadFirmwareVersion]                   = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadOperationTimes]                    = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadOperationStatus]                   = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadPortIoStatus]                      = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadChillerType]                       = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadReceivedCustomerCommunication]     = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadSentCustomerCommunication]         = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadAlarmStatus]                       = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadSetTemperature]                    = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadAlarmRecord]                       = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.ReadSettings]                          = MessageParser.RegisterOperations.ReadMultiple,
            [RequestType.WriteSettings]                         = MessageParser.RegisterOperations.WriteMultiple,
            [RequestType.ReadDiValue]                           = MessageParser.RegisterOperations.ReadMultiple,
        };

        /// <summary>
        /// Provides the amount of registers that are necessary within each request. Refer to the communications manual
        /// </summary>
        public static Dictionary<RequestType, int> RequestRegisterSize = new Dictionary<RequestType, int>
        {
            [RequestType.SetOperationMode]                      = 1,
            [RequestType.SetOperationRights]                    = 1,
            [RequestType.SetOperationRequest]                   = 1,
            [RequestType.SetReadAlarmRecord]                    = 1,
            [RequestType.SetTemperature]                        = 1,
            [RequestType.ReadProcessData]                       = 15,
            [RequestType.ReadFirmwareVersion]                   = 27,
            [RequestType.ReadOperationTimes]                    = 20,
            [RequestType.ReadOperationStatus]                   = 3,
            [RequestType.ReadPortIoStatus]                      = 7,
            [RequestType.ReadChillerType]                       = 4,
            [RequestType.ReadReceivedCustomerCommunication]     = 48,
            [RequestType.ReadSentCustomerCommunication]         = 48,
            [RequestType.ReadAlarmStatus]                       = 2,
            [RequestType.ReadSetTemperature]                    = 1,
            [RequestType.ReadAlarmRecord]                       = 26,
            [RequestType.ReadSettings]                          = 80,
            [RequestType.WriteSettings]                         = 80,
            [RequestType.ReadDiValue]                           = 1,
        };

        /// <summary>
        /// Provides the pages and their associated read requests which should run repetitively during their visibility
        /// </summary>
        public static Dictionary<string, RequestType[]> StaticRequests = new Dictionary<string, RequestType[]>
        {
            [HrrCommunication.Window.MainWindow]        = new RequestType[] {   RequestType.ReadOperationStatus,
                                                                                RequestType.ReadAlarmStatus,
                                                                                RequestType.ReadSetTemperature,
                                                                                RequestType.ReadDiValue,
                                                                                RequestType.ReadProcessData,
                                                                                RequestType.ReadPortIoStatus,
                                                                            },
            [HrrCommunication.Window.CustomerCommunication] = new RequestType[] {RequestType.ReadReceivedCustomerCommunication,
                                                                                RequestType.ReadSentCustomerCommunication,
                                                                            },
        };

        /// <summary>
        /// Provides the requests to be executed upon first loading the application
        /// </summary>
        public static RequestType[] InitialRead = new RequestType[]
        {
            RequestType.ReadChillerType,
            RequestType.ReadFirmwareVersion,
            RequestType.ReadSettings,
        };

        /// <summary>
        /// Provides the pages and their associated requests which should execute when the communication becomes eligible for operaton, or when instructed so from user level
        /// </summary>
        public static Dictionary<string, RequestType[]> InitialRequests = new Dictionary<string, RequestType[]>
        {
            [HrrCommunication.Window.MainWindow]        = new RequestType[] {   RequestType.ReadChillerType,
                                                                                RequestType.ReadFirmwareVersion,
                                                                                RequestType.ReadSettings,
                                                                            },
            [HrrCommunication.Window.DiagramAir]        = new RequestType[] {   RequestType.ReadOperationTimes,
                                                                            },
            [HrrCommunication.Window.DiagramWater]      = new RequestType[] {   RequestType.ReadOperationTimes,
                                                                            },
            [HrrCommunication.Window.Maintenance]       = new RequestType[] {   RequestType.ReadOperationTimes,
                                                                                RequestType.ReadSettings,
                                                                            },
            [HrrCommunication.Window.Settings]          = new RequestType[] {   RequestType.ReadSettings,
                                                                            },
        };
    }
}
