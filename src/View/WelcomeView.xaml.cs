using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// Start page; it holds no logic of its own.
    /// </summary>
    public partial class WelcomeView : UserControl
    {
        public WelcomeView()
        {
            InitializeComponent();
        }
    }
}
