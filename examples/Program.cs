/*
 * Logs on to the historian named by the first argument, or to localhost when none is given, and
 * prints the logon message whether or not it succeeded. A failed logon ends the program with exit
 * code 1; otherwise the tags of the server's group are fetched and filled in before their type,
 * units and limits are printed. The first two analog tags among them then have a full day of delta
 * history read and printed, and the server's retrieval modes are listed before the program returns
 * 0.
 */
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Linq;
using ElleLix.HistClient.Database;
using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Example
{
    /// <summary>
    /// A client of the library: logs on to the historian named on the command line, browses and
    /// fills in its tags, reads the history of two of them and lists the retrieval modes the
    /// server offers.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The day the sample server holds history for.
        /// </summary>
        static readonly DateTime HistoryDay = new DateTime(2025, 1, 15);

        static int Main(string[] args)
        {
            IServersInterface servers = aaServersFactory.Create();
            IServerInterface server = servers.Add(args.Length > 0 ? args[0] : "localhost");
            string message;
            bool loggedOn = server.LogOn(out message);
            Console.WriteLine(message);
            // Exit code 1 tells a calling script that no query was attempted.
            if (!loggedOn)
            {
                return 1;
            }

            // A filter with no patterns set adds no LIKE conditions to the tag query.
            aaRequest request = new aaRequest(server.GetRestrictedGrpNode(), new aaFilter(), 100);
            aaTag[] tags = request.GetTags();
            aaTag.FillIn(tags);
            Console.WriteLine("{0} tags:", request.Count);
            foreach (aaTag tag in tags)
            {
                // Limits print in ascending order of value, so limits A=90 and B=10 print as
                // "B=10, A=90". The invariant culture writes a dot as the decimal mark on every
                // machine.
                string limits = string.Join(", ", tag.GetLimits().Values.Cast<aaTrendLimitValue>()
                    .OrderBy(l => l.Value).Select(l => l.Name + "=" + l.Value.ToString(CultureInfo.InvariantCulture)));
                Console.WriteLine("  {0,-18} {1,-9} {2,-16} {3}", tag.Name, tag.Type, tag.Units, limits);
            }

            // Take(2) yields one or no tags when the server has fewer analog tags. The result is
            // copied into an ArrayList because that is the collection passed to GetProcessData.
            ArrayList analog = new ArrayList(tags.Where(t => t.TypeAsTagType == aaTagType.Analog).Take(2).ToArray());
            aaRetrievalOptions options = new aaRetrievalOptions(aaRetrievalSource.Both, aaRetrievalMode.Delta, 0, 0, 0,
                aaInterpolationType.ServerDefault, 0, 0, aaRetrievalVersion.Latest, aaTimeStampRules.ServerDefault,
                aaQualityRules.ServerDefault, aaStateCalculation.Average, "", 0, 0, 0);
            // The range runs from midnight of HistoryDay to midnight of the next day.
            DataView history = options.GetProcessData(server, analog, HistoryDay, HistoryDay.AddDays(1));
            Console.WriteLine("History of {0} on {1:yyyy-MM-dd} (UTC):", string.Join(" and ", analog.Cast<aaTag>().Select(t => t.Name)), HistoryDay);
            foreach (DataRowView row in history)
            {
                // The value is converted to double so that it is formatted with the invariant
                // culture, the same as the limits above.
                Console.WriteLine("  {0:yyyy-MM-dd HH:mm}  {1,-18} {2,8} {3}", row[aaRetrievalOptions.DateTimeColumn], row[aaRetrievalOptions.TagNameColumn],
                    Convert.ToDouble(row[aaRetrievalOptions.DoubleValueColumn]).ToString(CultureInfo.InvariantCulture), row[aaRetrievalOptions.wwUnitColumn]);
            }

            Console.WriteLine("Retrieval modes:");
            foreach (aaStringObjectPair mode in aaPopulationServer.GetRetrievalModes(server, false, false, ExpectedUI.InSql10))
            {
                Console.WriteLine("  " + mode);
            }
            return 0;
        }
    }
}
