/*
 * Code-behind for a user control whose constructor only loads the control's XAML markup.
 */
using System.Windows.Controls;
using HRR.ViewModel;


namespace HRR.View
{
    /// <summary>
    /// AlarmView.xaml 的互動邏輯
    /// </summary>
    public partial class AlarmView : UserControl
    {
        #region Constructors

        public AlarmView()
        {
            InitializeComponent();
        }

        #endregion Constructors    
    }
}
