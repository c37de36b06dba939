/*
 * Exposes the chiller's DI valve flag as "open" or "closed" text for the water diagram view.
 */
using static HRR.Model.Chiller.HrrConstants;

namespace HRR.ViewModel
{
    class DiagramWaterViewModel : ViewModel
    {
        public DiagramWaterViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {

        }

        public string DiValveStatus
        {
            get
            {
                return Shell.Chiller.OperationStatus.DiValve ? "open" : "closed";
            }
        }
    }
}
