namespace HRR.ViewModel
{
    /// <summary>
    /// 語言有成功異動的事件
    /// </summary>
    internal class LanguageChangedEventArgs
    {
        #region Constructors

        /// <summary>
        /// 建構子
        /// </summary>
        public LanguageChangedEventArgs()
        {
        }

        #endregion
    }
}
