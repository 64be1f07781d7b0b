/*
 * Shows a WeChat Pay QR code for a price taken from WX-Price.xml, then polls that order until it
 * settles. Load picks the price and calls WeChatCode, which places a Native unified order, draws
 * its code_url and starts a one-second timer. On SUCCESS the tick sets canBeDownload and, when
 * TobeVip is set, writes a one-month VIP row keyed by a hashed hardware id; then it closes the
 * form. NOTPAY starts a fresh order, and PAYERROR closes the order through CancelRequest.
 */
using MySql.Data.MySqlClient;
using PassWord;
using QRCoder;
using Senparc.Weixin.TenPay;
using Senparc.Weixin.TenPay.V3;
using Sunny.UI;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Management;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Tuji;
using Tuji.Properties;

namespace SpideTools
{
	public class WeChatForm : UIForm
	{
		/// <summary>
		/// Holds yuan from the XML, which Load then turns into fen with a small deduction.
		/// WeChatCode truncates it to int for the total fee.
		/// </summary>
		public double price;

		/// <summary>
		/// Static, so it outlives this form and can be read elsewhere after payment. Nothing in
		/// this file resets it.
		/// </summary>
		public static bool canBeDownload;

		private IContainer components;

		private PictureBox pictureBox2;

		private UILabel uiLabel1;

		private PictureBox pictureBox1;

		private UILabel uiLabel2;

		private UILabel uiLabel3;

		public WeChatForm()
		{
			components = null;
			InitializeComponent();
		}

		private void WeChatForm_Load(object sender, EventArgs e)
		{
			XmlDocument xmlDocument = new XmlDocument();
			xmlDocument.Load("WX-Price.xml");
			double vipPrice = double.Parse(xmlDocument.DocumentElement["Vip"].InnerText);
			double downloadPrice = double.Parse(xmlDocument.DocumentElement["Download"].InnerText);
			double temporaryPrice = double.Parse(xmlDocument.DocumentElement["Temporary"].InnerText);
			// TobeVip wins over IsDownload, and Temporary is the fallback. IsDownload is cleared
			// here, so the next opening uses the download price only if it is set again.
			if (Form_Value.TobeVip)
			{
				price = vipPrice;
			}
			else if (ImgUrl.IsDownload)
			{
				price = downloadPrice;
				ImgUrl.IsDownload = false;
			}
			else
			{
				price = temporaryPrice;
			}
			// The label shows the XML amount before conversion, not the fen value that is charged.
			uiLabel2.Text = "支付金额：" + price.ToString() + "元";
			price *= 100.0;
			// Next(-10, 0) yields -10 to -1. For example, 9.9 yuan becomes 990, then a value from
			// 980 to 989.
			price += new Random().Next(-10, 0);
			pictureBox1.Image = null;
			WeChatCode();
		}

		private void pictureBox2_Click(object sender, EventArgs e)
		{
		}

