using System;
using System.Text;
using System.Collections;
using System.Globalization;

namespace ElleLix.HistClient.Util
{
  /// <summary>
  /// Builds SQL queries.
  /// </summary>
  public class aaQueryBuilder
  {
    /// <summary>
    /// Creates a new query builder.
    /// </summary>
    public aaQueryBuilder()
    {
      // All lists exist from construction, so ProduceSQLText can walk them without null checks.
      // m_ins stays null until SetIns or SetInsAddQuotes.
      this.m_sb = new StringBuilder();
      this.m_columns = new ArrayList();
      this.m_tables = new ArrayList();
      this.m_joinedTables = new ArrayList();
      this.m_joins = new ArrayList();
      this.m_where = new ArrayList();
      this.m_groupBy = new ArrayList();
      this.m_orderBy = new ArrayList();
      this.m_leadingLines = new ArrayList();
      this.m_trailingLines = new ArrayList();
      this.m_trailingPhantomLines = new ArrayList();
      this.m_linesAfterSelect = new ArrayList();
      m_iRowLimit = 0;
    }

    private StringBuilder m_sb;
    private string m_openQuery;

    private ArrayList m_columns;
    private ArrayList m_tables;
    private ArrayList m_joinedTables;
    private ArrayList m_joins;
    private ArrayList m_where;
    private string m_inColumn;
    private ArrayList m_groupBy;
    private ArrayList m_orderBy;
    private bool m_bDescending;
    private bool m_bNonDefaultOrder;
    private ICollection m_ins;

    private ArrayList m_leadingLines;
    private ArrayList m_trailingLines;
    private ArrayList m_trailingPhantomLines;

    private ArrayList m_linesAfterSelect;

    private bool m_bDistinct;

    private int m_iRowLimit;

    /// <summary>
    /// The openquery execution string to be generated.  If this is
    /// null (default), no openquery is generated.
    /// </summary>
    public string OpenQuery
    {
      get { return m_openQuery; }
      set { m_openQuery = value; }
    }

    /// <summary>
    /// Returns true if the distinct directive is in use.
    /// </summary>
    public bool Distinct
    {
      get { return m_bDistinct; }
      set { m_bDistinct = value; }
    }

    /// <summary>
    /// Gets and sets the TOP variable for a SELECT statement, so that
    /// only a limited number of rows will be returned.
    /// </summary>
    public int RowLimit
    {
      get { return m_iRowLimit; }
      set
      {
        // Negative limits are ignored and the previous value is kept. A limit of 0 means no TOP
        // clause.
        if (value >= 0)
        {
          m_iRowLimit = value;
        }
      }
    }

    /// <summary>
    /// The array of columns to be included in the final query.
    /// </summary>
    public ArrayList Columns
    {
      get { return m_columns; }
    }

    /// <summary>
    /// The array of joins to include in the final query.
    /// </summary>
    public ArrayList Joins
    {
      get { return m_joins; }
    }

    const string s_eol = "\r\n";

