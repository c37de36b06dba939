/*
 * Maintenance screen view model that adds nothing beyond its base class.
 */
using HRR;

namespace HRR.ViewModel
{
    internal class MaintenanceViewModel : ViewModel
    {
        public MaintenanceViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {
        }
    }
}
