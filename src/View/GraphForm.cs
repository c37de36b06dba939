/*
 * Defines a borderless Windows Forms form that is set up to sit inside another window as a child
 * control instead of appearing on its own, with one panel filling its client area.
 */
using System.Drawing;
using System.Windows.Forms;


namespace HRR.View
{
    class GraphForm : Form
    {
        #region 建構式

        /// <summary>
        /// 建構式
        /// </summary>
        public GraphForm()
        {
            //将 Form 設為子元件
            TopLevel = false;

            //Form 初始化設定
            InitializeComponent();

            //變更視窗大小時，立即重畫底色，否則會拉出現有內容來
            ResizeRedraw = true;

            //設定為無邊框，以免 Form 的邊框和底層視窗不吻合
            FormBorderStyle = FormBorderStyle.None;
        }

        #endregion


        #region Form 的設定

        /// <summary>
        /// 初始化設定
        /// 這一段是 VS 所自動產生的初始化程式碼，散落在各處不方便閱讀就彙整到這裡來，
        /// 和 VS 畫面所設計、屬性視窗內的設定是完全同步的，可放心做替換
        /// </summary>
        private void InitializeComponent()
        {
            MainPanel = new Panel();
            SuspendLayout();

            MainPanel.Dock = DockStyle.Fill;
            MainPanel.Name = @"MainPanel";
            MainPanel.TabIndex = 0;

            BackColor = Color.FromArgb(236, 240, 243);
            ClientSize = new Size(292, 273);
            Controls.Add(MainPanel);
            Cursor = Cursors.Default;
            MinimizeBox = false;
            Name = @"GraphForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            ResumeLayout(false);
        }

        #endregion


        #region 需與底層溝通的屬性

        /// <summary>
        /// Public so the hosting code can add content to the panel that fills the form.
        /// </summary>
        public Panel MainPanel;
        #endregion
    }
}