    /// <summary>
    /// Produces the SQL query based on the contents of this builder, including JOIN clauses.
    /// </summary>
    /// <param name="excludeLinesAfterSelect">
    /// When true, excludes lines added with the "AfterSelect" method from the
    /// query text produced.
    /// </param>
    /// <returns>The SQL query text.</returns>
    public string ProduceSQLText(bool excludeLinesAfterSelect)
    {
      // Each call writes the whole query anew.
      this.m_sb.Length = 0;
      // The OPENQUERY text below is wrapped in double quotes, which SQL Server reads as a string
      // literal only while QUOTED_IDENTIFIER is off.
      if (m_openQuery != null)
      {
        this.m_sb.Append("SET QUOTED_IDENTIFIER OFF").Append(s_eol);
      }
      foreach (string leadingLine in m_leadingLines)
      {
        this.m_sb.Append(leadingLine).Append(s_eol);
      }

      StringBuilder selectClause = new StringBuilder("SELECT ");
      if (this.m_bDistinct)
      {
        selectClause.Append("DISTINCT ");
      }

      // Limit the number of rows returned by the SELECT statement.
      if (RowLimit > 0)
      {
        // TOP is left out whenever trailing phantom lines exist, even with a row limit set.
        if (m_trailingPhantomLines.Count <= 0)
        {
            string sTopClause = "TOP " + RowLimit.ToString(CultureInfo.InvariantCulture) + " ";
            selectClause.Append(sTopClause);
        }
      }

      // With columns, the list ends with a line break. With none, "SELECT *" is followed directly
      // by the FROM clause.
      if (this.m_columns.Count > 0)
      {
        this.AppendList(selectClause.ToString(), this.m_columns);
        this.m_sb.Append(s_eol);
      }
      else
      {
        this.m_sb
          .Append(selectClause)
          .Append('*');
      }

      // Nothing is written when no table was added, so without tables or OPENQUERY the query has
      // no FROM clause.
      AppendList(" FROM ", m_tables);

      if (this.m_openQuery != null)
      {
        // OPENQUERY becomes one more source after the listed tables, or the only source.
        if (m_tables.Count > 0)
          this.m_sb.Append(", ");
        else
          this.m_sb.Append(" FROM ");

        this.m_sb.Append("OPENQUERY(INSQL, \"")
          .Append(this.m_openQuery).Append("\")");
      }

      foreach (string j in m_joins)
      {
        this.m_sb.Append(s_eol).Append(j);
      }

      // iCount counts the predicates written, so WHERE appears once and AND joins the rest.
      // Example: IN on TagName with 'A','B' plus "Value > 1" gives " WHERE TagName IN ('A', 'B')"
      // then " AND Value > 1".
      int iCount = 0;
      // An empty IN list writes no IN clause at all, so it filters nothing.
      if ((this.m_ins != null) && (this.m_ins.Count > 0))
      {
        iCount++;
        this.m_sb.Append(s_eol);
        this.AppendList(" WHERE " + this.m_inColumn + " IN (", m_ins);
        this.m_sb.Append(")");
      }

      if (this.m_where.Count > 0)
      {
        if (iCount == 0)
        {
          this.m_sb.Append(s_eol).Append(" WHERE ");
        }

        foreach (string w in m_where)
        {
          if (++iCount > 1)
          {
            this.m_sb.Append(s_eol).Append(" AND ");
          }
          this.m_sb.Append(w);
        }
      }

      // Phantom lines follow the last predicate with no line break or separator, so each must
      // carry its own leading space.
      foreach (string trailingPhantomLine in m_trailingPhantomLines)
      {
        this.m_sb.Append(trailingPhantomLine);
      }

      if (this.m_groupBy.Count > 0)
      {
        this.m_sb.Append(s_eol);
        this.AppendList("GROUP BY ", m_groupBy);
      }

      if (this.m_orderBy.Count > 0)
      {
        this.m_sb.Append(s_eol);
        // The suffix goes on every ORDER BY column, e.g. "ORDER BY DateTime DESC, TagName DESC".
        // With the default order, no ASC or DESC is written.
        this.AppendListWithSuffix(
          "ORDER BY ",
          m_orderBy,
          this.m_bNonDefaultOrder ? (this.m_bDescending ? " DESC" : " ASC") : "");
      }

      foreach (string trailingLine in m_trailingLines)
      {
        this.m_sb.Append(s_eol).Append(trailingLine);
      }

      if (!excludeLinesAfterSelect)
      {
        foreach (string lineAfterSelect in m_linesAfterSelect)
        {
          this.m_sb.Append(s_eol).Append(lineAfterSelect);
        }
      }

      return this.m_sb.ToString();
    }

    /// <summary>
    /// Adds a line before the SELECT clause.
    /// </summary>
    public aaQueryBuilder LeadingLine(string line)
    {
      this.m_leadingLines.Add(line);
      return this;
    }

