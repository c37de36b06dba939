using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// Diagram page of a water-cooled unit; it holds no logic of its own.
    /// </summary>
    public partial class DiagramWaterView : UserControl
    {
        #region Constructors

        public DiagramWaterView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
