/*
 * Holds the fixed WeChat Pay merchant settings and this host's IPv4 address, which WeChatForm
 * reads through the static properties when it builds order, query and close requests. The static
 * constructor fills the fields once, before the first member is used. OpenId is the only field
 * that can be written afterwards.
 */
using System.Net;
using System.Net.Sockets;

namespace SpideTools
{
	public class WeChatConfig
	{
		private static readonly string appId;

		private static readonly string mchId;

		private static readonly string payKey;

		private static readonly string body;

		private static readonly string ipAddress;

		private static readonly string out_trade_no;

		private static readonly int totalfee;

		private static readonly string notifyurl;

		public static string OpenId;

		public static string AppId => appId;

		public static string MchId => mchId;

		public static string Body => body;

		public static string OutTradeNo => out_trade_no;

		public static int TotalFee => totalfee;

		public static string SpbillCreateIp => ipAddress;

		public static string NotifyUrl => notifyurl;

		public static string PayKey => payKey;

		static WeChatConfig()
		{
			OpenId = "";
			appId = "YOUR_APP_ID";
			mchId = "YOUR_MCH_ID";
			payKey = "YOUR_PAY_KEY";
			body = "图片下载服务";
			notifyurl = "https://pay.example/notify";
			// Takes the first IPv4 address that the host name resolves to as the client IP sent
			// with orders. If none is IPv4, SpbillCreateIp stays null.
			foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
			{
				if (address.AddressFamily == AddressFamily.InterNetwork)
				{
					ipAddress = address.ToString();
					break;
				}
			}
		}
	}
}
