using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace RALVETO.DailyIntegration
{
    /// <summary>
    /// Set operations on string lists that compare by ordinal string equality; every result keeps
    /// first-seen order.
    /// </summary>
    public static class Sets
    {
        /// <summary>
        ///   Creates the intersection of two sets, includes only elements that
        ///   occur in both sets, eliminates any duplicates.
        /// </summary>
        /// <param name="a">Set "A"</param>
        /// <param name="b">Set "B"</param>
        /// <returns>A list of unduplicated items in "C", where "C" = {a intersect b}</returns>
        public static List<string> Intersection(List<string> a, List<string> b)
        {
            // Contains scans the list, so the cost grows with the product of the two list sizes.
            List<string> output = new List<string>();
            foreach (string item in a)
            {
                if (b.Contains(item) && !output.Contains(item))
                    output.Add(item);
            }
            // Any item from b that is also in a was already added by the first loop, so this pass
            // adds nothing but keeps the method symmetric.
            foreach (string item in b)
            {
                if (a.Contains(item) && !output.Contains(item))
                    output.Add(item);
            }
            return output;
        }

        /// <summary>
        ///   Creates the union of two sets, includes unique elements from both
        /// </summary>
        /// <param name="a">Set "A"</param>
        /// <param name="b">Set "B"</param>
        public static List<string> Union(List<string> a, List<string> b)
        {
            List<string> output = new List<string>();
            // Items from a come first, then new items from b; for example {x,y} and {y,z} give
            // {x,y,z}.
            foreach (string item in a)
            {
                if (!output.Contains(item))
                    output.Add(item);
            }
            foreach (string item in b)
            {
                if (!output.Contains(item))
                    output.Add(item);
            }
            return output;
        }

        /// <summary>
        ///   Creates a list of items that are in set "A" but not in set "B" and eliminates any duplicates in the output.
        /// </summary>
        /// <param name="a">Set "A"</param>
        /// <param name="b">Set "B"</param>
        /// <returns>A list of unique items in "C", where "C" = {a - b}</returns>
        public static List<string> Difference(List<string> a, List<string> b)
        {
            List<string> output = new List<string>();

            foreach (string item in a)
            {
                // A duplicate in a that is absent from b is kept once.
                if (!b.Contains(item) && !output.Contains(item))
                    output.Add(item);
            }
            return output;
        }

        public static List<string> ListFromTableColumn(DataTable dt, bool allowDuplicates)
        {
            List<string> output = new List<string>();
            // A null table or a table with no columns gives an empty list.
            if (dt != null && dt.Columns.Count > 0)
            {
                string columnName = dt.Columns[0].ColumnName;
                output = ListFromTableColumn(dt, columnName, allowDuplicates);
            }
            return output;
        }

        public static List<string> ListFromTableColumn(DataTable dt, string columnName, bool allowDuplicates)
        {
            List<string> output = new List<string>();
            if(dt != null && dt.Columns.Contains(columnName))
            {
                // Values are trimmed before the duplicate check, so " x" and "x" count as one;
                // DBNull becomes an empty string.
                IEnumerable<string> uniqueList = dt.Rows.Cast<DataRow>().Select(row => row[columnName].ToString().Trim());
                foreach (string tmp in uniqueList) {
                    if (allowDuplicates) {
                        output.Add(tmp);
                    } else {
                        if (!output.Contains(tmp)) {
                            output.Add(tmp);
                        }
                    }
                }
            }
            return output;
        }


        public static DataTable TableFromList(string tableName, List<string> items)
        {
            // A blank name falls back to a default; a null name throws here.
            if (tableName.Trim().Length == 0) 
                tableName = "Table1";
            DataTable output = new DataTable(tableName);
            output.Columns.Add(new DataColumn("List", typeof(string)));
            DataRow row;
            foreach (string item in items)
            {
                row = output.NewRow();
                row[0] = item;
                output.Rows.Add(row);
            }
            return output;
        }

    }
}
