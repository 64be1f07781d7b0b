/*
 * xUnit tests of the search dialog. Each test first deletes the TST- standards, adds its own, and
 * inspects WebSearch through Ui.Search.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace SpideTools.Tests
{
    public class SearchTests
    {
        public SearchTests()
        {
            Db.Scalar("delete from pdfbook where biaoji like 'TST-%'");
        }

        [Fact]
        public void Keyword_lists_the_standards_whose_number_or_name_holds_it_numbered_from_1()
        {
            // FINDME is in the 标号 of the first standard and in the Book_Name_Ch_Ex of the second,
            // not in its 名称, and the third holds it nowhere; 序号 counts the matches from 1.
            Db.AddStandard("TST-FINDME-1", "Other title", "按标号找到");
            Db.AddStandard("TST-2", "A FINDME title", "按名称找到");
            Db.AddStandard("TST-3", "Unrelated", "不相关");
            List<string> rows = null;
            Ui.Search("FINDME", form =>
            {
                rows = Ui.Field<DataGridView>(form, "dgrSearchRes").Rows.Cast<DataGridViewRow>()
                    .Select(r => r.Cells["序号"].Value + " " + r.Cells["标号"].Value + " " + r.Cells["名称"].Value).ToList();
                form.Close();
            });
            Assert.Equal(new[] { "1 TST-FINDME-1 按标号找到", "2 TST-2 按名称找到" }, rows);
        }

        [Fact]
        public void No_match_says_so_and_reading_with_no_row_selected_does_nothing()
        {
            List<string> texts = new List<string>();
            List<Form> opened = new List<Form>();
            bool stillOpen = false;
            WebSearch.SearchResult = null;
            Ui.Search("TST-NOTHING-MATCHES", form =>
            {
                opened.Add(form);
                if (form is WebSearch)
                {
                    // With no match no row is current, so 阅读 must leave the dialog open and
                    // SearchResult null.
                    Ui.Click(form, "uiButton1_Click_1");
                    stillOpen = form.Visible;
                }
                else
                {
                    texts.AddRange(Ui.Texts(form));
                }
                form.Close();
            });
            Assert.Contains("没有搜索到任何数据！", texts);
            // The two forms are the WebSearch dialog and the message box reporting that no data
            // was found.
            Assert.Equal(2, opened.Count);
            Assert.True(stillOpen);
            Assert.Null(WebSearch.SearchResult);
        }
    }
}
