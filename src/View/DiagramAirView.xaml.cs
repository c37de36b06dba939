using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// Diagram page of an air-cooled unit; it holds no logic of its own.
    /// </summary>
    public partial class DiagramAirView : UserControl
    {
        #region Constructors

        public DiagramAirView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