    /// <summary>
    /// Adds a line after the query.
    /// </summary>
    public aaQueryBuilder TrailingLine(string line)
    {
      // Prevents empty lines from being added to the query, which causes errors
      if (line != null && line.Trim().Length > 0)
        this.m_trailingLines.Add(line);
      return this;
    }

    ///<summary>
    /// Allows insertion of statements after the WHERE clause condition
    /// </summary>
    /// <param name="line"></param>
    /// <returns></returns>
    public aaQueryBuilder TrailingPhantomLine(string line)
    {
      if (line != null && line.Trim().Length > 0)
        this.m_trailingPhantomLines.Add(line);
      return this;
    }
    
    /// <summary>
    /// Adds a line that is appended at the end of the query unless
    /// excluded when producing the SQL text.
    /// </summary>
    public aaQueryBuilder AfterSelect(string line)
    {
      if (line != null && line.Trim().Length > 0)
        this.m_linesAfterSelect.Add(line);
      return this;
    }

    /// <summary>
    /// Adds a table to the query.
    /// </summary>
    public aaQueryBuilder AddTable(string name)
    {
      // Tables already joined are skipped too, so a joined table is not also listed in FROM.
      if (!IsTable(name))
        this.m_tables.Add(name);
      return this;
    }

    /// <summary>
    /// Determines whether the specified table has already been added to
    /// the query.
    /// </summary>
    public bool IsTable(string name)
    {
      return this.m_tables.Contains(name) || this.m_joinedTables.Contains(name);
    }

    /// <summary>
    /// Removes a table from the query.
    /// </summary>
    public aaQueryBuilder RemoveTable(string name)
    {
      // Only FROM tables are removed. A joined table keeps its JOIN.
      if (IsTable(name))
        this.m_tables.Remove(name);
      return this;
    }

    /// <summary>
    /// Implements the work needed to join a single table.
    /// </summary>
    /// <param name="table">A string containing the table being joined</param>
    /// <param name="predicate"></param>
    /// <param name="joinType">A string containing the desired join type, e.g. "Inner Join", "Left Join", etc</param>
    /// <returns>The query builder for easy method invocation chaining.</returns>
    private aaQueryBuilder AddJoin(string table, string predicate, string joinType)
    {
      // Recording the table keeps AddTable from listing it in FROM again.
      m_joinedTables.Add(table);
      m_joins.Add(joinType + " JOIN " + table + " ON " + predicate);
      return this;
    }

    /// <summary>
    /// Inner-joins the specified table to the specified other table.
    /// </summary>
    public aaQueryBuilder AddInnerJoin(string table, string predicate)
    {
      return this.AddJoin(table, predicate, "INNER");
    }

    /// <summary>
    /// Left-joins the specified table to the specified other table.
    /// </summary>
    public aaQueryBuilder AddLeftJoin(string table, string predicate)
    {
      return this.AddJoin(table, predicate, "LEFT");
    }

    /// <summary>
    /// Adds a column in no-alias case.
    /// </summary>
    public aaQueryBuilder AddColumn(string name)
    {
      m_columns.Add(name);
      return this;
    }

    /// <summary>
    /// Adds a collection of columns in no-alias case.
    /// </summary>
    public aaQueryBuilder AddColumn(ICollection columns)
    {
      m_columns.AddRange(columns);

      return this;
    }

    /// <summary>
    /// Adds a column conditionally.
    /// </summary>
    public aaQueryBuilder AddColumn(bool column, string name)
    {
      if (column)
        m_columns.Add(name);
      return this;
    }

    /// <summary>
    /// Adds a column name in a named case.
    /// </summary>
    public aaQueryBuilder AddColumn(string alias, string column)
    {
      if (alias == null)
        throw new ArgumentNullException("alias");
      if (column == null)
        throw new ArgumentNullException("column");
      // This query builder is sometimes used to form temp table queries,
      // where the alias and the column are the same.
      if (alias.Equals(column))
      {
        return this.AddColumn(column);
      }
      // Uses the "alias = expression" form. An alias equal to the column is written once, without
      // that form.
      return AddColumn(alias + " = " + column);
    }

