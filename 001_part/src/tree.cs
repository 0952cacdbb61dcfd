/*
 * Collects every descendant id of a node in a table whose rows point to their parent through the
 * column uidname. Each call queries the direct children and recurses into each of them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data;

namespace 进销存高级版
{
    public class tree
    {
        /// <summary>
        /// 递归获得子节点
        /// </summary>
        public static List<string> returnID(string id,string table,string uidname)
        {
            // The table, column and id are placed into the SQL text as given.
            string sql = string.Format("select id from {0} where {1}={2}", table, uidname, id);
            DataTable dt = conn.ExDataTable(sql);

            List<string> return1 = new List<string>();
            List<string> return2 = new List<string>();
            foreach (DataRow dr in dt.Rows)
            {
                // A child's own descendants are added before the child. So for the chain 1→2→3,
                // returnID("1") gives ["3","2"], and the starting id is never included.
                return1 = returnID(dr["id"].ToString(), table, uidname);
                if (return1.Count > 0)
                {
                    foreach (string s in return1)
                    {
                        return2.Add(s);
                    }
                }
                return2.Add(dr["id"].ToString());
            }
            // A node with no children gives an empty list.
            return return2;
        }
    }
}
