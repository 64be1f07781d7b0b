/*
 * xUnit tests of the payment flow, run against the in-memory TenPay orders. Each test opens
 * Form_Value modally and lets a Dialogs timer answer whichever form shows next: Form_Value gets a
 * button press, WeChatForm goes to a payer action that sets the newest order's trade state, and
 * any other form, taken as a message box, has its text recorded and is closed. The assertions
 * check the orders placed, their amounts and the static flags left behind.
 */
using Senparc.Weixin.TenPay.V3;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Tuji;
using Xunit;

namespace SpideTools.Tests
{
    public class PayTests
    {
        private readonly List<string> messages = new List<string>();

        /// <summary>
        /// The download flags are static and outlive each test, so they are cleared here and every
        /// test has to set canBeDownload itself.
        /// </summary>
        public PayTests()
        {
            ImgUrl.IsDownload = false;
            WeChatForm.canBeDownload = false;
        }

        // Opens the payment choice, presses 单次支付 or 开通会员, and hands the WeChatForm to the payer.
        private void Choose(string button, Action<Form> payer)
        {
            using (new Dialogs(form =>
            {
                if (form is Form_Value)
                {
                    Ui.Click(form, button);
                }
                else if (form is WeChatForm)
                {
                    payer(form);
                }
                else
                {
                    messages.AddRange(Ui.Texts(form));
                    form.Close();
                }
            }))
            {
                new Form_Value().ShowDialog();
            }
        }

        [Fact]
        public void Single_read_orders_the_temporary_price_in_fen_draws_the_code_and_closes_once_paid()
        {
            int before = TenPayV3.Orders.Count;
            OrderQueryResult order = null;
            Image code = null;
            Choose("uiButton1_Click", form =>
            {
                code = Ui.Field<PictureBox>(form, "pictureBox1").Image;
                order = Pay.Set("SUCCESS");
            });
            Assert.Equal(before + 1, TenPayV3.Orders.Count);
            // total_fee is in fen, so the range 40 to 49 means a single-read price of 0.40 to 0.49
            // yuan; the VIP range 2990 to 2999 means 29.90 to 29.99.
            Assert.InRange(order.total_fee, 40, 49);
            Assert.NotNull(code);
            Assert.True(WeChatForm.canBeDownload);
            Assert.True(Form_Value.IsHappen);
        }

        [Fact]
        public void Becoming_vip_charges_the_vip_price_and_writes_then_renews_this_machines_vip_row()
        {
            string cpuid;
            using (WeChatForm form = new WeChatForm())
            {
                cpuid = (string)Ui.Call(form, "GetCpuInfo");
            }
            Db.Scalar("delete from vip_user where cpuid = @p0", cpuid);
            for (int purchase = 0; purchase < 2; purchase++)
            {
                // Backdating endtime before each purchase checks that the new end is counted from
                // now and not from the old end: each round must end within a minute of now plus
                // one month, and a count of 1 shows the second round updates the row.
                Db.Scalar("update vip_user set endtime = '2001-01-01' where cpuid = @p0", cpuid);
                OrderQueryResult order = null;
                Choose("uiButton2_Click", form => order = Pay.Set("SUCCESS"));
                Assert.InRange(order.total_fee, 2990, 2999);
                Assert.False(Form_Value.TobeVip);
                Assert.Equal(1, Db.Count("select count(*) from vip_user where cpuid = @p0", cpuid));
                DateTime end = (DateTime)Db.Scalar("select endtime from vip_user where cpuid = @p0", cpuid);
                Assert.InRange(end, DateTime.Now.AddMonths(1).AddMinutes(-1), DateTime.Now.AddMonths(1));
            }
        }

        [Fact]
        public void Unpaid_order_says_so_and_places_a_new_one()
        {
            int before = TenPayV3.Orders.Count;
            Choose("uiButton1_Click", form =>
            {
                // The first order is left NOTPAY; the loop pumps messages until the form has
                // placed a second order, or closes, and only the newest unpaid order is then paid.
                while (TenPayV3.Orders.Count < before + 2 && form.Visible)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                }
                Pay.Set("SUCCESS");
            });
            Assert.Contains("订单未支付，请重新扫码", messages);
            Assert.Equal(before + 2, TenPayV3.Orders.Count);
            Assert.True(WeChatForm.canBeDownload);
        }

        [Fact]
        public void Payment_error_closes_the_order_and_cancels()
        {
            OrderQueryResult order = null;
            Choose("uiButton1_Click", form => order = Pay.Set("PAYERROR"));
            // A PAYERROR order only turns CLOSED through CloseOrder, so this shows the form closed
            // the order it placed.
            Assert.Equal("CLOSED", order.trade_state);
            Assert.Contains("订单已取消", messages);
            Assert.False(WeChatForm.canBeDownload);
        }
    }
}
