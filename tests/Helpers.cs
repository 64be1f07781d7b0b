using MySql.Data.MySqlClient;
using PassWord;
using Senparc.Weixin.TenPay.V3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SpideTools.Tests
{
    // The program's database, through its own connection setting; values go in as @p0, @p1, ...
    static class Db
    {
        public static object Scalar(string sql, params object[] values)
        {
            EsUser user = new EsUser(EsUser.GetAppPath() + "User.db", 1);
            using (user.MySqlConn)
            {
                user.MySqlConn.Open();
                MySqlCommand command = new MySqlCommand(sql, user.MySqlConn);
                for (int i = 0; i < values.Length; i++)
                {
                    command.Parameters.AddWithValue("@p" + i, values[i]);
                }
                return command.ExecuteScalar();
            }
        }

        public static long Count(string sql, params object[] values) => Convert.ToInt64(Scalar(sql, values));

        public static void AddStandard(string biaoji, string bookName, string name) =>
            Scalar("insert into pdfbook (biaoji, Book_Name_Ch_Ex, 名称, Publish_Date_Ex, 实施日期, 废止日期, 是否现行) " +
                "values (@p0, @p1, @p2, '2020-01-01', '2020-07-01', '', '现行')", biaoji, bookName, name);
    }

    static class Ui
    {
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);

        public static object Call(object owner, string method, params object[] args) =>
            owner.GetType().GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(owner, args);

        // Presses a button through its own Click handler.
        public static void Click(object owner, string handler) => Call(owner, handler, null, EventArgs.Empty);

        // Types the keyword in the main window and presses 搜索, handing the forms that open to the test.
        public static ImgUrl Search(string keyword, Action<Form> handle)
        {
            ImgUrl main = new ImgUrl();
            main.Show();
            Field<TextBox>(main, "txtBookName").Text = keyword;
            using (new Dialogs(handle))
            {
                Click(main, "uiButton1_Click");
            }
            return main;
        }

        // The text a Mono message box shows.
        public static IEnumerable<string> Texts(Form box) =>
            box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Select(f => f.GetValue(box)).OfType<string>();
    }

    // While a dialog of the program runs, hands the newest form once, when it is shown, to the test; stops when disposed.
    // After 30 seconds it closes every form, so that a dialog which never ends fails its test instead of hanging it.
    sealed class Dialogs : IDisposable
    {
        private readonly Timer timer = new Timer { Interval = 100 };
        private readonly HashSet<Form> seen = new HashSet<Form>();
        private readonly DateTime deadline = DateTime.Now.AddSeconds(30);

        public Dialogs(Action<Form> handle)
        {
            timer.Tick += (s, e) =>
            {
                if (DateTime.Now > deadline)
                {
                    Application.OpenForms.Cast<Form>().ToList().ForEach(f => f.Close());
                }
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form != null && form.Visible && seen.Add(form))
                {
                    form.BeginInvoke(new Action(() => handle(form)));
                }
            };
            timer.Start();
        }

        public void Dispose() => timer.Dispose();
    }

    static class Pay
    {
        // The payer's side: sets the newest unpaid order, the one the WeChatForm on screen placed, to a trade state.
        public static OrderQueryResult Set(string state)
        {
            OrderQueryResult order = TenPayV3.Orders.Values.Last(o => o.trade_state == "NOTPAY");
            order.trade_state = state;
            return order;
        }
    }
}
