/*
 * Backs the settings screen. It sends get, set and factory-reset commands to the chiller through
 * the shell. It also moves setting values between the editable UserSettings collection, the static
 * UserSetting write buffer and .smc files. Loading a file splits it into registers, stores them as
 * the write buffer and gives each setting its parsed input; saving to a file or sending to the
 * chiller first copies that buffer into the chiller's requested settings. A factory reset takes
 * two steps: the command only opens a confirmation prompt, and the reset runs when the
 * confirmation comes back to OnUserFeedbackReceived.
 */
using HRR.Model;
using HRR.Model.Chiller;
using Microsoft.Win32;
using System;
using System.IO;
using System.IO.Ports;
using System.Windows.Input;
using static HRR.ViewModel.ViewModelDescriptor;
using System.Windows;

namespace HRR.ViewModel
{
    internal class SettingsViewModel : ViewModel
    {

        public SettingsViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {
            UserSettings = new UserSettings(this);
        }

        public UserSettings UserSettings { get; private set; }

        /// <summary>
        /// Each command below is created on its first get and cached in its backing field; the
        /// setter lets the command be replaced.
        /// </summary>
        private ICommand factoryResetCommand;
        public ICommand FactoryResetCommand
        {
            get
            {
                if (factoryResetCommand == null)
                {
                    factoryResetCommand = new RelayCommand(p =>
                    {
                        // This only asks for confirmation; the prompt is tagged
                        // ConfirmedAction.FactoryReset, the value OnUserFeedbackReceived checks
                        // before it sends the reset.
                        Shell.PromptUser(UserPrompts.ConfirmedAction, Localization.GetLocalizedValue("FactoryResetText"), false, ConfirmedAction.FactoryReset, ViewType.Shell);
                    });
                }
                return factoryResetCommand;
            }
            set => factoryResetCommand = value;
        }

        private ICommand getChillerSettingsCommand;
        public ICommand GetChillerSettingsCommand
        {
            get
            {
                if (getChillerSettingsCommand == null)
                {
                    getChillerSettingsCommand = new RelayCommand(p =>
                    {
                        Shell.Chiller.AcceptCommand(HrrConstants.Commands.GetSettings);
                    });
                }
                return getChillerSettingsCommand;
            }
            set => getChillerSettingsCommand = value;
        }

        private ICommand transferSettingsToChillerCommand;
        public ICommand TransferSettingsToChillerCommand
        {
            get
            {
                if (transferSettingsToChillerCommand == null)
                {
                    transferSettingsToChillerCommand = new RelayCommand(p =>
                    {
                        // The requested settings are filled from the shared write buffer before
                        // SetSettings is issued, so the command follows the values it is meant to
                        // carry.
                        Shell.Chiller.Settings.SetRequestedSettings(UserSetting.WriteSettings);
                        Shell.Chiller.AcceptCommand(HrrConstants.Commands.SetSettings);
                    });
                }
                return transferSettingsToChillerCommand;
            }
            set => transferSettingsToChillerCommand = value;
        }

        private ICommand transferSettingsToFileCommand;
        public ICommand TransferSettingsToFileCommand
        {
            get
            {
                if (transferSettingsToFileCommand == null)
                {
                    transferSettingsToFileCommand = new RelayCommand(parameter =>
                    {
                        TransferSettingsToFile();
                    });
                }
                return transferSettingsToFileCommand;
            }
            set => transferSettingsToFileCommand = value;
        }

        public override void OnUserFeedbackReceived(ConfirmedAction confirmedAction, bool confirmation)
        {
            // Any other action, or a declined prompt, leaves both the chiller and the inputs
            // unchanged.
            if (confirmedAction == ConfirmedAction.FactoryReset && confirmation == true)
            {
                Shell.Chiller.AcceptCommand(HrrConstants.Commands.FactoryReset);
                // After the reset command, every setting's input is forced to an empty string so
                // the screen no longer shows the old values.
                foreach (var item in UserSettings.UserSettingsDictionary.Values)
                {
                    item.ForceInput("", true);
                }
                // Clears every slot of the write buffer, which a loaded file may have made
                // shorter or longer than 80 entries.
                for (int i = 0; i < UserSetting.WriteSettings.Length; i++)
                {
                    UserSetting.WriteSettings[i] = null;
                }
            }
        }