    /// <summary>
    /// Adds a column name in a named case conditionally.
    /// </summary>
    public aaQueryBuilder AddColumn(bool addcolumn, string alias, string column)
    {
      // The null checks run even when the column is not added.
      if (alias == null)
        throw new ArgumentNullException("alias");
      if (column == null)
        throw new ArgumentNullException("column");
      if (addcolumn)
      {
        if (alias.Equals(column))
        {
          return this.AddColumn(column);
        }
        return AddColumn(alias + " = " + column);
      }

      return this;
    }

    /// <summary>
    /// Adds a table column name in a named case.
    /// </summary>
    public aaQueryBuilder AddColumn(string alias, string table, string column)
    {
      this.AddTable(table);
      // Example: AddColumn("Val", "History", "Value") gives "Val = History.Value" and adds History
      // to FROM.
      return AddColumn(alias, table + '.' + column);
    }

    /// <summary>
    /// Adds a table column name in a named case conditionally.
    /// </summary>
    public aaQueryBuilder AddColumn(bool column, string alias, string table, string columnName)
    {
      if (column)
      {
        // The table joins FROM only when the column is actually added.
        this.AddTable(table);
        return AddColumn(alias, table + '.' + columnName);
      }

      return this;
    }

    #region And methods
    /// <summary>
    /// This method is supplied an arbitrary expression for AND'ing.
    /// </summary>
    public aaQueryBuilder And(string predicate)
    {
      m_where.Add(predicate);
      return this;
    }

    /// <summary>
    /// Used to construct and add a string comparison to the WHERE
    /// clause.
    /// </summary>
    public aaQueryBuilder And(string column, string op, string argument)
    {
      // The argument is quoted and escaped through SingleQuote. Column and op are written as
      // given.
      return this.And(column + ' ' + op + ' ' + SingleQuote(argument));
    }

    /// <summary>
    /// Used to construct and add a number comparison to the WHERE
    /// clause.
    /// </summary>
    public aaQueryBuilder And(string column, string op, int argument)
    {
      return this.And(column + ' ' + op + ' ' + argument);
    }

