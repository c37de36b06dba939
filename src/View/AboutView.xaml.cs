using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// Program and unit identity; it holds no logic of its own.
    /// </summary>
    public partial class AboutView : UserControl
    {
        public AboutView()
        {
            InitializeComponent();
        }
    }
}
