/*
 * Event data that carries a single name string, fixed by the constructor because the property's
 * setter is private.
 */
using System;

namespace HRR.ViewModel
{
    /// <summary>
    /// 子頁面的ViewModel成功異動的事件
    /// </summary>
    public class SubViewModelChangedEventArgs : EventArgs
    {
        public string Name { get; private set; }

        #region Constructors

        /// <summary>
        /// 建構子
        /// </summary>
        /// <param name="name">目標子頁面的ViewModel名稱</param>
        public SubViewModelChangedEventArgs(string name)
        {
            this.Name = name;
        }

        #endregion
    }
}
