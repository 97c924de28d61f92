// Stand-in: the historian's SQL engine, which can't be had here. It answers the SQL that the
// client library writes from the tables of a server's data file, and understands nothing more:
// each UNION part reads the table its FROM names (AnalogTag stands for Tag), keeps the rows its
// WHERE passes, in its ORDER BY, cut to its TOP, with the columns its select list names; parts
// whose select lists differ in length are refused, as SQL Server refuses them. Joins are not
// made: the data file holds every column a query reads in the table it reads, but a part that
// reads SourceTag or SourceServer without joining ReplicationTag is refused.
// Retrieval modes and unit conversions are the historian's work and are not rebuilt: the ww
// options are dropped, and History parts answer the stored rows of their tags and time range.
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;

namespace ElleLix.HistClient.Database
{
    internal class aaQueryEvaluator
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        private static readonly Regex s_orderBy = new Regex(@"\G\bORDER\s+BY\b", Options);
        private static readonly Regex s_from = new Regex(@"\G\bFROM\b", Options);

        private DataSet m_data;

        public aaQueryEvaluator(DataSet data)
        {
            m_data = data;
        }

        public DataView Execute(string sql)
        {
            sql = Prepare(sql);

            // A cursor declared, fetched from and dropped in one batch answers the fetched name.
            Match declared = Regex.Match(sql, @"CURSOR .* FOR (.*) OPEN \w+\s+FETCH ABSOLUTE (\d+)", Options);
            if (declared.Success)
            {
                DataTable name = new DataTable("Result");
                name.Columns.Add("t1", typeof(string));
                DataView row = Fetch(declared.Groups[1].Value, int.Parse(declared.Groups[2].Value));
                name.Rows.Add(row.Count > 0 ? row[0][0] : DBNull.Value);
                return name.DefaultView;
            }

            List<string> parts = Split(sql, @"\bUNION(\s+ALL)?\b");
            DataTable result = null;
            int width = Split(SelectList(parts[0]), ",").Count;
            foreach (string part in parts)
            {
                if (Split(SelectList(part), ",").Count != width)
                {
                    throw new InvalidOperationException("All queries combined using a UNION, INTERSECT or EXCEPT operator " +
                        "must have an equal number of expressions in their target lists.");
                }
                DataTable table = Evaluate(part);
                if (result == null)
                {
                    result = table;
                }
                else
                {
                    result.Merge(table, false, MissingSchemaAction.Add);
                }
            }

            // The ORDER BY after the last part orders the whole union.
            string order = Translate(Clause(parts[parts.Count - 1], @"\bORDER\s+BY\b", true), null);
            if (parts.Count > 1 && order.Trim().Length > 0)
            {
                result.DefaultView.Sort = order;
                result = result.DefaultView.ToTable();
            }
            return result.DefaultView;
        }

        /// <summary>
        /// The row at a cursor's absolute position, counted from 1: a view of one row, or of none
        /// past the end.
        /// </summary>
        public DataView Fetch(string cursorSql, int position)
        {
            DataTable rows = Execute(cursorSql).Table;
            DataTable row = rows.Clone();
            if (position >= 1 && position <= rows.Rows.Count)
            {
                row.ImportRow(rows.Rows[position - 1]);
            }
            return row.DefaultView;
        }

        private DataTable Evaluate(string sql)
        {
            string masked = Mask(sql);
            Match from = Regex.Match(masked, @"\bFROM\s+(\w+)", Options);
            string tableName = from.Groups[1].Value == "AnalogTag" ? "Tag" : from.Groups[1].Value;
            DataTable source = from.Success ? m_data.Tables[tableName] : null;
            if (source == null)
            {
                throw new InvalidOperationException("Invalid object name '" + tableName + "'.");
            }
            Match replicated = Regex.Match(masked, @"\bSource(Tag|Server)\b", Options);
            if (replicated.Success && !Regex.IsMatch(masked, @"\bJOIN\s+ReplicationTag\b", Options))
            {
                throw new InvalidOperationException("Invalid column name '" + replicated.Value + "'.");
            }

            DataRow[] rows = source.Select(Filter(Clause(sql, @"\bWHERE\b", false), source),
                Translate(Clause(sql, @"\bORDER\s+BY\b", true), source));

            string selectList = SelectList(sql);
            Match count = Regex.Match(selectList, @"^\s*(\w+)\s*=\s*COUNT\(", Options);
            if (count.Success)
            {
                DataTable counted = new DataTable("Result");
                counted.Columns.Add(count.Groups[1].Value, typeof(int));
                counted.Rows.Add(rows.Length);
                return counted;
            }

            Match top = Regex.Match(masked, @"\bTOP\s+(\d+)", Options);
            int limit = top.Success ? Math.Min(int.Parse(top.Groups[1].Value), rows.Length) : rows.Length;
            return Project(Regex.Replace(selectList, @"^\s*(DISTINCT\s+)?(TOP\s+\d+\s+)?", "", Options), source, rows, limit);
        }

