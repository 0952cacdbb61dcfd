/*
 * Keeps an ordered list of table names and empties each one with a plain delete statement through
 * conn.ExecuteSQL. Callers must register names with addTable or the Table setter before calling
 * delete.
 */
using System;

namespace 进销存高级版.Class
{
    public class clearDataBase
    {
        private System.Collections.Generic.IList<string> table;
        public clearDataBase()
        {
            table = new System.Collections.Generic.List<string>();
        }
        public System.Collections.Generic.IList<string> Table
        {
            get { return table; }
            set { table = value; }
        }
        public void addTable(string tablename)
        {
            table.Add(tablename);
        }
        public int delete()
        {
            int effect = 0;
            try
            {
                foreach (string tname in table)
                {
                    // Names go straight into the statement in insertion order, so a name added
                    // twice is deleted twice.
                    effect += conn.ExecuteSQL(string.Format("delete from {0}", tname));
                }
                return effect;
            }
            catch (Exception )
            {
                
                // Any exception discards the sum gathered so far and returns -1.
                return -1;
            }
        }

    }
}
