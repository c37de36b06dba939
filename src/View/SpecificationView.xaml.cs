using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// Specification page showing the unit's diagrams; it holds no logic of its own.
    /// </summary>
    public partial class SpecificationView : UserControl
    {
        #region Constructors

        public SpecificationView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
