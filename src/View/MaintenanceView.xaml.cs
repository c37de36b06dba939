using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// Maintenance page showing operating and maintenance times; it holds no logic of its own.
    /// </summary>
    public partial class MaintenanceView : UserControl
    {
        #region Constructors

        public MaintenanceView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
