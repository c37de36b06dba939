/*
 * A view model that adds nothing to the base constructor.
 */
namespace HRR.ViewModel
{
    public class AboutViewModel : ViewModel
    {
        public AboutViewModel(string name, MainWindowViewModel shell) : base(name, shell)
        {

        }
    }
}