        /// <summary>
        /// Copies the columns the select list names. An item "name=NULL" or "name=number" gives
        /// that constant, and "name=Dateadd(mi, n, column)" shifts the stored time by n minutes.
        /// </summary>
        private static DataTable Project(string selectList, DataTable source, DataRow[] rows, int limit)
        {
            DataTable result = new DataTable("Result");
            List<object[]> columns = new List<object[]>();
            foreach (string item in Split(selectList, ","))
            {
                Match alias = Regex.Match(item, @"^\s*(\w+)\s*=\s*(.*?)\s*$", Options);
                Match asName = Regex.Match(item, @"\s+as\s+(\w+)\s*$", Options);
                string name = alias.Success ? alias.Groups[1].Value :
                    (asName.Success ? asName.Groups[1].Value : Regex.Match(item, @"(\w+|\*)\s*$").Groups[1].Value);
                string expression = alias.Success ? alias.Groups[2].Value : item.Trim();
                if (name == "*")
                {
                    foreach (DataColumn column in source.Columns)
                    {
                        result.Columns.Add(column.ColumnName, column.DataType);
                        columns.Add(new object[] { column, null, 0 });
                    }
                    continue;
                }

                DataColumn stored = source.Columns[name];
                object constant = null;
                if (expression.Equals("NULL", StringComparison.OrdinalIgnoreCase))
                {
                    constant = DBNull.Value;
                }
                else if (Regex.IsMatch(expression, @"^-?\d+$"))
                {
                    constant = int.Parse(expression);
                }
                else if (stored == null || result.Columns.Contains(name))
                {
                    continue;
                }

                Type type = stored != null ? stored.DataType : (constant is int ? typeof(int) : typeof(object));
                if (constant is int)
                {
                    constant = Convert.ChangeType(constant, type);
                }
                Match dateadd = Regex.Match(expression, @"^Dateadd\(mi,\s*(-?\d+),", Options);
                result.Columns.Add(name, type);
                columns.Add(new object[] { stored, constant, dateadd.Success ? int.Parse(dateadd.Groups[1].Value) : 0 });
            }

            for (int i = 0; i < limit; i++)
            {
                object[] values = new object[columns.Count];
                for (int c = 0; c < columns.Count; c++)
                {
                    object value = columns[c][1] ?? rows[i][(DataColumn)columns[c][0]];
                    int shift = (int)columns[c][2];
                    values[c] = shift != 0 && value is DateTime ? ((DateTime)value).AddMinutes(shift) : value;
                }
                result.Rows.Add(values);
            }
            return result;
        }

        /// <summary>
        /// The WHERE as a DataTable filter. The ww options and the value-state condition are the
        /// historian's retrieval settings and are dropped; the tags that a wwExpression names are
        /// read besides those of the TagName list.
        /// </summary>
        private static string Filter(string where, DataTable source)
        {
            List<string> kept = new List<string>();
            string expressionTags = null;
            foreach (string term in Split(where, @"\bAND\b"))
            {
                string condition = term.Trim();
                Match expression = Regex.Match(condition, @"^wwExpression\s*=\s*'(.*)'$", Options);
                if (expression.Success)
                {
                    List<string> names = new List<string>();
                    foreach (string part in expression.Groups[1].Value.Replace("''", "'").Split(';'))
                    {
                        Match tag = Regex.Match(part, @"\[([^\]]+)\]");
                        if (tag.Success)
                        {
                            names.Add("'" + tag.Groups[1].Value.Replace("'", "''") + "'");
                        }
                    }
                    expressionTags = Translate("TagName IN (" + string.Join(",", names) + ")", source);
                }
                else if (condition.Length > 0 && !Regex.IsMatch(condition, @"^(ww|vValue)", Options))
                {
                    kept.Add(Translate(condition, source));
                }
            }

            if (expressionTags != null)
            {
                int tagList = kept.FindIndex(k => Regex.IsMatch(k, @"^aaN IN\b"));
                if (tagList >= 0)
                {
                    kept[tagList] = "(" + kept[tagList] + " OR " + expressionTags + ")";
                }
                else
                {
                    kept.Add(expressionTags);
                }
            }
            return string.Join(" AND ", kept);
        }

