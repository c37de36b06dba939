/*
 * Welcome screen view model that exposes an enabled flag for the start button and a command that
 * raises StartButtonPressed for any subscriber.
 */
using System;
using System.Windows.Input;

namespace HRR.ViewModel
{
    internal class WelcomeViewModel : ViewModel
    {
        public WelcomeViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {
        }

        readonly DateTime BetaExpirationDate = new DateTime(2020, 10, 1);

        public event EventHandler<EventArgs> StartButtonPressed;

        private bool startButtonEnabled;
        public bool StartButtonEnabled
        {
            get { return startButtonEnabled; }
            set
            {
                // Notifies only on an actual change, so assigning the same value raises nothing.
                if (startButtonEnabled != value)
                {
                    startButtonEnabled = value;
                    OnPropertyChanged("StartButtonEnabled");
                }
            }
        }

        private ICommand enterApplicationCommand;
        public ICommand EnterApplicationCommand
        {
            get
            {
                if (enterApplicationCommand == null)
                {
                    enterApplicationCommand = new RelayCommand(parameter =>
                    {
                        // With no subscribers, the null-conditional call does nothing.
                        StartButtonPressed?.Invoke(this, new EventArgs());
                    });
                }
                return enterApplicationCommand;
            }
            set => enterApplicationCommand = value;
        }
    }
}
