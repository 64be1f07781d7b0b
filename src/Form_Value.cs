/*
 * Lets the user choose between paying once for a read, at the static Price, and becoming a member.
 * Each button sets IsHappen and TobeVip so that exactly one of them is true, then opens WeChatForm
 * modally. This window closes only after that dialog has ended, so a caller blocked in its
 * ShowDialog carries on once payment is over.
 */
using SpideTools;
using Sunny.UI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Tuji
{
    public class Form_Value : UIForm
    {
        // 单次阅读的价格（元）
        public static double Price;
        // 开通会员
        public static bool TobeVip;
        // 单次支付
        public static bool IsHappen;

        private System.ComponentModel.IContainer components;
        private UILabel uiLabel1;
        private UIButton uiButton1;
        private UIButton uiButton2;

        public Form_Value()
        {
            components = null;
            InitializeComponent();
        }

        private void Form_Value_Load(object sender, EventArgs e)
        {
            // Price.ToString() follows the current culture, so 0.5 shows as 单次阅读：0.5元, or with a
            // comma where that is the decimal separator; a Price never set shows 0.
            uiLabel1.Text = "单次阅读：" + Price.ToString() + "元";
        }

        private void uiButton1_Click(object sender, EventArgs e)
        {
            IsHappen = true;
            TobeVip = false;
            Pay();
        }

        private void uiButton2_Click(object sender, EventArgs e)
        {
            TobeVip = true;
            IsHappen = false;
            Pay();
        }

        private void Pay()
        {
            new WeChatForm().ShowDialog();
            this.Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.uiLabel1 = new UILabel();
            this.uiButton1 = new UIButton();
            this.uiButton2 = new UIButton();
            this.SuspendLayout();
            // 
            // uiLabel1
            // 
            this.uiLabel1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiLabel1.ForeColor = Color.FromArgb(48, 48, 48);
            this.uiLabel1.Location = new Point(20, 55);
            this.uiLabel1.Name = "uiLabel1";
            this.uiLabel1.Size = new Size(280, 30);
            this.uiLabel1.TabIndex = 0;
            this.uiLabel1.Text = "单次阅读：";
            this.uiLabel1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // uiButton1
            // 
            this.uiButton1.Cursor = Cursors.Hand;
            this.uiButton1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton1.Location = new Point(40, 105);
            this.uiButton1.MinimumSize = new Size(1, 1);
            this.uiButton1.Name = "uiButton1";
            this.uiButton1.Size = new Size(100, 34);
            this.uiButton1.TabIndex = 1;
            this.uiButton1.Text = "单次支付";
            this.uiButton1.TipsFont = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton1.Click += new EventHandler(this.uiButton1_Click);
            // 
            // uiButton2
            // 
            this.uiButton2.Cursor = Cursors.Hand;
            this.uiButton2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton2.Location = new Point(180, 105);
            this.uiButton2.MinimumSize = new Size(1, 1);
            this.uiButton2.Name = "uiButton2";
            this.uiButton2.Size = new Size(100, 34);
            this.uiButton2.TabIndex = 2;
            this.uiButton2.Text = "开通会员";
            this.uiButton2.TipsFont = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton2.Click += new EventHandler(this.uiButton2_Click);
            // 
            // Form_Value
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(320, 160);
            this.Controls.Add(this.uiButton2);
            this.Controls.Add(this.uiButton1);
            this.Controls.Add(this.uiLabel1);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Form_Value";
            this.Text = "选择支付方式";
            this.TextAlignment = StringAlignment.Center;
            this.ZoomScaleRect = new Rectangle(15, 15, 800, 450);
            this.Load += new EventHandler(this.Form_Value_Load);
            this.ResumeLayout(false);

        }
    }
}