        /// <summary>
        /// Turns SQL text into DataTable expression text: table prefixes go, '!=' becomes '&lt;&gt;',
        /// date literals become #...#, and a history table's DateTime and TagName stand for its
        /// result columns aaT and aaN.
        /// </summary>
        private static string Translate(string text, DataTable source)
        {
            return Regex.Replace(text, @"('(?:[^']|'')*')|([^']+)", delegate (Match m)
            {
                if (m.Groups[1].Success)
                {
                    return Regex.Replace(m.Value, @"^'(\d{4})(\d\d)(\d\d) (\d\d:\d\d:\d\d\.\d{3})'$", "#$1-$2-$3 $4#");
                }
                string plain = Regex.Replace(m.Value, @"(?:dbo\.)?#?\b[A-Za-z_]\w*\.(?=[A-Za-z_])", "").Replace("!=", "<>");
                if (source != null && !source.Columns.Contains("DateTime") && source.Columns.Contains("aaT"))
                {
                    plain = Regex.Replace(Regex.Replace(plain, @"\bDateTime\b", "aaT"), @"\bTagName\b", "aaN");
                }
                return plain;
            });
        }

        /// <summary>
        /// The two computed columns stand for the stored Address and HierarchicalName, and N''
        /// literals are plain literals here.
        /// </summary>
        private static string Prepare(string sql)
        {
            sql = Regex.Replace(sql, @"isnull\(rtrim\('\\\\' \+ IOServer\.ComputerName.*?Tag\.ItemName\),''\)", "Address", Options);
            sql = Regex.Replace(sql, @"ISNULL\(dbo\.#?aaAttributeData\.HierarchicalAttributeName,Tag\.TagName \)", "HierarchicalName", Options);
            return Regex.Replace(sql, @"(?<![\w'])N'", "'");
        }

        /// <summary>
        /// The text after the first (or last) match of the keyword, up to the end of its level of
        /// parentheses, or up to an ORDER BY at that level. "" when the keyword is not there.
        /// </summary>
        private static string Clause(string sql, string keyword, bool last)
        {
            string masked = Mask(sql);
            MatchCollection matches = Regex.Matches(masked, keyword, Options);
            if (matches.Count == 0)
            {
                return "";
            }
            Match m = matches[last ? matches.Count - 1 : 0];
            int depth = 0;
            int end = m.Index + m.Length;
            for (; end < sql.Length; end++)
            {
                if (masked[end] == '(')
                {
                    depth++;
                }
                else if (masked[end] == ')' && --depth < 0)
                {
                    break;
                }
                else if (depth == 0 && s_orderBy.Match(masked, end).Success)
                {
                    break;
                }
            }
            return sql.Substring(m.Index + m.Length, end - m.Index - m.Length);
        }

        /// <summary>
        /// The select list of the outer SELECT: the text up to its own FROM.
        /// </summary>
        private static string SelectList(string sql)
        {
            string masked = Mask(sql);
            Match select = Regex.Match(masked, @"\bSELECT\b", Options);
            int depth = 0;
            for (int i = select.Index + select.Length; i < sql.Length; i++)
            {
                depth += masked[i] == '(' ? 1 : (masked[i] == ')' ? -1 : 0);
                if (depth == 0 && s_from.Match(masked, i).Success)
                {
                    return sql.Substring(select.Index + select.Length, i - select.Index - select.Length);
                }
            }
            return sql.Substring(select.Index + select.Length);
        }

        /// <summary>
        /// Splits at each separator that stands outside quotes and parentheses.
        /// </summary>
        private static List<string> Split(string sql, string separator)
        {
            string masked = Mask(sql);
            Regex at = new Regex(@"\G(?:" + separator + ")", Options);
            List<string> parts = new List<string>();
            int depth = 0;
            int start = 0;
            for (int i = 0; i < sql.Length; i++)
            {
                depth += masked[i] == '(' ? 1 : (masked[i] == ')' ? -1 : 0);
                Match m = depth == 0 ? at.Match(masked, i) : Match.Empty;
                if (m.Success && m.Length > 0)
                {
                    parts.Add(sql.Substring(start, i - start));
                    start = i + m.Length;
                    i = start - 1;
                }
            }
            parts.Add(sql.Substring(start));
            return parts;
        }

        /// <summary>
        /// The text with the inside of every quoted literal blanked, so that keywords and
        /// parentheses are found only in the SQL itself.
        /// </summary>
        private static string Mask(string sql)
        {
            char[] masked = sql.ToCharArray();
            bool quoted = false;
            for (int i = 0; i < masked.Length; i++)
            {
                if (masked[i] == '\'')
                {
                    quoted = !quoted;
                }
                else if (quoted)
                {
                    masked[i] = '_';
                }
            }
            return new string(masked);
        }
    }
}
