/*
 * Backs the customer communication view and can record its traffic to a log file. A toggle command
 * asks the shell for a log writer built from the decoded serial settings, and switches the button
 * image between play and stop. While logging, each chiller refresh compares received text, sent
 * text, communication status and active alarms with the previous refresh, blanks the fields that
 * did not change, and writes a time-stamped line only when something is left. Leaving the view
 * closes an open writer.
 */
using HRR.Model;
using HRR.Model.Chiller;
using HRR.Model.FileOperation;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using static HRR.Model.Helpers;

namespace HRR.ViewModel
{
    class CustomerCommunicationViewModel : ViewModel
    {
        private CommunicationLogFileWriter communicationLogFileWriter;
        private ICommand logCommunicationCommand;

        BitmapImage logButtonBackground;
        /// <summary>
        /// True only while communicationLogFileWriter holds an open writer; OnChillerRefreshed and
        /// ViewModelChanged both check it before touching the writer.
        /// </summary>
        bool logging;
        /// <summary>
        /// Raw values from the last refresh; they start as null, so on the first logged refresh
        /// every field counts as changed.
        /// </summary>
        string previousReceived;
        string previousSent;
        string previousStatus;
        string previousAlarms;
        string previousLog;

        public BitmapImage LogButtonBackground
        {
            get
            {
                return logButtonBackground;
            }

            set
            {
                logButtonBackground = value;
                OnPropertyChanged("LogButtonBackground");
            }

        }

        BitmapImage image = new BitmapImage();
        public CustomerCommunicationViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {
            image.BeginInit();
            image.UriSource = new Uri("pack://application:,,,/Resources/greenplay.png");
            image.EndInit();
            LogButtonBackground = image;
        }

        public override void ViewModelChanged()
        {
            if (logging == true)
            {
                communicationLogFileWriter.Dispose();
                logging = false;
            }
            base.ViewModelChanged();
        }

        public override void OnChillerRefreshed(object sender, EventArgs e)
        {
            base.OnChillerRefreshed(sender, e);

            if (logging == true)
            {
                string received = Shell.Chiller.CustomerCommunication.ReceivedWithoutTime;
                string sent = Shell.Chiller.CustomerCommunication.SentWithoutTime;
                string status = Shell.Chiller.OperationStatus.Communication;
                string alarms = ListActiveAlarms(Shell.Chiller.Alarms.AlarmTable);
                string log = "";
                // Time with hundredths of a second, formatted with a fixed culture so the output
                // does not depend on machine settings, for example 14:05:09:37.
                string time = DateTime.Now.ToString("HH:mm:ss:ff", new CultureInfo("de-DE", false));

                if (received.Equals(previousReceived)) received = "";
                if (sent.Equals(previousSent)) sent = "";
                if (status.Equals(previousStatus)) status = "";
                if (alarms.Equals(previousAlarms)) alarms = "";

                log = received + sent + status + alarms;

                // A line is skipped when every field was blanked or when the combined text equals
                // the previous one.
                if (!log.Equals(previousLog) && log != "")
                {
                    communicationLogFileWriter.Log(time, received, sent, status, alarms);
                }
                // The previous values are read fresh from the chiller rather than taken from the
                // locals above, which may have been blanked, so the next comparison is against the
                // real last value.
                previousReceived = Shell.Chiller.CustomerCommunication.ReceivedWithoutTime;
                previousSent = Shell.Chiller.CustomerCommunication.SentWithoutTime;
                previousStatus = Shell.Chiller.OperationStatus.Communication;
                previousAlarms = ListActiveAlarms(Shell.Chiller.Alarms.AlarmTable);
                previousLog = log;
            }
        }

        /// <summary>
        /// Lists the indices of true entries, each wrapped in bars, so a table of false, true,
        /// false, true gives "|1||3|"; with no true entry the result is empty.
        /// </summary>
        private string ListActiveAlarms(bool[] alarmTable)
        {
            string activeAlarms = "";
            if (alarmTable.Contains(true))
            {
                for (int i = 0; i < alarmTable.Count(); i++)
                {
                    if (alarmTable[i]) activeAlarms += "|" + i + "|";
                }
                return activeAlarms;
            }
            return "";
        }

        public string CommunicationSettings
        {
            get
            {
                // The RTUMode setting is a hex string; its parsed value holds bit fields for
                // protocol, mode and speed, each looked up in its enum text table and joined as
                // "protocol,mode,speedbps".
                string communicationSetting = Shell.Chiller.Settings.ProcessedSettings[(int)UserSettingConstants.UserSettingType.RTUMode];
                return UserSetting.EnumDictionary[UserSettingConstants.UserSettingType.SerialProtocol][Model.Helpers.ExtractBitState(Convert.ToInt16(communicationSetting, 16), UserSetting.BitPositions[UserSettingConstants.UserSettingType.SerialProtocol])] + "," +
                       UserSetting.EnumDictionary[UserSettingConstants.UserSettingType.RTUMode][Model.Helpers.ExtractBitState(Convert.ToInt16(communicationSetting, 16), UserSetting.BitPositions[UserSettingConstants.UserSettingType.RTUMode])] + "," +
                       UserSetting.EnumDictionary[UserSettingConstants.UserSettingType.CommunicationSpeed][Model.Helpers.ExtractBitState(Convert.ToInt16(communicationSetting, 16), UserSetting.BitPositions[UserSettingConstants.UserSettingType.CommunicationSpeed])] + "bps";
            }
        }

        public ICommand LogCommunicationCommand
        {
            get
            {
                if (logCommunicationCommand == null)
                {
                    logCommunicationCommand = new RelayCommand(p =>
                    {
                        // A second press stops logging: the writer is disposed and the play image
                        // returns. A new BitmapImage is created because an initialized one cannot
                        // be initialized again.
                        if (logging == true)
                        {
                            logging = false;
                            communicationLogFileWriter.Dispose();
                            image = new BitmapImage();
                            image.BeginInit();
                            image.UriSource = new Uri("pack://application:,,,/Resources/greenplay.png");
                            image.EndInit();
                            LogButtonBackground = image;
                        }
                        else
                        {
                            communicationLogFileWriter = Shell.SaveCommunicationLog(CommunicationSettings);
                            // When the shell gives no writer, or one without an open stream, the
                            // empty catch absorbs whatever Dispose throws, including on a null
                            // writer, and logging stays off.
                            if (communicationLogFileWriter == null || communicationLogFileWriter.streamWriter == null)
                            {
                                try
                                {
                                    communicationLogFileWriter.Dispose();
                                }
                                catch { }
                            }
                            else
                            {
                                logging = true;
                                image = new BitmapImage();
                                image.BeginInit();
                                image.UriSource = new Uri("pack://application:,,,/Resources/stopred.png");
                                image.EndInit();
                                LogButtonBackground = image;
                            }
                        }
                    });
                }
                return logCommunicationCommand;
            }

            set
            {
                logCommunicationCommand = value;
            }
        }
    }
}