        public override void OnChillerRefreshed(object sender, EventArgs e)
        {
            // UserSettings is re-published only when the settings held by UserSetting differ from
            // the chiller's processed settings, so an unchanged refresh raises no change
            // notification.
            if (UserSetting.ReadSettings != Shell.Chiller.Settings.ProcessedSettings)
            {
                UserSetting.ViewModel = this;
                OnPropertyChanged("UserSettings");
            }
        }

        private ICommand getFileSettingsCommand;
        public ICommand GetFileSettingsCommand
        {
            get
            {
                if (getFileSettingsCommand == null)
                {
                    getFileSettingsCommand = new RelayCommand(parameter =>
                    {
                        GetFileSettings();
                    });
                }
                return getFileSettingsCommand;
            }
            set => getFileSettingsCommand = value;
        }

        private void GetFileSettings()
        {
            var openFileDialog = new OpenFileDialog
            {
                Filter = "smc files (*.smc)|*.smc",
                FilterIndex = 1,
                RestoreDirectory = true
            };
            // The dialog result is not checked. A cancelled dialog leaves FileName empty, the
            // StreamReader constructor throws, and the catch below handles it.
            openFileDialog.ShowDialog();

            try
            {
                using (StreamReader sr = new StreamReader(openFileDialog.FileName))
                {
                    string[] fileDataSettings = Helpers.SplitRegisters(sr.ReadToEnd());
                    // The split registers replace the write buffer before any input is assigned
                    // from them.
                    UserSetting.WriteSettings = fileDataSettings;
                    // Validation stays blocked while inputs are assigned from the file. It is
                    // cleared after the loop and again in the catch, so a parse failure does not
                    // leave it set.
                    UserSetting.blockValidation = true;
                    foreach (var item in UserSettings.UserSettingsDictionary)
                    {
                        var input = item.Value.ParseFileInput(fileDataSettings);
                        // A setting whose parser returns "SKIP" keeps its current input.
                        if (input != "SKIP")
                        {
                            item.Value.Input = input;
                        }
                    }
                    UserSetting.blockValidation = false;
                }
            }
            catch
            {
                UserSetting.blockValidation = false;
            }
        }

        private void TransferSettingsToFile()
        {
            var saveFileDialog = new SaveFileDialog
            {
                Filter = "smc files (*.smc)|*.smc",
                FilterIndex = 1,
                RestoreDirectory = true
            };
            saveFileDialog.ShowDialog();

            try
            {
                // FileMode.Create overwrites an existing file, and a file already held open by
                // another program makes this constructor throw an IOException, which is handled
                // below.
                FileStream fileStream = new FileStream(saveFileDialog.FileName, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                StreamWriter streamWriter = new StreamWriter(fileStream)
                {
                    AutoFlush = true
                };
                // The buffer is copied into RequestedSettings first because that property, not the
                // buffer, is what gets written to the file.
                Shell.Chiller.Settings.SetRequestedSettings(UserSetting.WriteSettings);
                streamWriter.Write(Shell.Chiller.Settings.RequestedSettings);
                fileStream.Close();
                streamWriter.Close();
            }
            catch (Exception e)
            {
                // Only an IOException produces a message; any other exception ends the method
                // without one, including the ArgumentException from an empty name after a
                // cancelled dialog.
                if (e is IOException)
                {
                    Shell.PromptUser(UserPrompts.ConfirmedInformation, "Close the file you want to use as setting file.", false, ConfirmedAction.ManualConnection, ViewType.Shell);
                }
            }
        }
    }
}
