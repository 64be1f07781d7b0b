/*
 * Lists the pdfbook rows whose biaoji or Book_Name_Ch_Ex contains ImgUrl.webSearchBookName in a
 * grid. When the read button is pressed, it decides whether the selected entry may be opened. The
 * decision uses a machine id, which is the MD5 of the first BIOS serial number plus a network
 * adapter MAC. That id is looked up in the user table for a membership end date and in
 * user_approved for an approval of the selected entry. Without either, a payment dialog is shown
 * and, on success, an approval row may be inserted. A permitted entry is passed on through the
 * static SearchResult and TjFullName fields, and the form then hides itself.
 */
using PassWord;
using Sunny.UI;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using System.Windows.Forms;
using Tuji;
namespace SpideTools
{
    public class WebSearch : UIForm
    {
        public delegate void TransformValueHandle(string value);

        public event TransformValueHandle TransformValueEvent;

        /// <summary>
        /// Both flags are instance fields, so a value set during one click stays set for later
        /// clicks on the same form. vipOver starts true and is cleared only when the membership end
        /// date is in the future.
        /// </summary>
        private bool vipOver = true;    // 会员是否已到期
        private bool canRead = false;  // 可否阅读图片

        // 传递搜索结果
        public static string SearchResult;
        /// <summary>
        /// Set together with SearchResult, and only when reading is allowed. It holds the selected
        /// 标号 followed directly by 名称 with no separator, so 标号 "A-1" and 名称 "Doc" give "A-1Doc".
        /// </summary>
        public static string TjFullName;
        public static bool TjReadPrice;

        /// <summary>
        /// True when user_approved has a matching row for this machine and the selected 标号. It is
        /// only updated when the machine's user row is found; otherwise it keeps its earlier value.
        /// </summary>
        private bool HasReadRecord = false;

        private System.ComponentModel.IContainer components;
        private UIDataGridView dgrSearchRes;
        private FolderBrowserDialog folderBrowserDialog1;
        private UIButton uiButton1;
        private DataGridViewTextBoxColumn 序号;
        private DataGridViewTextBoxColumn 标号;
        private DataGridViewTextBoxColumn 名称;
        private DataGridViewTextBoxColumn 是否现行;
        private DataGridViewTextBoxColumn 发行日期;
        private DataGridViewTextBoxColumn 实施日期;
        private DataGridViewTextBoxColumn 废止日期;
        private DataGridViewTextBoxColumn url;
        private DataGridViewTextBoxColumn 图片;
        private UIButton uiButton2;

        #region 当前程序目录
        /// <summary>
        /// Returns the directory that contains the first module of the running assembly.
        /// </summary>
        private string GetCurrentPath()
        {
            Module tmpModule = Assembly.GetExecutingAssembly().GetModules()[0];
            return Path.GetDirectoryName(tmpModule.FullyQualifiedName);
        }
        #endregion
        #region 获取 Mac
        /// <summary>
        /// Walks the WMI network adapter configurations and keeps the MAC of the last IP-enabled
        /// one seen. With several active adapters the result therefore depends on enumeration
        /// order, and it is null when none is enabled.
        /// </summary>
        private string GetMac()
        {
            String mac = null;
            ManagementClass mc = new ManagementClass("Win32_NetworkAdapterConfiguration");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                if ((bool)mo["IPEnabled"] == true)
                    mac = mo["MacAddress"].ToString();
                mo.Dispose();
            }
            return mac;
        }
        #endregion

        #region 获取 Bios 信息
        /// <summary>
        /// Builds the machine id by taking the first Win32_BIOS SerialNumber, appending the GetMac
        /// result and hashing the text with GenerateMD5. A null MAC adds nothing to the
        /// concatenation.
        /// </summary>
        private string GetBiosInfo()
        {
            String biosInfo = "";
            ManagementClass mc = new ManagementClass("Win32_BIOS");
            ManagementObjectCollection moc = mc.GetInstances();
            foreach (ManagementObject mo in moc)
            {
                biosInfo = mo.Properties["SerialNumber"].Value.ToString();
                break;
            }
            string mac = GetMac();
            biosInfo = biosInfo + mac;
            biosInfo = GenerateMD5(biosInfo);
            return biosInfo;
        }

        #endregion

