/*
 * Builds one page of rows from a SQL Server table or join. It counts the matching rows, turns that
 * count into a page count, and then runs a TOP query that skips every ID belonging to earlier
 * pages. Three variants share this flow: a plain one over a bracketed table name that selects all
 * columns, one that takes a column list and forces the alias a, and a product variant that expects
 * aliases a and b and adds 商品名称 as a second sort key. Each one sends its SQL through conn and
 * reports the total through RecordCount.
 */
using System;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace 进销存高级版
{
    public class page
    {
        
        /// <summary>
        /// strWhere is inserted verbatim as an SQL condition and fldName as the sort column.
        /// orderType true sorts descending and false sorts ascending. pageIndex is one-based, so
        /// page 1 skips nothing.
        /// </summary>
        public static DataTable pagination(string tbName, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere, out int RecordCount)
        {
            #region Where条件为空时处理
            if (string.IsNullOrEmpty(strWhere))
            {
                // A tautology keeps both WHERE clauses valid when no filter is given.
                strWhere = "1=1";
            }
            #endregion
            string RecordCount_sql = string.Format("select count(*) from [{0}] where {1}", tbName, strWhere);
            // RecordCount is set before any paging, so callers get the full match count even for a
            // page index that gets clamped.
            RecordCount = (int)conn.ExecuteScalarSQL(RecordCount_sql);

            int pageCount = RecordCount;
            // The page count rounds up: 25 rows at pageSize 10 give 25/10+1 = 3 pages. A pageSize
            // of 0 throws DivideByZeroException at this modulo.
            if (pageCount % pageSize == 0)
                pageCount = pageCount / pageSize;
            else
                pageCount = pageCount / pageSize + 1;

            int pagemax = 0;//最大页数
            if (pageCount % pageSize == 0)
                pagemax = pageCount;
            else
                pagemax = pageCount + 1;
            if (pageIndex > pagemax)
                pageIndex = pagemax;
            string orderby = "asc";
            if (orderType)
                orderby = "desc";

            // strWhere is applied both in the inner skip list and the outer query, as RecordCount is counted.
            string sql = string.Format("SELECT TOP {0} * FROM {1} WHERE (ID NOT IN (SELECT TOP {2} id FROM {1} where {5} ORDER BY {3} {4})) and {5} ORDER BY {3} {4}",pageSize,tbName,pageSize*(pageIndex-1),fldName,orderby,strWhere);
            DataTable dt = new DataTable();

            // With zero matches the query is not run, and a new empty DataTable with no columns is
            // returned.
            if (pageCount > 0)
            {
                dt = conn.ExDataTable(sql);
            }

            return dt;
        }

        /// <summary>
        /// Pages the same way as the overload above, but cor is the select list and tbName may be a
        /// join. The outer filter on a.ID requires the source to expose the alias a.
        /// </summary>
        public static DataTable pagination(string tbName, string cor, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere, out int RecordCount)
        {
            #region Where条件为空时处理
            if (string.IsNullOrEmpty(strWhere))
            {
                strWhere = "1=1";
            }
            #endregion
            string RecordCount_sql = string.Format("select count(*) from {0} where {1}", tbName, strWhere);
            RecordCount = (int)conn.ExecuteScalarSQL(RecordCount_sql);

            int pageCount = RecordCount;
            if (pageCount % pageSize == 0)
                pageCount = pageCount / pageSize;
            else
                pageCount = pageCount / pageSize + 1;

            int pagemax = 0;//最大页数
            if (pageCount % pageSize == 0)
                pagemax = pageCount;
            else
                pagemax = pageCount + 1;
            if (pageIndex > pagemax)
                pageIndex = pagemax;
            // Raises a page index of 0 to 1 so the skip count pageSize*(pageIndex-1) is not
            // negative, for example when RecordCount is 0.
            if (pageIndex == 0)
                pageIndex = 1;
            string orderby = "asc";
            if (orderType)
                orderby = "desc";
            // A single table with no comma and no left join is given the alias a here, and the
            // sort field is qualified with it. For a join, the caller must already name a table a
            // and qualify fldName.
            if ((tbName.IndexOf(',') == -1) && (tbName.IndexOf("left join") == -1))//无两个数据源
            {
                tbName = tbName + " a";
                fldName = "a." + fldName;
            }
            string sql = string.Format("SELECT TOP {0} {5}  FROM {1} WHERE (a.ID NOT IN (SELECT TOP {2} a.id FROM {1} where {6} ORDER BY {3} {4})) and {6} ORDER BY {3} {4}", pageSize, tbName, pageSize * (pageIndex - 1), fldName, orderby, cor, strWhere);
            DataTable dt = new DataTable();
            if (pageCount > 0)
            {
                dt = conn.ExDataTable(sql);
            }
            return dt;
        }
        /// <summary>
        /// 产品列表分页查询
        /// </summary>
        /// <param name="tbName">表名</param>
        /// <param name="cor">返回列</param>
        /// <param name="fldName">排序关键字</param>
        /// <param name="pageSize">每页显示记录数</param>
        /// <param name="pageIndex">当前页</param>
        /// <param name="orderType">排序方式</param>
        /// <param name="strWhere">查询条件</param>
        /// <param name="RecordCount">【out】输出总记录数</param>
        /// <returns>产品列表的数据表</returns>
        public static DataTable pagination_product(string tbName,string cor, string fldName, int pageSize, int pageIndex, bool orderType, string strWhere, out int RecordCount)
        {
            #region Where条件为空时处理
            if (string.IsNullOrEmpty(strWhere))
            {
                strWhere = "1=1";
            }
            #endregion
            // tbName must be a join that defines the aliases a and b, since the query refers to
            // b.ID and a.商品名称.
            string RecordCount_sql = string.Format("select count(*) from {0} where {1}", tbName, strWhere);
            RecordCount = (int)conn.ExecuteScalarSQL(RecordCount_sql);

            int pageCount = RecordCount;
            if (pageCount % pageSize == 0)
                pageCount = pageCount / pageSize;
            else
                pageCount = pageCount / pageSize + 1;

            int pagemax = 0;//最大页数
            if (pageCount % pageSize == 0)
                pagemax = pageCount;
            else
                pagemax = pageCount + 1;
            if (pageIndex > pagemax)
                pageIndex = pagemax;
            if (pageIndex == 0)
                pageIndex = 1;
            string orderby = "asc";
            if (orderType)
                orderby = "desc";
            // The direction in {4} binds only to a.商品名称, so b.{3} keeps SQL's default ascending
            // order. Rows that tie on b.{3} are ordered by product name in both the skip list and
            // the outer query.
            string sql = string.Format("SELECT TOP {0} {5}  FROM {1} WHERE (b.ID NOT IN (SELECT TOP {2} b.id FROM {1} where {6} ORDER BY b.{3},a.商品名称 {4})) and {6} ORDER BY b.{3},a.商品名称 {4}", pageSize, tbName, pageSize * (pageIndex - 1), fldName, orderby, cor, strWhere);
            DataTable dt = new DataTable();
            if (pageCount > 0)
            {
                dt= conn.ExDataTable(sql);
            }

            return dt;
        }

    }
}