		public void WeChatCode()
		{
			string cpuid = GetCpuInfo();
			// A 14-digit timestamp plus six digits from Code gives a 20-character number. The tick
			// closure captures it, so every query asks about this order.
			string out_trade_no = DateTime.Now.ToString("yyyyMMddHHmmss") + Code();
			TenPayV3UnifiedorderRequestData data = new TenPayV3UnifiedorderRequestData(WeChatConfig.AppId, WeChatConfig.MchId, WeChatConfig.Body, out_trade_no, (int)price, WeChatConfig.SpbillCreateIp, WeChatConfig.NotifyUrl, TenPayV3Type.NATIVE, WeChatConfig.OpenId, WeChatConfig.PayKey, TenPayV3Util.GetNoncestr(), null, null, null, null, null, "JSAPI", null, null, false, null, null);
			UnifiedorderResult unifiedorderResult = TenPayV3.Unifiedorder(data, 10000);
			QRCodeGenerator qrCodeGenerator = new QRCodeGenerator();
			QRCodeData qrCodeData = qrCodeGenerator.CreateQrCode(unifiedorderResult.code_url, QRCodeGenerator.ECCLevel.H);
			QRCode qrCode = new QRCode(qrCodeData);
			pictureBox1.Image = qrCode.GetGraphic(10);
			// A Windows Forms timer raises Tick on the UI thread. Each call to WeChatCode creates
			// its own timer.
			Timer timer = new Timer();
			timer.Interval = 1000;
			timer.Tick += delegate(object sender2, EventArgs e2)
			{
				TenPayV3OrderQueryRequestData data2 = new TenPayV3OrderQueryRequestData(WeChatConfig.AppId, WeChatConfig.MchId, null, TenPayV3Util.GetNoncestr(), out_trade_no, WeChatConfig.PayKey, "JSAPI");
				OrderQueryResult orderQueryResult = TenPayV3.OrderQuery(data2);
				if (orderQueryResult.trade_state == "SUCCESS")
				{
					Console.WriteLine("支付成功");
					timer.Enabled = false;
					timer.Dispose();
					canBeDownload = true;
					if (Form_Value.TobeVip)
					{
						// The end time is one month from the moment payment is seen. An existing
						// row has its end time replaced, not extended.
						DateTime endtime = DateTime.Now.AddMonths(1);
						EsUser esUser = new EsUser("select", 1);
						string text = "select * from vip_user where cpuid = @cpuid";
						// The update and the insert each open their own EsUser connection while
						// this reader's connection is still in use.
						using (esUser.MySqlConn)
						{
							esUser.MySqlConn.Open();
							using (MySqlCommand mySqlCommand = new MySqlCommand(text, esUser.MySqlConn))
							{
								mySqlCommand.Parameters.AddWithValue("@cpuid", cpuid);
								MySqlDataReader mySqlDataReader = mySqlCommand.ExecuteReader();
								if (mySqlDataReader.Read())
								{
									string cmdText = "update vip_user set endtime = @endtime where cpuid = @cpuid";
									EsUser esUser2 = new EsUser("select", 1);
									using (esUser2.MySqlConn)
									{
										esUser2.MySqlConn.Open();
										using (MySqlCommand mySqlCommand2 = new MySqlCommand(cmdText, esUser2.MySqlConn))
										{
											mySqlCommand2.Parameters.AddWithValue("@endtime", endtime);
											mySqlCommand2.Parameters.AddWithValue("@cpuid", cpuid);
											mySqlCommand2.ExecuteNonQuery();
										}
									}
								}
								else
								{
									EsUser esUser3 = new EsUser("select", 1);
									using (esUser3.MySqlConn)
									{
										esUser3.MySqlConn.Open();
										string cmdText2 = "insert into vip_user (cpuid, endtime) values (@cpuid, @endtime)";
										using (MySqlCommand mySqlCommand3 = new MySqlCommand(cmdText2, esUser3.MySqlConn))
										{
											mySqlCommand3.Parameters.AddWithValue("@cpuid", cpuid);
											mySqlCommand3.Parameters.AddWithValue("@endtime", endtime);
											mySqlCommand3.ExecuteNonQuery();
										}
									}
								}
							}
						}
						Form_Value.TobeVip = false;
					}
					// Closing raises FormClosed, whose handler disposes the form.
					Close();
				}
				else if (orderQueryResult.trade_state == "NOTPAY")
				{
					// WeChatCode places a new order and starts a new timer before this timer is
					// stopped.
					MessageBox.Show("订单未支付，请重新扫码");
					WeChatCode();
					timer.Stop();
					timer.Dispose();
				}
				else if (orderQueryResult.trade_state == "PAYERROR")
				{
					CancelRequest(orderQueryResult);
				}
			};
			timer.Start();
		}

		public void CancelRequest(OrderQueryResult queryResult)
		{
			// Takes appid, mch_id, out_trade_no and nonce_str from the query result. Only the key
			// comes from WeChatConfig.
			TenPayV3CloseOrderRequestData data = new TenPayV3CloseOrderRequestData(queryResult.appid, queryResult.mch_id, queryResult.out_trade_no, WeChatConfig.PayKey, queryResult.nonce_str, "JSAPI");
			CloseOrderResult closeOrderResult = TenPayV3.CloseOrder(data);
			if (closeOrderResult.result_code == "SUCCESS")
			{
				MessageBox.Show("订单已取消");
				// Both outcomes set DialogResult to Cancel, which ends the form if it was shown
				// modally.
				DialogResult = DialogResult.Cancel;
			}
			else
			{
				MessageBox.Show("订单取消失败");
				DialogResult = DialogResult.Cancel;
			}
		}

		/// <summary>
		/// Six random decimal digits appended as text keep leading zeros, for example "048213".
		/// </summary>
		private string Code()
		{
			string code = "";
			Random random = new Random();
			for (int i = 0; i < 6; i++)
			{
				code += random.Next(0, 10);
			}
			return code;
		}

		private void WeChatForm_FormClosed(object sender, FormClosedEventArgs e)
		{
			Dispose();
		}

		/// <summary>
		/// If several adapters have IP enabled, the last one's MAC is kept. Returns null if none is
		/// enabled.
		/// </summary>
		private string GetMac()
		{
			string mac = null;
			ManagementObjectCollection instances = new ManagementClass("Win32_NetworkAdapterConfiguration").GetInstances();
			foreach (ManagementObject item in instances)
			{
				if ((bool)item["IPEnabled"])
				{
					mac = item["MacAddress"].ToString();
				}
				item.Dispose();
			}
			return mac;
		}