        #region 生成 MD5
        /// <summary>
        /// Encodes the text as UTF-8, hashes it with MD5 and writes each of the 16 bytes as two
        /// lowercase hex digits. For example, byte 10 becomes "0a", so the result is always 32
        /// characters.
        /// </summary>
        private string GenerateMD5(string txt)
        {
            using (MD5 mi = MD5.Create())
            {
                byte[] buffer = Encoding.UTF8.GetBytes(txt);
                byte[] newBuffer = mi.ComputeHash(buffer);

                //创建一个Stringbuilder来收集字节
                StringBuilder sb = new StringBuilder();

                for (int i = 0; i < newBuffer.Length; i++)
                {
                    sb.Append(newBuffer[i].ToString("x2"));

                }
                return sb.ToString();
            }
        }
        #endregion

        /// <summary>
        /// Read button handler. Access to the selected row is granted by an active membership, an
        /// existing approval record, or a payment dialog that reports success, checked in that
        /// order.
        /// </summary>
        private void uiButton1_Click_1(object sender, EventArgs e)
        {
            if (dgrSearchRes.CurrentRow == null)
            {
                return;
            }
            // The connection comes from EsUser, and the using block disposes it at the end.
            EsUser user = new EsUser(EsUser.GetAppPath() + "User.db", 1);
            string bioId = GetBiosInfo();
            using (user.MySqlConn)
            {
                user.MySqlConn.Open();
                string mysqlcmd = "Select vipenddate from user where biosid=@biosid";
                using (MySql.Data.MySqlClient.MySqlCommand mysqlCommand = new MySql.Data.MySqlClient.MySqlCommand(mysqlcmd, user.MySqlConn))
                {
                    mysqlCommand.Parameters.AddWithValue("@biosid", bioId);
                    MySql.Data.MySqlClient.MySqlDataReader reader = mysqlCommand.ExecuteReader();
                    if (reader.Read())
                    {
                        // The membership counts as active only when the end date is strictly later
                        // than the current local time.
                        if (reader.GetDateTime("vipenddate").CompareTo(DateTime.Now) > 0)
                        {
                            vipOver = false;
                        }
                        else
                        {
                            // Opens a second connection for the approval lookup, because the outer
                            // reader is still open on the first one and a MySQL connection serves
                            // one open reader at a time.
                            EsUser userTmp = new EsUser(EsUser.GetAppPath() + "User.db", 1);
                            using (userTmp.MySqlConn)
                            {
                                userTmp.MySqlConn.Open();
                                // A row matches when this machine has this 标号 approved and either
                                // vip is 1 or vippagenumber is still below vipcanpage.
                                string mysqlcmdTmp = "Select * from user_approved where bioid=@bioid and biaoji=@biaoji and (vip=1 or vippagenumber<vipcanpage)";
                                using (MySql.Data.MySqlClient.MySqlCommand mysqlCommandTmp = new MySql.Data.MySqlClient.MySqlCommand(mysqlcmdTmp, userTmp.MySqlConn))
                                {
                                    mysqlCommandTmp.Parameters.AddWithValue("@bioid", bioId);
                                    mysqlCommandTmp.Parameters.AddWithValue("@biaoji", dgrSearchRes.CurrentRow.Cells["标号"].Value);
                                    MySql.Data.MySqlClient.MySqlDataReader readerTmp = mysqlCommandTmp.ExecuteReader();
                                    if (readerTmp.Read())
                                    {
                                        canRead = true;
                                        HasReadRecord = true;
                                    }
                                    else
                                    {
                                        HasReadRecord = false;
                                    }
                                }
                            }
                        }
                    }
                }

                // Runs when there is no active membership and no approval record; the else branch
                // below is the exact opposite condition.
                if (vipOver && !HasReadRecord)
                {
                    // Reset before the modal dialog, so that a true value left from an earlier
                    // dialog cannot grant access to this entry.
                    WeChatForm.canBeDownload = false;
                    // Sets the static price on Form_Value before the instance is created and shown
                    // modally.
                    Tuji.Form_Value.Price = 0.5;
                    Tuji.Form_Value formValue = new Tuji.Form_Value();
                    formValue.ShowDialog();

                    if (WeChatForm.canBeDownload == true)
                    {
                        canRead = true;
                        // The approval row is stored only when Form_Value.IsHappen is set;
                        // otherwise access is granted but nothing is written to user_approved.
                        if (Tuji.Form_Value.IsHappen)
                        {
                            EsUser userApprovedR = new EsUser(EsUser.GetAppPath() + "User.db", 1);
                            using (userApprovedR.MySqlConn)
                            {
                                userApprovedR.MySqlConn.Open();
                                string mysqlcmdApproved = "insert into user_approved (bioid,biaoji) values (@bioid,@biaoji)";
                                using (MySql.Data.MySqlClient.MySqlCommand mysqlCommandApproved = new MySql.Data.MySqlClient.MySqlCommand(mysqlcmdApproved, userApprovedR.MySqlConn))
                                {
                                    mysqlCommandApproved.Parameters.AddWithValue("@bioid", bioId);
                                    mysqlCommandApproved.Parameters.AddWithValue("@biaoji", dgrSearchRes.CurrentRow.Cells["标号"].Value.ToString());
                                    mysqlCommandApproved.ExecuteNonQuery();
                                }
                            }
                        }
                    }
                }
                else if (!vipOver || HasReadRecord)
                {
                    canRead = true;
                }

                // When reading is allowed, the selection is published through the static fields
                // and the form is hidden rather than closed, so the instance stays alive.
                if (canRead)
                {
                    TjFullName = dgrSearchRes.CurrentRow.Cells["标号"].Value.ToString() + dgrSearchRes.CurrentRow.Cells["名称"].Value.ToString();
                    SearchResult = dgrSearchRes.CurrentRow.Cells["标号"].Value.ToString();

                    this.Hide();
                }
            }
        }