    /// <summary>
    /// Used to construct and add a number comparison to the WHERE
    /// clause.
    /// </summary>
    public aaQueryBuilder And(string column, string op, double argument)
    {
      // Invariant culture keeps '.' as the decimal separator, so 1.5 is written as 1.5 and not 1,5
      // under other locales.
      return this.And(column + ' ' + op + ' ' + argument.ToString(CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// Used to construct and add a string comparison to the WHERE
    /// clause.
    /// </summary>
    public aaQueryBuilder AndEq(string column, string argument)
    {
      return this.And(column, "=", argument);
    }

    /// <summary>
    /// Used to construct and add a number comparison to the WHERE
    /// clause.
    /// </summary>
    public aaQueryBuilder AndEq(string column, int argument)
    {
      return this.And(column, "=", argument);
    }

    /// <summary>
    /// Used to construct and add a number comparison to the WHERE
    /// clause.
    /// </summary>
    public aaQueryBuilder AndEq(string column, double argument)
    {
      return this.And(column, "=", argument);
    }

    /// <summary>
    /// Used to construct and add a SQL LIKE comparison to the WHERE
    /// clause.
    /// </summary>
    public aaQueryBuilder AndLike(string column, string argument)
    {
      if (argument != null)
      {
        // Null or blank patterns add no predicate. LIKE wildcards in the argument are kept as
        // written.
        argument = argument.Trim();
        if (argument.Length > 0)
        {
          return this.And(column, "LIKE", argument);
        }
      }

      return this;
    }

    /// <summary>
    /// Sets the column and the list of values used for an IN clause.
    /// </summary>
    /// <param name="column">A string containing the name of the column</param>
    /// <param name="list">A list</param>
    public aaQueryBuilder SetIns(string column, ICollection list)
    {
      // The values are written as given, so strings must already be quoted. A later SetIns or
      // SetInsAddQuotes replaces this list.
      this.m_inColumn = column;
      this.m_ins = list;
      return this;
    }

    public aaQueryBuilder SetInsAddQuotes(string column, ICollection list)
    {
      if (column == null)
        throw new ArgumentNullException("column");

      if (list == null)
        throw new ArgumentNullException("list");

      this.m_inColumn = column;
      ArrayList s = new ArrayList(list.Count);
      // Each item must be a string, or the cast in foreach throws InvalidCastException.
      foreach (string item in list)
      {
        s.Add(SingleQuote(item));
      }
      this.m_ins = s;
      return this;
    }
    #endregion

    /// <summary>
    /// Specifies that this query will be grouped by the specified column.
    /// </summary>
    public aaQueryBuilder AddGroupBy(string column)
    {
      m_groupBy.Add(column);
      return this;
    }

    /// <summary>
    /// Specifies that this query should be ordered by the specified column.
    /// </summary>
    public aaQueryBuilder AddOrderBy(string column)
    {
      m_orderBy.Add(column);
      return this;
    }

    /// <summary>
    /// Specifies that this query should be ordered by the specified list of
    /// columns.
    /// </summary>
    public aaQueryBuilder AddOrderBy(ICollection columns)
    {
      m_orderBy.AddRange(columns);
      return this;
    }

    /// <summary>
    /// Sets the sort direction for an order-by clause.
    /// </summary>
    /// <param name="nonDefaultOrder">true means not to use the default ordering, that is,
    /// to explicitly specify ASC or DESC.</param>
    /// <param name="descending">true for descending, false for ascending</param>
    /// <returns>The query builder object to include with other statements.</returns>
    public aaQueryBuilder SetOrder(bool nonDefaultOrder, bool descending)
    {
      m_bNonDefaultOrder = nonDefaultOrder;
      m_bDescending = descending;
      return this;
    }

    #region Private methods

    /// <summary>
    /// Joins a list into a string.
    /// </summary>
    /// <param name="clauseName">A string containing the name of the clause being appended</param>
    /// <param name="list">A string collection containing the names of the
    ///   database objects being joined</param>
    private void AppendList(string clauseName, ICollection list)
    {
      int iCount = 0;

      // The clause name is written only before the first entry, so an empty list writes nothing.
      foreach (string entry in list)
      {
        if (++iCount > 1)
        {
          this.m_sb.Append(", ");
        }
        else
        {
          this.m_sb.Append(clauseName);
        }
        this.m_sb.Append(entry);
      }
    }

    /// <summary>
    /// Joins a list into a string with a generic suffix on each term.
    /// </summary>
    /// <param name="clauseName">A string containing the name of the clause being appended</param>
    /// <param name="list">A string collection containing the names of the
    ///   database objects being joined</param>
    /// <param name="suffix">A string to append to each name</param>
    private void AppendListWithSuffix(string clauseName, ICollection list, string suffix)
    {
      int iCount = 0;

      foreach (string entry in list)
      {
        if (++iCount > 1)
        {
          this.m_sb.Append(", ");
        }
        else
        {
          this.m_sb.Append(clauseName);
        }
        this.m_sb.Append(entry).Append(suffix);
      }
    }

    #endregion

    #region Static methods

    /// <summary>
    /// Surrounds the given string with single quotes.
    /// </summary>
    /// <param name="source">The string to be enclosed with quotes.</param>
    public static string SingleQuote(string source)
    {
      // The N prefix is added only when a character is above 127. Example: O'Neil becomes
      // 'O''Neil', and Tänk becomes N'Tänk'.
      if (ContainsUnicodeCharacters(source))
        return NSingleQuote(source);
      else
        return PlainSingleQuote(source);
    }

    /// <summary>
    /// Surrounds the given unicode string with single quotes and prepends a leading N,
    /// so that SQL Server treats it as a Unicode literal, also in remote queries.
    /// </summary>
    /// <param name="source">The unicode string to be enclosed with quotes.</param>
    public static string NSingleQuote(string source)
    {
      return 'N' + PlainSingleQuote(source);
    }

    /// <summary>
    /// Surrounds the given string with plain single quotes.
    /// </summary>
    /// <param name="source">The string to be enclosed with plain quotes.</param>
    public static string PlainSingleQuote(string source)
    {
      if (source == null)
        throw new ArgumentNullException("source");

      // embedded single quotes are doubled
      return '\'' + source.Replace("'", "''") + '\'';
    }

    /// <summary>
    /// Removes single quotes from the provided source.
    /// </summary>
    /// <param name="source"> the string from which the quotes are to be removed</param>
    /// <returns>The string with single quotes removed. The source remains unchanged.</returns>
    public static string RemoveSingleQuote(string source)
    {
      // The prefix check ignores case, so n'...' is also unwrapped, and doubled quotes inside
      // become single ones, e.g. N'O''Neil' gives O'Neil. A string not ending in a quote comes
      // back unchanged.
      if (source == null)
        throw new ArgumentNullException("source");


      // a simple string enclosed in single quotes
      if (source.EndsWith("'", StringComparison.OrdinalIgnoreCase))
      {
        // a unicode string enclosed in single quotes (N prepended)
        if (source.Length > 2 && source.StartsWith("N'", StringComparison.OrdinalIgnoreCase))
          return source.Substring(2, source.Length - 3).Replace("''", "'");

        // remove the enclosing single quotes
        if (source.Length > 1 && source.StartsWith("'", StringComparison.OrdinalIgnoreCase))
          return source.Substring(1, source.Length - 2).Replace("''", "'");

      }

      return source;
    }

    /// <summary>
    /// Check if the given string contains any Unicode characters.
    /// </summary>
    /// <param name="s">The string to be searched for Unicode.</param>
    /// <returns>True | False</returns>
    private static bool ContainsUnicodeCharacters(string s)
    {
      try
      {
        // A null string throws here and is reported as Unicode, so SingleQuote(null) ends in the
        // ArgumentNullException from PlainSingleQuote.
        foreach (char c in s)
        {
          if (c > 127)
            return true;
        }
      }
      catch (Exception)
      {
        return true;
      }
      return false;
    }
    #endregion

    /// <summary>
    /// Used to add a SQL IN (v0,v1,v2) expression to the WHERE claus.
    /// </summary>
    /// <param name="column"></param>
    /// <param name="list"></param>
    /// <returns></returns>
    public aaQueryBuilder AndIn(string column, string[] list)
    {
      if (String.IsNullOrEmpty(column))
        throw new ArgumentNullException("column");

      // An empty array is rejected as well as a null one.
      if (list == null || list.Length < 1)
        throw new ArgumentNullException("list");

      // create the content
      string[] escaped = new string[list.Length];
      for (int i = 0; i < list.Length; i++)
      {
        // Quotes are doubled, but no N prefix is added, unlike SingleQuote. Null entries become
        // empty strings in the join, e.g. {"A", null} gives TagName IN ('A','').
        escaped[i] = list[i] == null ? null : list[i].Replace("'", "''");
      }
      string toBeAdded = string.Join("','", escaped);
      toBeAdded = column + " IN ('" + toBeAdded + "')";
      return this.And(toBeAdded);
    }

    internal aaQueryBuilder EquateTableColumns(string leftSide, string rightSide)
    {
        // Either side being null or empty throws ArgumentNullException.
        if (String.IsNullOrEmpty(leftSide) || String.IsNullOrEmpty(rightSide))
            throw new ArgumentNullException("JoinUsingColumn");

        return this.And(leftSide + "=" + rightSide);
    }

    // Given two table names and their column names, equate the tables by columns.
    public aaQueryBuilder EquateTableColumns(string leftTable, string leftColumn, string rightTable, string rightColumn)
    {
        // Both tables go into FROM and the join is written as a WHERE predicate, e.g.
        // "A.Id=B.AId".
        this.AddTable(leftTable);
        this.AddTable(rightTable);

        return this.EquateTableColumns(leftTable + '.' + leftColumn, rightTable + '.' + rightColumn);
    }
  }
}
