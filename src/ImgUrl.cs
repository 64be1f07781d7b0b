/*
 * Main search window: the keyword typed in txtBookName is handed to a modal WebSearch dialog
 * through the static webSearchBookName. When the dialog returns, the full name of the standard it
 * chose, WebSearch.TjFullName, is shown in uiLabel1.
 */
using Sunny.UI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace SpideTools
{
    public class ImgUrl : UIForm
    {
        // 搜索关键字，WebSearch 读取
        public static string webSearchBookName;
        // 下载（WeChatForm 按 Download 价格收费）
        public static bool IsDownload;

        private System.ComponentModel.IContainer components;
        private TextBox txtBookName;
        private UIButton uiButton1;
        private UILabel uiLabel1;

        public ImgUrl()
        {
            components = null;
            InitializeComponent();
        }

        private void uiButton1_Click(object sender, EventArgs e)
        {
            webSearchBookName = txtBookName.Text;
            // SearchResult is static and would otherwise still hold the last round's pick, so
            // clearing it first makes a non-null value afterwards mean it was set during this
            // dialog.
            WebSearch.SearchResult = null;
            new WebSearch().ShowDialog();
            // 阅读 ends the dialog by Hide(), after which Mono leaves this window disabled
            this.Enabled = true;
            if (WebSearch.SearchResult != null)
            {
                uiLabel1.Text = WebSearch.TjFullName;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// AcceptButton makes Enter in txtBookName run the same search as the 搜索 button.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtBookName = new TextBox();
            this.uiButton1 = new UIButton();
            this.uiLabel1 = new UILabel();
            this.SuspendLayout();
            // 
            // txtBookName
            // 
            this.txtBookName.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.txtBookName.Location = new Point(20, 55);
            this.txtBookName.Name = "txtBookName";
            this.txtBookName.Size = new Size(440, 29);
            this.txtBookName.TabIndex = 0;
            // 
            // uiButton1
            // 
            this.uiButton1.Cursor = Cursors.Hand;
            this.uiButton1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton1.Location = new Point(474, 52);
            this.uiButton1.MinimumSize = new Size(1, 1);
            this.uiButton1.Name = "uiButton1";
            this.uiButton1.Size = new Size(86, 34);
            this.uiButton1.TabIndex = 1;
            this.uiButton1.Text = "搜索";
            this.uiButton1.TipsFont = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton1.Click += new EventHandler(this.uiButton1_Click);
            // 
            // uiLabel1
            // 
            this.uiLabel1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiLabel1.ForeColor = Color.FromArgb(48, 48, 48);
            this.uiLabel1.Location = new Point(20, 100);
            this.uiLabel1.Name = "uiLabel1";
            this.uiLabel1.Size = new Size(540, 30);
            this.uiLabel1.TabIndex = 2;
            this.uiLabel1.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // ImgUrl
            // 
            this.AcceptButton = this.uiButton1;
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(580, 150);
            this.Controls.Add(this.uiLabel1);
            this.Controls.Add(this.uiButton1);
            this.Controls.Add(this.txtBookName);
            this.Name = "ImgUrl";
            this.Text = "标准查询";
            this.TextAlignment = StringAlignment.Center;
            this.ZoomScaleRect = new Rectangle(15, 15, 800, 450);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    }
}