        /// <summary>
        /// Only builds the controls; the search itself runs in the Load handler.
        /// </summary>
        public WebSearch()
        {
            components = null;
            InitializeComponent();
        }

        /// <summary>
        /// Runs the search when the form loads. The text from ImgUrl.webSearchBookName is wrapped
        /// in % so that LIKE finds it anywhere in biaoji or Book_Name_Ch_Ex; for example, "abc"
        /// becomes "%abc%".
        /// </summary>
        private void WebSearch_Load(object sender, EventArgs e)
        {
            EsUser user = new EsUser(EsUser.GetAppPath() + "User.db", 1);
            using (user.MySqlConn)
            {
                user.MySqlConn.Open();
                string mysqlcmd = "Select * from pdfbook where biaoji like @key or Book_Name_Ch_Ex like @key";

                using (MySql.Data.MySqlClient.MySqlCommand mysqlCommand = new MySql.Data.MySqlClient.MySqlCommand(mysqlcmd, user.MySqlConn))
                {
                    mysqlCommand.Parameters.AddWithValue("@key", "%" + ImgUrl.webSearchBookName + "%");
                    MySql.Data.MySqlClient.MySqlDataReader reader = mysqlCommand.ExecuteReader();
                    // m is the 1-based sequence number shown in the 序号 column.
                    int m = 1;
                    // The message appears when nothing matched, and the loop below then adds no
                    // rows.
                    if (!reader.HasRows)
                        UIMessageBox.Show("没有搜索到任何数据！", UILocalize.InfoTitle);
                    while (reader.Read())
                    {

                        // AllowUserToAddRows is false, so the grid has no placeholder row and
                        // Rows.Count - 1 is always the row just added.
                        dgrSearchRes.Rows.Add();
                        dgrSearchRes.Rows[dgrSearchRes.Rows.Count - 1].Cells["序号"].Value = m;
                        dgrSearchRes.Rows[dgrSearchRes.Rows.Count - 1].Cells["标号"].Value = reader.GetString("biaoji");
                        dgrSearchRes.Rows[dgrSearchRes.Rows.Count - 1].Cells["名称"].Value = reader.GetString("名称");
                        dgrSearchRes.Rows[dgrSearchRes.Rows.Count - 1].Cells["发行日期"].Value = reader.GetString("Publish_Date_Ex");
                        dgrSearchRes.Rows[dgrSearchRes.Rows.Count - 1].Cells["实施日期"].Value = reader.GetString("实施日期");
                        dgrSearchRes.Rows[dgrSearchRes.Rows.Count - 1].Cells["废止日期"].Value = reader.GetString("废止日期");
                        dgrSearchRes.Rows[dgrSearchRes.Rows.Count - 1].Cells["是否现行"].Value = reader.GetString("是否现行");
                        m++;
                    }

                }
            }
        }

        /// <summary>
        /// Disposes the form as soon as it has closed.
        /// </summary>
        private void WebSearch_FormClosed(object sender, FormClosedEventArgs e)
        {
            Dispose();
        }

