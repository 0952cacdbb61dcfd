/*
 * Tests helpers of the program's library: pinyin initials, amounts written in capital numerals,
 * and the verify-code image, all without a server. It also tests the paging queries and batch
 * execution against the shared web fixture's database. Rows are marked with a per-run hex suffix
 * so they stay apart from rows left by other tests.
 */
using Xunit;
using 进销存高级版;

namespace Tests
{
    public class WebLibraryTests
    {
        [Fact]
        public void GetpystringGivesUpperCaseInitialsAndKeepsOtherCharacters()
        {
            // Each Chinese character becomes its upper-case initial, and other characters pass
            // through unchanged.
            Assert.Equal("JXCabc", PinYin2.getpystring("进销存abc"));
            Assert.Equal("CKGL-1", PinYin2.getpystring("仓库管理-1"));
        }

        [Fact]
        public void AmountsInCapitalsTakeEachDigitsUnitWhateverTheDecimals()
        {
            Assert.Equal("壹拾贰元", fn._金额小写转大写("12"));
            Assert.Equal("壹拾贰元叁角肆分", fn._金额小写转大写("12.34"));
            // Only one decimal is given, so the fen place is written as 零分.
            Assert.Equal("壹拾贰元伍角零分", fn._金额小写转大写("12.5"));
            // The third decimal is dropped, not rounded.
            Assert.Equal("壹元贰角叁分", fn._金额小写转大写("1.234"));
            Assert.Equal("负壹拾贰元伍角零分", fn._金额小写转大写("-12.5"));
        }

        [Fact]
        public void VerifyCodeHasTheRequestedLengthAndItsImageIsABitmap()
        {
            VryImgGen vig = new VryImgGen();
            vig.FontSize = 30;
            vig.Padding = 0;
            string code = vig.CreateVerifyCode(4, 0);
            Assert.Equal(4, code.Length);
            using (System.Drawing.Bitmap image = vig.CreateImage(code))
            {
                // With padding 0 the image must still fit four characters 30 wide.
                Assert.True(image.Width >= 4 * 30 && image.Height >= 30);
            }
        }
    }

    /// <summary>The paging and batch helpers on the database.</summary>
    [Collection("web")]
    public class WebLibraryDatabaseTests
    {
        readonly WebFixture web;
        public WebLibraryDatabaseTests(WebFixture web) { this.web = web; }

        /// <summary>
        /// Ticks in hex give names that no earlier run in the shared database has used.
        /// </summary>
        static readonly string U = System.DateTime.Now.Ticks.ToString("x");

        [Fact]
        public void PagesTakeTheFilteredRowsInOneOrder()
        {
            // This row falls outside the filter, so it must not be counted.
            web.Insert("supplier", "全称", "N'外" + U + "'");
            int[] s = new int[3];
            for (int i = 0; i < 3; i++) s[i] = web.Insert("supplier", "全称", "N'页" + U + i + "'");
            int count;
            var dt = page.pagination("supplier", "id", 1, 2, false, "全称 like N'页" + U + "%'", out count);
            Assert.Equal(3, count);
            Assert.Equal(s[1], System.Convert.ToInt32(dt.Rows[0]["id"]));

            // codes run against the ids: the pages follow the codes, each unit once
            var units = new System.Collections.Generic.List<int>();
            for (int i = 0; i < 3; i++)
            {
                int p = web.Insert("product", "商品名称", "N'品" + U + "'");
                // Codes are built from 3, 2, 1, so the first unit inserted gets the largest code.
                // Reversing the list puts the units in ascending code order.
                units.Add(web.Insert("unit", "UID,单位名称,编码", p + ",N'瓶','" + (3 - i) + U + "'"));
            }
            units.Reverse();
            var paged = new System.Collections.Generic.List<int>();
            for (int n = 1; n <= 3; n++)
            {
                // Only the fourth argument changes, from 1 to 3. The first row of call n is
                // expected to be the unit with the n-th smallest code.
                dt = page.pagination_product("product a,unit b", "b.id", "编码", 1, n, false, "a.id=b.uid and a.商品名称=N'品" + U + "'", out count);
                paged.Add(System.Convert.ToInt32(dt.Rows[0][0]));
            }
            Assert.Equal(units, paged);
        }

        [Fact]
        public void SuperExecuteSqlCountsTheRowsOfEveryRun()
        {
            int s = web.Insert("supplier", "全称", "N'批" + U + "'");
            // One matching row, run twice, is counted as 2.
            Assert.Equal(2, conn.SuperExecuteSQL("update supplier set 备注=N'x' where id=" + s, 2));
            Assert.Equal(0, conn.SuperExecuteSQL("update supplier set 备注=N'x' where id=-5", 1));
        }
    }
}
