using HRR.Model;
using HRR.ViewModel;
using System;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace HRR.View
{
    public partial class SettingsView : UserControl
    {
        #region Constructors

        /// <summary>
        /// Settings page for setpoints and alarm thresholds, one text box per value.
        /// </summary>
        public SettingsView()
        {
            InitializeComponent();
        }

        #endregion Constructors


        #region 自訂事件

        /// <summary>
        /// 成員鍵按下鍵盤時
        /// </summary>
        /// <param name="sender">觸發此次事件的發送者</param>
        /// <param name="e">鍵按下鍵盤的某案結的相關訊息</param>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {

        }

        /// <summary>
        /// 成員鍵失去焦點時
        /// </summary>
        /// <param name="sender">觸發此次事件的發送者</param>
        /// <param name="e">鍵的焦點失去改換聚焦至另一個控件的相關訊息</param>
        private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {

        }

        /// <summary>
        /// The handlers here have empty bodies; the text boxes are bound to the view model
        /// instead.
        /// </summary>
        private void OnClearUI(object sender, EventArgs e)
        {
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            
        }
        #endregion


        private void Button_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((SettingsViewModel)DataContext).TransferSettingsToChillerCommand.Execute(null);
        }
        /// <summary>
        /// Brush parsed from a hex ARGB string: alpha FF, red 00, green 73, blue BE.
        /// </summary>
        private SolidColorBrush DefaultBrush = (SolidColorBrush)new BrushConverter().ConvertFromString("#FF0073BE");

    }
}
