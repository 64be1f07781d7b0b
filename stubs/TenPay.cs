// Stand-in for WeChat Pay (the Senparc.Weixin.TenPay client, not served here): a billing service, so it is not
// rebuilt. Orders are kept in memory and stay unpaid (NOTPAY); no network. Only a test, through Orders, may set an
// order's trade_state to SUCCESS or PAYERROR.
using System;
using System.Collections.Generic;
using Senparc.Weixin.TenPay;

namespace Senparc.Weixin.TenPay
{
    public enum TenPayV3Type
    {
        NATIVE
    }
}

namespace Senparc.Weixin.TenPay.V3
{
    public static class TenPayV3Util
    {
        public static string GetNoncestr() => Guid.NewGuid().ToString("N");
    }

    public class TenPayV3UnifiedorderRequestData
    {
        public string AppId, MchId, Body, OutTradeNo, SpbillCreateIp, NotifyUrl, OpenId, Key, NonceStr;
        public int TotalFee;
        public TenPayV3Type TradeType;
        public object[] Options;

        public TenPayV3UnifiedorderRequestData(string appId, string mchId, string body, string outTradeNo, int totalFee,
            string spbillCreateIp, string notifyUrl, TenPayV3Type tradeType, string openId, string key, string nonceStr,
            params object[] options)
        {
            AppId = appId;
            MchId = mchId;
            Body = body;
            OutTradeNo = outTradeNo;
            TotalFee = totalFee;
            SpbillCreateIp = spbillCreateIp;
            NotifyUrl = notifyUrl;
            TradeType = tradeType;
            OpenId = openId;
            Key = key;
            NonceStr = nonceStr;
            Options = options;
        }
    }

    public class TenPayV3OrderQueryRequestData
    {
        public string AppId, MchId, TransactionId, NonceStr, OutTradeNo, Key;
        public object[] Options;

        public TenPayV3OrderQueryRequestData(string appId, string mchId, string transactionId, string nonceStr,
            string outTradeNo, string key, params object[] options)
        {
            AppId = appId;
            MchId = mchId;
            TransactionId = transactionId;
            NonceStr = nonceStr;
            OutTradeNo = outTradeNo;
            Key = key;
            Options = options;
        }
    }

    public class TenPayV3CloseOrderRequestData
    {
        public string AppId, MchId, OutTradeNo, Key, NonceStr;
        public object[] Options;

        public TenPayV3CloseOrderRequestData(string appId, string mchId, string outTradeNo, string key, string nonceStr,
            params object[] options)
        {
            AppId = appId;
            MchId = mchId;
            OutTradeNo = outTradeNo;
            Key = key;
            NonceStr = nonceStr;
            Options = options;
        }
    }

    public class UnifiedorderResult
    {
        public string code_url;
    }

    public class OrderQueryResult
    {
        public string appid, mch_id, out_trade_no, nonce_str, trade_state;
        public int total_fee;
    }

    public class CloseOrderResult
    {
        public string result_code;
    }

    public static class TenPayV3
    {
        // The orders placed, by out_trade_no; for tests to find an order and set its trade_state.
        public static readonly Dictionary<string, OrderQueryResult> Orders = new Dictionary<string, OrderQueryResult>();

        /// <summary>
        /// timeOut and Key go unused, and code_url is a local string made from out_trade_no and
        /// total_fee rather than a payable WeChat Pay link.
        /// </summary>
        public static UnifiedorderResult Unifiedorder(TenPayV3UnifiedorderRequestData data, int timeOut)
        {
            Orders[data.OutTradeNo] = new OrderQueryResult { appid = data.AppId, mch_id = data.MchId,
                out_trade_no = data.OutTradeNo, nonce_str = data.NonceStr, trade_state = "NOTPAY", total_fee = data.TotalFee };
            return new UnifiedorderResult { code_url = "stub-wxpay://order/" + data.OutTradeNo + "?total_fee=" + data.TotalFee };
        }

        /// <summary>
        /// An out_trade_no that was never placed throws KeyNotFoundException here, where WeChat Pay
        /// answers with an ORDERNOTEXIST error; the stored object itself is returned, so changes
        /// made to it persist.
        /// </summary>
        public static OrderQueryResult OrderQuery(TenPayV3OrderQueryRequestData data) => Orders[data.OutTradeNo];

        public static CloseOrderResult CloseOrder(TenPayV3CloseOrderRequestData data)
        {
            bool unpaid = Orders.TryGetValue(data.OutTradeNo, out OrderQueryResult order)
                && (order.trade_state == "NOTPAY" || order.trade_state == "PAYERROR");
            if (unpaid)
            {
                order.trade_state = "CLOSED";
            }
            return new CloseOrderResult { result_code = unpaid ? "SUCCESS" : "FAIL" };
        }
    }
}
