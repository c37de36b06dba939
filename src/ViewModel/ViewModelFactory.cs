/*
 * Maps a view name to a new view model of the matching type, passing the name and shell on to it.
 */
using System.Windows.Controls;

namespace HRR.ViewModel
{
    static class ViewModelFactory
    {
        public static ViewModel CreateViewModel(string name, MainWindowViewModel shell)
        {
            // Each call returns a new instance; nothing is cached here.
            switch (name)
            {
                case "About":
                    return new AboutViewModel(name, shell);
                case "Welcome":
                    return new WelcomeViewModel(name, shell);
                case "Maintenance":
                    return new MaintenanceViewModel(name, shell);
                case "Alarm":
                    return new AlarmViewModel(name, shell);
                case "CustomerCommunication":
                    return new CustomerCommunicationViewModel(name, shell);
                case "Specification":
                    return new SpecificationViewModel(name, shell);
                case "Settings":
                    return new SettingsViewModel(name, shell);
                case "DiagramAir":
                    return new DiagramAirViewModel(name, shell);
                case "DiagramWater":
                    return new DiagramWaterViewModel(name, shell);
                case "Graph":
                    return new GraphViewModel(name, shell);
                // Names match exactly and case-sensitively, so any other name, "alarm" in lower
                // case included, returns null rather than throwing.
                default:
                    return null;
            }
        }
    }
}
