/*
 * Backs the alarm view: three commands ask the chiller for current, recent or all alarms, and a
 * fourth copies one record's detail and localized description into bound properties. Requesting
 * any list first clears the shown detail and the selection. The selected 1-based position is kept
 * so that, when the language changes, the description is looked up again in the new language from
 * the same record. The language handler is attached in the constructor and detached in
 * ViewModelChanged, so after the view is left it no longer reacts to language changes.
 */
using HRR.Model.Chiller;
using System;
using System.Windows.Input;
using static HRR.Model.Chiller.HrrConstants;

namespace HRR.ViewModel
{
    class AlarmViewModel : ViewModel
    {
        /// <summary>
        /// 1-based position of the record whose detail is shown; 0 means nothing is selected, which
        /// OnLanguageChanged uses to skip the refresh.
        /// </summary>
        private int userSelection;
        private string alarmDetail;
        private string alarmDescription;

        private ICommand getCurrentAlarmsCommand;
        private ICommand getAllAlarmsCommand;
        private ICommand getRecentAlarmsCommand;
        private ICommand showDetailsCommand;

        public AlarmViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {
            Localization.LanguageChanged += OnLanguageChanged;
        }

        public string AlarmDetail
        {
            get
            {
                return alarmDetail;
            }
            set
            {
                alarmDetail = value;
                OnPropertyChanged("AlarmDetail");
            }
        }

        public string AlarmDescription
        {
            get
            {
                return alarmDescription;
            }
            set
            {
                alarmDescription = value;
                OnPropertyChanged("AlarmDescription");
            }
        }

        public ICommand ShowDetailsCommand
        {
            get
            {
                if (showDetailsCommand == null)
                {
                    // The parameter is a 1-based position converted with Convert.ToInt16, so a
                    // parameter of 3 reads Records[2]; it is stored so a later language change can
                    // reread the same record.
                    showDetailsCommand = new RelayCommand(p =>
                    {
                        AlarmDetail = Shell.Chiller.Alarms.Records[Convert.ToInt16(p) - 1].DetailedContent;
                        AlarmDescription = GetAlarmDescription(Shell.Chiller.Alarms.Records[Convert.ToInt16(p) - 1].Code);
                        userSelection = Convert.ToInt16(p);
                    });


                }
                return showDetailsCommand;
            }

            set
            {
                showDetailsCommand = value;
            }
        }


        public ICommand GetCurrentAlarmsCommand
        {
            get
            {
                if (getCurrentAlarmsCommand == null)
                {
                    getCurrentAlarmsCommand = new RelayCommand(p =>
                    {
                        // Clears the detail before asking the chiller again so that stale text
                        // does not stay next to the new list.
                        ClearAlarms();
                        Shell.Chiller.AcceptCommand(Commands.GetCurrentAlarms);
                    });
                }
                return getCurrentAlarmsCommand;
            }

            set
            {
                getCurrentAlarmsCommand = value;
            }
        }

        public ICommand GetRecentAlarmsCommand
        {
            get
            {
                if (getRecentAlarmsCommand == null)
                {
                    getRecentAlarmsCommand = new RelayCommand(p =>
                    {
                        ClearAlarms();
                        Shell.Chiller.AcceptCommand(Commands.GetRecentAlarms);
                    });
                }
                return getRecentAlarmsCommand;
            }

            set
            {
                getRecentAlarmsCommand = value;
            }
        }

        public ICommand GetAllAlarmsCommand
        {
            get
            {
                if (getAllAlarmsCommand == null)
                {
                    getAllAlarmsCommand = new RelayCommand(p =>
                    {
                        ClearAlarms();
                        Shell.Chiller.AcceptCommand(Commands.GetAllAlarms);
                    });
                }
                return getAllAlarmsCommand;
            }

            set
            {
                getAllAlarmsCommand = value;
            }
        }

        /// <summary>
        /// Detaches the language handler hooked in the constructor, so a view that has been left no
        /// longer updates on language changes.
        /// </summary>
        public override void ViewModelChanged()
        {
            Localization.LanguageChanged -= OnLanguageChanged;
        }

        /// <summary>
        /// Builds the resource key from the alarm code, so code 12 looks up "AlarmDescription12".
        /// </summary>
        private string GetAlarmDescription(int alarmNumber)
        {
            return Localization.GetLocalizedValue("AlarmDescription" + alarmNumber.ToString());
        }

        private void ClearAlarms()
        {
            AlarmDescription = "";
            AlarmDetail = "";
            // Resetting the selection to 0 keeps OnLanguageChanged from refilling the cleared
            // fields.
            userSelection = 0;
        }

        private void OnLanguageChanged(object sender, EventArgs e)
        {
            // Both texts are read again: the detail straight from the record, and the description
            // through the localized lookup for the record's code.
            if (userSelection != 0)
            {
                AlarmDetail = Shell.Chiller.Alarms.Records[userSelection - 1].DetailedContent;
                AlarmDescription = GetAlarmDescription(Shell.Chiller.Alarms.Records[userSelection - 1].Code);
            }
        }
    }
}
