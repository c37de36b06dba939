/*
 * Code-behind for another user control that likewise does nothing beyond loading its XAML markup
 * in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

namespace HRR.View
{
    /// <summary>
    /// CustomerCommunicationView.xaml 的互動邏輯
    /// </summary>
    public partial class CustomerCommunicationView : UserControl
    {
        #region Constructors

        public CustomerCommunicationView()
        {
            InitializeComponent();
        }

        #endregion Constructors
    }
}
