/*
 * Checks the SQL text that aaRetrievalOptions.GetProcessDataQueryString builds for each retrieval
 * mode, server version and data source, by comparing the returned string against literal
 * fragments. Options builds every options object with a cycle count of 60 and a value deadband of
 * 0.5, and Query runs it over the fixed hour from Start to End. Each test logs on to a server by
 * name and version. Depending on that version and on the tag types passed in, the same call writes
 * wwCycleCount or wwRowCount, one select or several joined by UNION, and an inline or
 * parameterised wwExpression clause.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using ElleLix.HistClient.Database;
using Xunit;

public class RetrievalQueryTests
{
    /// <summary>
    /// Start and End span exactly one hour, so with 60 cycles each cycle is one minute, which the
    /// moving-average test relies on when it checks how far the start moves back.
    /// </summary>
    static readonly DateTime Start = new DateTime(2025, 1, 15, 10, 0, 0);
    static readonly DateTime End = new DateTime(2025, 1, 15, 11, 0, 0);

    /// <summary>
    /// Only the arguments the tests vary are exposed. The fixed 60 shows up as wwCycleCount or
    /// wwRowCount and 0.5 as wwValueDeadband in the expected SQL. The default source Both also
    /// reads the manual and event tables, so most calls pass ExtensionTablesOnly to keep to a
    /// single History select.
    /// </summary>
    static aaRetrievalOptions Options(aaRetrievalMode mode, int rowLimit = 0, aaRetrievalSource source = aaRetrievalSource.Both,
        int summaryFrequency = 0, int movingAverage = 0, string state = "", int resolution = 0)
    {
        return new aaRetrievalOptions(source, mode, rowLimit, 60, resolution, aaInterpolationType.Linear, 0, 0.5,
            aaRetrievalVersion.Latest, aaTimeStampRules.End, aaQualityRules.ServerDefault, aaStateCalculation.Percent, state,
            summaryFrequency, movingAverage, 25);
    }

    /// <summary>
    /// The out list of averaged tags is required by the signature but discarded here; the
    /// moving-average test calls the method directly so it can inspect that list.
    /// </summary>
    static string Query(IServerBase server, aaRetrievalOptions options, params aaTag[] tags)
    {
        ArrayList average;
        return options.GetProcessDataQueryString(server, new ArrayList(tags), Start, End, out average);
    }

    [Fact]
    public void EachModeWritesItsHistorySelect()
    {
        IServerInterface server = Historian.LogOn("query-modes", "23.1");
        aaTag temp = Historian.Tag(server, "Reactor.Temp", aaTagType.Analog);
        aaTag pump = Historian.Tag(server, "Pump.Running", aaTagType.Discrete);

        // The exact string shows the column aliases, the inclusive >= and <= time bounds in
        // yyyyMMdd HH:mm:ss.fff form, and both tag names quoted into one IN list in the order they
        // were passed.
        string cyclic = Query(server, Options(aaRetrievalMode.Cyclic, source: aaRetrievalSource.ExtensionTablesOnly), temp, pump);
        Assert.Equal("SELECT aaT=DateTime, aaN=TagName, aaDV=Value, aaSV=CONVERT(nvarchar(512),vValue), aaQ=OPCQuality, aaIQ=Quality, " +
            "aaQD=QualityDetail, aaS=0, aaP=wwParameters, aaUnit=wwUnit \n  FROM History\n    WHERE  DateTime>='20250115 10:00:00.000' AND " +
            "DateTime<='20250115 11:00:00.000' AND wwRetrievalMode='Cyclic' AND wwVersion='Latest' AND wwCycleCount=60 AND " +
            "wwTimeStampRule='End' AND wwTimeZone='UTC' AND TagName IN('Reactor.Temp','Pump.Running') ", cyclic);

        string delta = Query(server, Options(aaRetrievalMode.Delta, source: aaRetrievalSource.ExtensionTablesOnly), temp);
        Assert.Contains("wwRetrievalMode='Delta' AND wwVersion='Latest' AND wwValueDeadband=0.5 AND wwTimeZone='UTC'", delta);
        // Mode None writes the same SQL as Delta, including wwRetrievalMode='Delta'.
        Assert.Equal(delta, Query(server, Options(aaRetrievalMode.None, source: aaRetrievalSource.ExtensionTablesOnly), temp));

        // Interpolated mode writes the resolution in milliseconds and the interpolation type ahead
        // of the timestamp rule.
        string interpolated = Query(server, Options(aaRetrievalMode.Interpolated, resolution: 1000, source: aaRetrievalSource.ExtensionTablesOnly), temp);
        Assert.Contains("wwResolution=1000 AND wwInterpolationType='Linear' AND wwTimeStampRule='End'", interpolated);

        // For a state query, StateTime is selected as aaDV and rows are filtered on the state
        // text. The apostrophe in It's is doubled and the text is compared as SQL_VARIANT.
        string valueState = Query(server, Options(aaRetrievalMode.RoundTrip, state: "It's on", source: aaRetrievalSource.ExtensionTablesOnly), pump);
        Assert.StartsWith("SELECT aaT=DateTime, aaN=TagName, aaDV=StateTime,", valueState);
        Assert.Contains("wwRetrievalMode='RoundTrip' AND wwVersion='Latest' AND wwCycleCount=60 AND wwStateCalc='Percent' AND vValue = convert(SQL_VARIANT, 'It''s on')", valueState);
        // The state text "null" becomes an IS NULL test rather than a comparison with the string.
        Assert.Contains("AND vValue IS NULL", Query(server, Options(aaRetrievalMode.ValueState, state: "null"), pump));
    }

    [Fact]
    public void OldServersTakeRowCountsAndTheRowLimitBecomesTop()
    {
        // Version 8.0 gets wwRowCount where 9.0 already gets wwCycleCount, which the first
        // assertion below checks.
        IServerInterface old = Historian.LogOn("query-old", "8.0");
        aaTag temp = Historian.Tag(old, "Reactor.Temp", aaTagType.Analog);
        aaTag level = Historian.Tag(old, "Reactor.Level", aaTagType.Analog);

        Assert.Contains("wwCycleCount", Query(Historian.LogOn("query-9", "9.0"), Options(aaRetrievalMode.Cyclic, source: aaRetrievalSource.ExtensionTablesOnly), temp));
        string cyclic = Query(old, Options(aaRetrievalMode.Cyclic, source: aaRetrievalSource.ExtensionTablesOnly), temp);
        Assert.Contains("AND wwRowCount=60 AND wwTimeZone='UTC'", cyclic);
        // Delta on the old server also writes wwRowCount, placed ahead of the deadband.
        Assert.Contains("AND wwRowCount=50 AND wwValueDeadband=0.5", Query(old, Options(aaRetrievalMode.Delta, source: aaRetrievalSource.ExtensionTablesOnly), temp, level));

        // A row limit of 50 becomes SELECT TOP 50 at the head of the select, while the column list
        // and FROM clause stay as in the query without a limit.
        string top = Query(old, Options(aaRetrievalMode.Full, rowLimit: 50, source: aaRetrievalSource.ExtensionTablesOnly), temp);
        Assert.StartsWith("SELECT TOP 50 aaT=DateTime,", top);
        Assert.Contains("aaP=wwParameters, aaUnit=wwUnit \n  FROM History", top);
    }

    [Fact]
    public void ManualAndEventTagsReadOneSelectPerTimeZoneRange()
    {
        IServerInterface server = Historian.LogOn("query-manual", "23.1");
        aaTag temp = Historian.Tag(server, "Reactor.Temp", aaTagType.Analog);
        aaTag batch = Historian.Tag(server, "Batch.Name", aaTagType.String);
        aaTag started = Historian.Tag(server, "Batch.Started", aaTagType.Event);
        ArrayList average;
        // Within this range the time offset changes from 300 to 240 minutes. The event, manual
        // analog and manual string tables therefore each get one select per offset range, after
        // the single History select.
        string query = Options(aaRetrievalMode.Delta, rowLimit: 10).GetProcessDataQueryString(server, new ArrayList { temp, batch, started },
            new DateTime(2025, 3, 9, 0, 0, 0), new DateTime(2025, 3, 10, 0, 0, 0), out average);

        // Splitting on UNION, with or without ALL, gives 1 History select plus 3 tables × 2
        // ranges, which is 7 selects.
        string[] parts = Regex.Split(query, " UNION (?:ALL )?");
        Assert.Equal(7, parts.Length);
        Assert.Contains("FROM History", parts[0]);
        // The History select covers the analog and string tags; the event tag is read only from
        // EventHistory.
        Assert.Contains("TagName IN('Reactor.Temp','Batch.Name')", parts[0]);
        // Each range's WHERE bounds are moved back by its offset and its aaT column is moved
        // forward again. The start at 00:00 is written as 19:00 of the day before with 300
        // minutes, and the closing midnight as 20:00 with 240. The event select also carries TOP
        // 10.
        Assert.StartsWith("SELECT TOP 10 aaT=Dateadd(mi, 300, DateTime), aaN=eh.TagName, aaDV=NULL, aaSV=Description,", parts[1]);
        // Event rows carry aaS 3, manual analog rows 1 and History rows 0, so aaS tells the caller
        // which table a row came from.
        Assert.EndsWith("aaS=3, aaP=1 , aaUnit=NULL  FROM EventHistory eh INNER JOIN Tag ON Tag.TagName=eh.TagName WHERE  DateTime>='20250308 19:00:00.000' AND DateTime<='20250309 02:00:00.000' AND eh.TagName IN('Batch.Started') ", parts[1]);
        Assert.Contains("aaT=Dateadd(mi, 240, DateTime)", parts[2]);
        Assert.Contains("aaDV=Value,", parts[3]);
        Assert.Contains("aaS=1, aaP=1 , aaUnit=NULL  FROM ManualAnalogHistory WHERE  DateTime>='20250308 19:00:00.000'", parts[3]);
        // The manual analog selects list only Reactor.Temp, and the manual string selects only
        // Batch.Name, so each table gets just the tags of its own type.
        Assert.Contains("FROM ManualAnalogHistory WHERE  DateTime>='20250309 03:00:00.000' AND DateTime<='20250309 20:00:00.000' AND TagName IN('Reactor.Temp') ", parts[4]);
        Assert.Contains("aaDV=NULL, aaSV=CONVERT(nvarchar(512),Value)", parts[5]);
        // Only the last select carries ORDER BY aaT, which in SQL sorts the whole union.
        Assert.EndsWith("FROM ManualStringHistory WHERE  DateTime>='20250309 03:00:00.000' AND DateTime<='20250309 20:00:00.000' AND TagName IN('Batch.Name')  ORDER BY aaT", parts[6]);

        // ManualHistoryOnly drops the History select, and ExtensionTablesOnly drops every manual
        // table.
        Assert.DoesNotContain("FROM History", Query(server, Options(aaRetrievalMode.Delta, source: aaRetrievalSource.ManualHistoryOnly), temp));
        Assert.DoesNotContain("Manual", Query(server, Options(aaRetrievalMode.Delta, source: aaRetrievalSource.ExtensionTablesOnly), temp, batch));
    }

    [Fact]
    public void SummaryFrequencyReadsAnalogTagsFromSummaryTables()
    {
        IServerInterface server = Historian.LogOn("query-summary", "23.1");
        // A nonzero summary frequency reads the analog tag from SummaryData and leaves the
        // discrete tag in a History select, joined to it by UNION ALL.
        string query = Query(server, Options(aaRetrievalMode.Delta, summaryFrequency: 3600000, source: aaRetrievalSource.ExtensionTablesOnly),
            Historian.Tag(server, "Reactor.Temp", aaTagType.Analog), Historian.Tag(server, "Pump.Running", aaTagType.Discrete));

        // Summary rows carry aaS 2.
        Assert.StartsWith("SELECT aaT=Dateadd(mi, 300, SummaryDate), aaN=stl.TagName, aaDV=Value,", query);
        Assert.Contains("aaS=2, aaP=1, aaUnit=NULL FROM SummaryData sd ", query);
        // SumDateDuration must equal the frequency, and the range is half-open: 10:00 to 11:00
        // with the 300-minute offset becomes >= 05:00 and < 06:00.
        Assert.Contains("AND SumDateDuration=3600000 AND SummaryDate>='20250115 05:00:00.000' AND SummaryDate<'20250115 06:00:00.000' AND stl.TagName IN('Reactor.Temp')  UNION ALL SELECT", query);
        Assert.EndsWith("TagName IN('Pump.Running') ", query);

        // With only analog tags no History part is written.
        Assert.EndsWith("stl.TagName IN('Reactor.Temp') ", Query(server, Options(aaRetrievalMode.Delta, summaryFrequency: 3600000,
            source: aaRetrievalSource.ExtensionTablesOnly), Historian.Tag(server, "Reactor.Temp", aaTagType.Analog)));
    }

    [Fact]
    public void MovingAverageStartsEarlierAndReturnsTheAveragedTags()
    {
        IServerInterface server = Historian.LogOn("query-average", "23.1");
        aaTag temp = Historian.Tag(server, "Reactor.Temp", aaTagType.Analog);
        aaTag pump = Historian.Tag(server, "Pump.Running", aaTagType.Discrete);
        aaRetrievalOptions options = Options(aaRetrievalMode.Delta, movingAverage: 5, source: aaRetrievalSource.ExtensionTablesOnly);
        ArrayList average;
        string query = options.GetProcessDataQueryString(server, new ArrayList { temp, pump }, Start, End, out average);

        // Only the analog tag is averaged. It is returned in the out list and read in its own
        // select, while the discrete tag stays in the plain Delta select.
        Assert.Equal(new[] { temp }, average.ToArray());
        // The averaged select needs movingAverage − 1 extra cycles before Start, so 60 + 5 − 1 =
        // 64 rows. With one-minute cycles over the hour, the start moves back 4 minutes to 09:56.
        Assert.Equal(64, options.MovingAvgRowCount);
        Assert.Equal(new DateTime(2025, 1, 15, 9, 56, 0), options.MovingAvgStartTime);
        string[] parts = query.Split(new[] { " UNION ALL " }, StringSplitOptions.None);
        Assert.Equal(2, parts.Length);
        Assert.Contains("wwRetrievalMode='Delta'", parts[0]);
        Assert.EndsWith("TagName IN('Pump.Running') ", parts[0]);
        // The averaged part is read as Cyclic with the enlarged count, whatever mode the options
        // ask for.
        Assert.Contains("DateTime>='20250115 09:56:00.000' AND DateTime<='20250115 11:00:00.000' AND wwRetrievalMode='Cyclic' AND wwVersion='Latest' AND wwCycleCount=64", parts[1]);
        Assert.EndsWith("TagName IN('Reactor.Temp') ", parts[1]);

        // The same options used again for a tag that needs no averaging.
        Assert.DoesNotContain("IN()", options.GetProcessDataQueryString(server, new ArrayList { pump }, Start, End, out average));

        // With a resolution, the cycles are that many milliseconds long.
        options = Options(aaRetrievalMode.Delta, movingAverage: 5, resolution: 1000, source: aaRetrievalSource.ExtensionTablesOnly);
        options.GetProcessDataQueryString(server, new ArrayList { temp }, Start, End, out average);
        // Four 1000 ms cycles move the start back 4 seconds, to 09:59:56.
        Assert.Equal(new DateTime(2025, 1, 15, 9, 59, 56), options.MovingAvgStartTime);
    }

    [Fact]
    public void UnitsAndExpressionsGoIntoWwExpression()
    {
        IServerInterface server20 = Historian.LogOn("query-20", "20.1");
        aaTag temp = Historian.Tag(server20, "Reactor.Temp", aaTagType.Analog);
        temp.OriginalUnits = "degC";
        temp.Units = "degF";
        aaTag level = Historian.Tag(server20, "Reactor.Level", aaTagType.Analog);
        aaRetrievalOptions options = Options(aaRetrievalMode.Delta, source: aaRetrievalSource.ExtensionTablesOnly);

        // On 20.1 the expression follows the tag list and wraps only the tag whose Units differ
        // from OriginalUnits. UomMap records the requested unit under the tag name.
        Assert.EndsWith("AND TagName IN('Reactor.Temp','Reactor.Level')  AND wwExpression='UOM([Reactor.Temp],[degF])'", Query(server20, options, temp, level));
        Assert.Equal("degF", options.UomMap["Reactor.Temp"]);
        aaTag twice = Historian.Tag(server20, "Reactor.Temp*2", aaTagType.Analog);
        twice.IsExpression = true;
        // On this version an expression tag gets no wwExpression clause.
        Assert.EndsWith("AND TagName IN('Reactor.Temp*2') ", Query(server20, options, twice));

        IServerInterface server23 = Historian.LogOn("query-23", "23.0");
        // From 23.0 on, every tag appears in the expression as [name] as [name], joined by
        // semicolons, so converted and plain tags both come back under their own names.
        Assert.EndsWith("wwTimeZone='UTC' AND wwExpression='UOM([Reactor.Temp],[degF]) as [Reactor.Temp];[Reactor.Level] as [Reactor.Level]'",
            Query(server23, options, temp, level));
        // Cyclic mode writes no expression and keeps the plain tag list.
        Assert.EndsWith("wwTimeZone='UTC' AND TagName IN('Reactor.Temp','Reactor.Level') ",
            Query(server23, Options(aaRetrievalMode.Cyclic, source: aaRetrievalSource.ExtensionTablesOnly), temp, level));

        List<SqlParameter> param = new List<SqlParameter>();
        ArrayList average;
        // When a parameter list is passed, the expression moves into an @expression parameter.
        // That parameter's value keeps a trailing semicolon, which the inline form leaves off.
        string query = options.GetProcessDataQueryString(server23, new ArrayList { temp, level }, Start, End, out average, param);
        Assert.EndsWith(" AND wwExpression= @expression", query);
        Assert.Equal("UOM([Reactor.Temp],[degF]) as [Reactor.Temp];[Reactor.Level] as [Reactor.Level];", param[0].Value);

        // Units of an expression can't change: they go back to the original ones.
        aaTag expression = Historian.Tag(server23, "Reactor.Temp*2", aaTagType.Analog);
        expression.IsExpression = true;
        expression.OriginalUnits = "degC";
        expression.Units = "K";
        // BestFit with the default source still writes the expression, with no UOM wrapper. As a
        // side effect, the tag's Units are reset to OriginalUnits.
        Assert.EndsWith("wwExpression='[Reactor.Temp*2] as [Reactor.Temp*2]'", Query(server23, Options(aaRetrievalMode.BestFit), expression));
        Assert.Equal("degC", expression.Units);
    }
}
