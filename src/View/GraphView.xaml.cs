using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// Graph page hosting the live and static charts; it holds no logic of its own.
    /// </summary>
    public partial class GraphView : UserControl
    {
        #region Constructors

        public GraphView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
