/*
 * Checks the SQL text that aaQueryBuilder produces from chained calls: aliased columns, tables,
 * left joins, IN lists, comparisons and LIKE, ordering, row limits, OPENQUERY wrapping, grouping
 * and trailing lines. Each test compares ProduceSQLText output exactly, including CRLF breaks and
 * the single leading space before FROM, WHERE and AND, so any change to the builder's whitespace
 * breaks them. The static helpers for adding and stripping quotes are checked too, along with
 * which arguments are rejected with ArgumentNullException.
 */
using System;
using System.Collections;
using ElleLix.HistClient.Util;
using Xunit;

public class QueryBuilderTests
{
    [Fact]
    public void ProducesColumnsJoinInOtherPredicatesOrderAndRowLimit()
    {
        aaQueryBuilder q = new aaQueryBuilder();
        // The three-argument AddColumn yields alias = table.column and its table becomes the FROM
        // table; SetInsAddQuotes doubles the quote in O'B; AndLike trims its pattern and drops a
        // whitespace-only one, so no Unit predicate appears; SetOrder(true, true) gives DESC.
        q.AddColumn("Val", "History", "Value").AddColumn("TagName")
            .AddLeftJoin("Tag", "Tag.TagName=History.TagName")
            .SetInsAddQuotes("TagName", new[] { "A", "O'B" })
            .And("Value", ">", 1.5)
            .AndLike("Description", "  Re% ")
            .AndLike("Unit", "   ")
            .AddOrderBy("DateTime")
            .SetOrder(true, true);
        // A negative RowLimit after 10 leaves TOP 10 in the text, and adding Tag as a table once
        // it is joined adds nothing to FROM.
        q.RowLimit = 10;
        q.RowLimit = -1;
        q.AddTable("Tag");

        Assert.Equal("SELECT TOP 10 Val = History.Value, TagName\r\n FROM History\r\nLEFT JOIN Tag ON Tag.TagName=History.TagName" +
            "\r\n WHERE TagName IN ('A', 'O''B')\r\n AND Value > 1.5\r\n AND Description LIKE 'Re%'\r\nORDER BY DateTime DESC",
            q.ProduceSQLText(false));
    }

    [Fact]
    public void OpenQueryGroupByPhantomAndTrailingLines()
    {
        // With OpenQuery set, the inner text is wrapped in OPENQUERY(INSQL, "...") after SET
        // QUOTED_IDENTIFIER OFF, and DISTINCT appears while RowLimit 5 produces no TOP clause.
        aaQueryBuilder q = new aaQueryBuilder { OpenQuery = "SELECT * FROM Live", Distinct = true, RowLimit = 5 };
        // The phantom trailing text is appended to the WHERE line itself, a whitespace-only
        // TrailingLine adds nothing, and AfterSelect text comes last; ProduceSQLText(true) leaves
        // that AfterSelect line out.
        q.AndEq("Quality", 0).TrailingPhantomLine(" OPTION (FAST 1)").AddGroupBy("TagName").AddOrderBy("TagName")
            .TrailingLine("  ").AfterSelect("DROP TABLE #t");

        Assert.Equal("SET QUOTED_IDENTIFIER OFF\r\nSELECT DISTINCT * FROM OPENQUERY(INSQL, \"SELECT * FROM Live\")" +
            "\r\n WHERE Quality = 0 OPTION (FAST 1)\r\nGROUP BY TagName\r\nORDER BY TagName\r\nDROP TABLE #t",
            q.ProduceSQLText(false));
        Assert.Equal("SET QUOTED_IDENTIFIER OFF\r\nSELECT DISTINCT * FROM OPENQUERY(INSQL, \"SELECT * FROM Live\")" +
            "\r\n WHERE Quality = 0 OPTION (FAST 1)\r\nGROUP BY TagName\r\nORDER BY TagName", q.ProduceSQLText(true));
    }

    [Fact]
    public void EmptyInListAndNullArguments()
    {
        aaQueryBuilder q = new aaQueryBuilder();
        // An empty IN list is dropped, and with nothing else set the query stays on one line as
        // SELECT * FROM Tag.
        q.AddTable("Tag").SetIns("TagName", new ArrayList());
        Assert.Equal("SELECT * FROM Tag", q.ProduceSQLText(false));

        // A null column, a null third AddColumn argument, a null quoted list, an empty AndIn array
        // and null passed to either quote helper each throw ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => q.AddColumn(null, "Value"));
        Assert.Throws<ArgumentNullException>(() => q.AddColumn(false, "Value", null));
        Assert.Throws<ArgumentNullException>(() => q.SetInsAddQuotes("TagName", null));
        Assert.Throws<ArgumentNullException>(() => q.AndIn("TagName", new string[0]));
        Assert.Throws<ArgumentNullException>(() => aaQueryBuilder.PlainSingleQuote(null));
        Assert.Throws<ArgumentNullException>(() => aaQueryBuilder.SingleQuote(null));
    }

    [Fact]
    public void InListsEquatedTablesAndQuoteRemoval()
    {
        aaQueryBuilder q = new aaQueryBuilder();
        // EquateTableColumns puts both tables in FROM and makes the join condition the first WHERE
        // predicate; AndIn writes its list without the space after commas that SetInsAddQuotes
        // uses and turns a null element into an empty string.
        q.AddColumn("Tag.TagName").EquateTableColumns("Tag", "TagName", "AnalogTag", "TagName").AndIn("Tag.TagName", new[] { "O'B", null });
        Assert.Equal("SELECT Tag.TagName\r\n FROM Tag, AnalogTag\r\n WHERE Tag.TagName=AnalogTag.TagName\r\n AND Tag.TagName IN ('O''B','')",
            q.ProduceSQLText(false));

        // RemoveSingleQuote strips an N prefix and the outer quotes and undoubles inner quotes;
        // text without quotes comes back unchanged.
        Assert.Equal("O'Neil", aaQueryBuilder.RemoveSingleQuote("N'O''Neil'"));
        Assert.Equal("plain", aaQueryBuilder.RemoveSingleQuote("'plain'"));
        Assert.Equal("plain", aaQueryBuilder.RemoveSingleQuote("plain"));
    }
}