        private void uiButton2_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Releases the designer component container when one exists, then the form's own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the read-only, full-row-select results grid with nine columns, of which url and
        /// 图片 are hidden. It also adds the visible 阅读 button wired to uiButton1_Click_1 and a
        /// hidden 打开 button, and hooks up the Load and FormClosed handlers.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle3 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle4 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle5 = new DataGridViewCellStyle();
            this.dgrSearchRes = new UIDataGridView();
            this.序号 = new DataGridViewTextBoxColumn();
            this.标号 = new DataGridViewTextBoxColumn();
            this.名称 = new DataGridViewTextBoxColumn();
            this.是否现行 = new DataGridViewTextBoxColumn();
            this.发行日期 = new DataGridViewTextBoxColumn();
            this.实施日期 = new DataGridViewTextBoxColumn();
            this.废止日期 = new DataGridViewTextBoxColumn();
            this.url = new DataGridViewTextBoxColumn();
            this.图片 = new DataGridViewTextBoxColumn();
            this.folderBrowserDialog1 = new FolderBrowserDialog();
            this.uiButton1 = new UIButton();
            this.uiButton2 = new UIButton();
            ((ISupportInitialize)(this.dgrSearchRes)).BeginInit();
            this.SuspendLayout();
            // 
            // dgrSearchRes
            // 
            this.dgrSearchRes.AllowUserToAddRows = false;
            this.dgrSearchRes.AllowUserToDeleteRows = false;
            dataGridViewCellStyle1.BackColor = Color.FromArgb(245, 251, 241);
            this.dgrSearchRes.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgrSearchRes.BackgroundColor = Color.FromArgb(245, 251, 241);
            this.dgrSearchRes.ColumnHeadersBorderStyle = DataGridViewHeaderBorderStyle.Single;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleCenter;
            dataGridViewCellStyle2.BackColor = Color.FromArgb(110, 190, 40);
            dataGridViewCellStyle2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle2.ForeColor = Color.White;
            dataGridViewCellStyle2.SelectionBackColor = Color.FromArgb(110, 190, 40);
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.True;
            this.dgrSearchRes.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle2;
            this.dgrSearchRes.ColumnHeadersHeight = 32;
            this.dgrSearchRes.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgrSearchRes.Columns.AddRange(new DataGridViewColumn[] {
            this.序号,
            this.标号,
            this.名称,
            this.是否现行,
            this.发行日期,
            this.实施日期,
            this.废止日期,
            this.url,
            this.图片});
            dataGridViewCellStyle3.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle3.BackColor = Color.White;
            dataGridViewCellStyle3.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle3.ForeColor = Color.FromArgb(48, 48, 48);
            dataGridViewCellStyle3.SelectionBackColor = Color.FromArgb(226, 242, 212);
            dataGridViewCellStyle3.SelectionForeColor = Color.FromArgb(48, 48, 48);
            dataGridViewCellStyle3.WrapMode = DataGridViewTriState.False;
            this.dgrSearchRes.DefaultCellStyle = dataGridViewCellStyle3;
            this.dgrSearchRes.Dock = DockStyle.Left;
            this.dgrSearchRes.EnableHeadersVisualStyles = false;
            this.dgrSearchRes.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.dgrSearchRes.GridColor = Color.FromArgb(129, 199, 69);
            this.dgrSearchRes.Location = new Point(0, 35);
            this.dgrSearchRes.Name = "dgrSearchRes";
            this.dgrSearchRes.ReadOnly = true;
            this.dgrSearchRes.RectColor = Color.FromArgb(110, 190, 40);
            dataGridViewCellStyle4.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle4.BackColor = Color.FromArgb(245, 251, 241);
            dataGridViewCellStyle4.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle4.ForeColor = Color.FromArgb(48, 48, 48);
            dataGridViewCellStyle4.SelectionBackColor = Color.FromArgb(110, 190, 40);
            dataGridViewCellStyle4.SelectionForeColor = Color.FromArgb(48, 48, 48);
            dataGridViewCellStyle4.WrapMode = DataGridViewTriState.True;
            this.dgrSearchRes.RowHeadersDefaultCellStyle = dataGridViewCellStyle4;
            dataGridViewCellStyle5.BackColor = Color.White;
            dataGridViewCellStyle5.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            dataGridViewCellStyle5.ForeColor = Color.FromArgb(48, 48, 48);
            dataGridViewCellStyle5.SelectionBackColor = Color.FromArgb(226, 242, 212);
            dataGridViewCellStyle5.SelectionForeColor = Color.FromArgb(48, 48, 48);
            this.dgrSearchRes.RowsDefaultCellStyle = dataGridViewCellStyle5;
            this.dgrSearchRes.RowTemplate.Height = 23;
            this.dgrSearchRes.ScrollBarBackColor = Color.FromArgb(245, 251, 241);
            this.dgrSearchRes.ScrollBarColor = Color.FromArgb(110, 190, 40);
            this.dgrSearchRes.ScrollBarRectColor = Color.FromArgb(110, 190, 40);
            this.dgrSearchRes.ScrollBarStyleInherited = false;
            this.dgrSearchRes.SelectedIndex = -1;
            this.dgrSearchRes.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            this.dgrSearchRes.Size = new Size(1078, 384);
            this.dgrSearchRes.StripeOddColor = Color.FromArgb(245, 251, 241);
            this.dgrSearchRes.Style = UIStyle.Custom;
            this.dgrSearchRes.TabIndex = 0;
            // 
            // 序号
            // 
            this.序号.HeaderText = "序号";
            this.序号.Name = "序号";
            this.序号.ReadOnly = true;
            this.序号.Width = 80;
            // 
            // 标号
            // 
            this.标号.HeaderText = "标号";
            this.标号.Name = "标号";
            this.标号.ReadOnly = true;
            this.标号.Width = 150;
            // 
            // 名称
            // 
            this.名称.HeaderText = "名称";
            this.名称.Name = "名称";
            this.名称.ReadOnly = true;
            this.名称.Width = 400;
            // 
            // 是否现行
            // 
            this.是否现行.HeaderText = "是否现行";
            this.是否现行.Name = "是否现行";
            this.是否现行.ReadOnly = true;
            // 
            // 发行日期
            // 
            this.发行日期.HeaderText = "发行日期";
            this.发行日期.Name = "发行日期";
            this.发行日期.ReadOnly = true;
            // 
            // 实施日期
            // 
            this.实施日期.HeaderText = "实施日期";
            this.实施日期.Name = "实施日期";
            this.实施日期.ReadOnly = true;
            // 
            // 废止日期
            // 
            this.废止日期.HeaderText = "废止日期";
            this.废止日期.Name = "废止日期";
            this.废止日期.ReadOnly = true;
            // 
            // url
            // 
            this.url.HeaderText = "url";
            this.url.Name = "url";
            this.url.ReadOnly = true;
            this.url.Visible = false;
            // 
            // 图片
            // 
            this.图片.HeaderText = "图片";
            this.图片.Name = "图片";
            this.图片.ReadOnly = true;
            this.图片.Visible = false;
            // 
            // uiButton1
            // 
            this.uiButton1.Cursor = Cursors.Hand;
            this.uiButton1.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton1.Location = new Point(1084, 38);
            this.uiButton1.MinimumSize = new Size(1, 1);
            this.uiButton1.Name = "uiButton1";
            this.uiButton1.Size = new Size(86, 34);
            this.uiButton1.TabIndex = 1;
            this.uiButton1.Text = "阅读";
            this.uiButton1.TipsFont = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton1.Click += new EventHandler(this.uiButton1_Click_1);
            // 
            // uiButton2
            // 
            this.uiButton2.Cursor = Cursors.Hand;
            this.uiButton2.Font = new Font("微软雅黑", 12F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton2.Location = new Point(1084, 78);
            this.uiButton2.MinimumSize = new Size(1, 1);
            this.uiButton2.Name = "uiButton2";
            this.uiButton2.Size = new Size(86, 34);
            this.uiButton2.TabIndex = 2;
            this.uiButton2.Text = "打开";
            this.uiButton2.TipsFont = new Font("微软雅黑", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(134)));
            this.uiButton2.Visible = false;
            this.uiButton2.Click += new EventHandler(this.uiButton2_Click);
            // 
            // WebSearch
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(1173, 419);
            this.Controls.Add(this.uiButton2);
            this.Controls.Add(this.uiButton1);
            this.Controls.Add(this.dgrSearchRes);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "WebSearch";
            this.Text = "搜索结果";
            this.TextAlignment = StringAlignment.Center;
            this.ZoomScaleRect = new Rectangle(15, 15, 800, 450);
            this.FormClosed += new FormClosedEventHandler(this.WebSearch_FormClosed);
            this.Load += new EventHandler(this.WebSearch_Load);
            ((ISupportInitialize)(this.dgrSearchRes)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
