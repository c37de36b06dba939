using System;

namespace HRR.ViewModel
{
    /// <summary>
    /// 顯示自訂對話框，在關閉對話框後回傳結果的自訂事件
    /// </summary>
    public class ConfirmedActionEventArgs : EventArgs
    {
        #region Constructors

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="confirmed">使用者按下確定與否</param>
        public ConfirmedActionEventArgs(bool confirmed)
        {
            // Carries the dialog result; true means the user confirmed.
            this.Confirmed = confirmed;
        }

        #endregion Constructors

        /// <summary>
        /// 取得是否確定或取消動作
        /// </summary>
        public bool Confirmed { get; set; }
    }
}