		/// <summary>
		/// Joins the first processor's ProcessorId with the MAC from GetMac, then hashes the
		/// result. The hash is the cpuid stored in vip_user. A null MAC appends nothing.
		/// </summary>
		private string GetCpuInfo()
		{
			string cpuInfo = "";
			ManagementObjectCollection instances = new ManagementClass("Win32_Processor").GetInstances();
			foreach (ManagementObject item in instances)
			{
				cpuInfo = item.Properties["ProcessorId"].Value.ToString();
				break;
			}
			cpuInfo += GetMac();
			cpuInfo = GenerateMD5(cpuInfo);
			return cpuInfo;
		}

		/// <summary>
		/// Returns the UTF-8 MD5 digest as 32 lowercase hex characters.
		/// </summary>
		private string GenerateMD5(string txt)
		{
			using (MD5 md5 = MD5.Create())
			{
				byte[] bytes = Encoding.UTF8.GetBytes(txt);
				byte[] hash = md5.ComputeHash(bytes);
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < hash.Length; i++)
				{
					stringBuilder.Append(hash[i].ToString("x2"));
				}
				return stringBuilder.ToString();
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			pictureBox2 = new System.Windows.Forms.PictureBox();
			uiLabel1 = new Sunny.UI.UILabel();
			pictureBox1 = new System.Windows.Forms.PictureBox();
			uiLabel2 = new Sunny.UI.UILabel();
			uiLabel3 = new Sunny.UI.UILabel();
			((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
			((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
			SuspendLayout();
			pictureBox2.Image = Tuji.Properties.Resources.微信支付;
			pictureBox2.Location = new System.Drawing.Point(154, 189);
			pictureBox2.Name = "pictureBox2";
			pictureBox2.Size = new System.Drawing.Size(53, 50);
			pictureBox2.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			pictureBox2.TabIndex = 1;
			pictureBox2.TabStop = false;
			pictureBox2.Click += new System.EventHandler(pictureBox2_Click);
			uiLabel1.AutoSize = true;
			uiLabel1.Font = new System.Drawing.Font("宋体", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			uiLabel1.ForeColor = System.Drawing.Color.FromArgb(48, 48, 48);
			uiLabel1.Location = new System.Drawing.Point(137, 423);
			uiLabel1.Name = "uiLabel1";
			uiLabel1.Size = new System.Drawing.Size(71, 16);
			uiLabel1.TabIndex = 2;
			uiLabel1.Text = "微信扫码支付";
			uiLabel1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			pictureBox1.Dock = System.Windows.Forms.DockStyle.Top;
			pictureBox1.Location = new System.Drawing.Point(0, 35);
			pictureBox1.Name = "pictureBox1";
			pictureBox1.Size = new System.Drawing.Size(371, 357);
			pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
			pictureBox1.TabIndex = 0;
			pictureBox1.TabStop = false;
			uiLabel2.AutoSize = true;
			uiLabel2.Font = new System.Drawing.Font("宋体", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			uiLabel2.ForeColor = System.Drawing.Color.FromArgb(48, 48, 48);
			uiLabel2.Location = new System.Drawing.Point(48, 399);
			uiLabel2.Name = "uiLabel2";
			uiLabel2.Size = new System.Drawing.Size(271, 16);
			uiLabel2.TabIndex = 3;
			uiLabel2.Text = "支付金额：";
			uiLabel2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			uiLabel3.AutoSize = true;
			uiLabel3.Font = new System.Drawing.Font("宋体", 12f, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 134);
			uiLabel3.ForeColor = System.Drawing.Color.FromArgb(48, 48, 48);
			uiLabel3.Location = new System.Drawing.Point(6, 449);
			uiLabel3.Name = "uiLabel3";
			uiLabel3.Size = new System.Drawing.Size(359, 16);
			uiLabel3.TabIndex = 4;
			uiLabel3.Text = "支付完成后窗口将自动关闭，请勿手动关闭";
			uiLabel3.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			base.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
			base.ClientSize = new System.Drawing.Size(371, 473);
			base.Controls.Add(uiLabel3);
			base.Controls.Add(uiLabel2);
			base.Controls.Add(uiLabel1);
			base.Controls.Add(pictureBox2);
			base.Controls.Add(pictureBox1);
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = "WeChatForm";
			Text = "微信支付";
			TextAlignment = System.Drawing.StringAlignment.Center;
			ZoomScaleRect = new System.Drawing.Rectangle(15, 15, 800, 450);
			FormClosed += new System.Windows.Forms.FormClosedEventHandler(WeChatForm_FormClosed);
			Load += new System.EventHandler(WeChatForm_Load);
			((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
			((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
			ResumeLayout(false);
			PerformLayout();
		}
	}
}
