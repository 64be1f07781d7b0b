/*
 * xUnit tests of who may read a standard. Each test removes this machine's rows, keyed by the BIOS
 * id that WebSearch computes, and adds one TST-READ standard. Read then searches for it, selects
 * its row and presses 阅读; Form_Value, if it opens, gets a single payment and any later form goes
 * to the test's pay action. The list of opened form types shows whether payment was asked for.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Tuji;
using Xunit;

namespace SpideTools.Tests
{
    public class ReadTests
    {
        private readonly string bioId;
        private readonly List<string> opened = new List<string>();

        public ReadTests()
        {
            using (WebSearch search = new WebSearch())
            {
                bioId = (string)Ui.Call(search, "GetBiosInfo");
            }
            // Both tables are cleared by this id so that rows left by an earlier test cannot
            // change who counts as a VIP or a buyer.
            Db.Scalar("delete from user where biosid = @p0", bioId);
            Db.Scalar("delete from user_approved where bioid = @p0", bioId);
            Db.Scalar("delete from pdfbook where biaoji like 'TST-%'");
            Db.AddStandard("TST-READ", "TSTREAD guide", "阅读测试");
            WebSearch.SearchResult = null;
        }

        // Searches, selects the standard and presses 阅读; a payment, if one opens, ends as the WeChatForm handler says.
        private ImgUrl Read(Action<Form> pay)
        {
            return Ui.Search("TSTREAD", form =>
            {
                opened.Add(form.GetType().Name);
                if (form is WebSearch)
                {
                    DataGridView grid = Ui.Field<DataGridView>(form, "dgrSearchRes");
                    // Without a current cell, 阅读 does nothing (see SearchTests), so the first
                    // result row is selected through its 标号 cell.
                    grid.CurrentCell = grid.Rows[0].Cells["标号"];
                    Ui.Click(form, "uiButton1_Click_1");
                    // When reading goes ahead the dialog is already hidden; otherwise it is still
                    // visible and is closed here so that Search can return.
                    if (form.Visible)
                    {
                        form.Close();
                    }
                }
                else if (form is Form_Value)
                {
                    Ui.Click(form, "uiButton1_Click");
                }
                else
                {
                    pay(form);
                }
            });
        }

        [Fact]
        public void Live_vip_reads_at_once_and_the_main_window_shows_the_standard()
        {
            // A vipenddate one day ahead makes this machine a live VIP, so no Form_Value opens and
            // only WebSearch appears in the list.
            Db.Scalar("insert into user (biosid, vipenddate) values (@p0, @p1)", bioId, DateTime.Now.AddDays(1));
            ImgUrl main = Read(form => form.Close());
            Assert.Equal(new[] { "WebSearch" }, opened);
            Assert.Equal("TST-READ", WebSearch.SearchResult);
            // TjFullName is the biaoji followed directly by the name: TST-READ + 阅读测试.
            Assert.Equal("TST-READ阅读测试", WebSearch.TjFullName);
            Assert.Equal("TST-READ阅读测试", Ui.Field<Label>(main, "uiLabel1").Text);
            Assert.True(main.Enabled);
        }

        [Fact]
        public void Lapsed_vip_with_a_purchase_of_the_standard_reads_at_once()
        {
            Db.Scalar("insert into user (biosid, vipenddate) values (@p0, @p1)", bioId, DateTime.Now.AddDays(-1));
            Db.Scalar("insert into user_approved (bioid, biaoji) values (@p0, 'TST-READ')", bioId);
            Read(form => form.Close());
            Assert.Equal(new[] { "WebSearch" }, opened);
            Assert.Equal("TST-READ", WebSearch.SearchResult);
        }

        [Fact]
        public void Lapsed_vip_without_a_purchase_reads_only_once_paid_and_the_purchase_is_recorded()
        {
            Db.Scalar("insert into user (biosid, vipenddate) values (@p0, @p1)", bioId, DateTime.Now.AddDays(-1));
            // The first round fails with PAYERROR, so nothing is recorded and SearchResult stays
            // null; the second round pays and must add exactly one user_approved row.
            Read(form =>
            {
                if (form is WeChatForm)
                {
                    Pay.Set("PAYERROR");
                }
                else
                {
                    form.Close();
                }
            });
            Assert.Null(WebSearch.SearchResult);
            Assert.Equal(0, Db.Count("select count(*) from user_approved where bioid = @p0", bioId));

            Read(form => Pay.Set("SUCCESS"));
            Assert.Equal("TST-READ", WebSearch.SearchResult);
            Assert.Equal(1, Db.Count("select count(*) from user_approved where bioid = @p0 and biaoji = 'TST-READ'", bioId));
        }
    }
}
