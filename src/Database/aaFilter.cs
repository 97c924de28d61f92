using System.Text;
using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// The filter and order of a tag request. The LIKE patterns, tag type and sort become the
    /// WHERE and ORDER BY text that aaRequest pastes into its queries. Those queries carry no
    /// parameters, so every value is quoted through aaQueryBuilder.SingleQuote.
    /// </summary>
    public class aaFilter
    {
        /// <summary>
        /// LIKE pattern on the tag name, or on the hierarchical name when UseHierarchicalName is
        /// set. Null or blank patterns add no condition.
        /// </summary>
        public string TagName { get; set; }

        public string Description { get; set; }

        public string IOAddress { get; set; }

        public string SourceTag { get; set; }

        public string SourceServer { get; set; }

        public aaSortColumn SortColumn { get; set; }

        public aaSortDirection SortDirection { get; set; }

        public bool UseHierarchicalName { get; set; }

        /// <summary>
        /// All adds no condition.
        /// </summary>
        public aaFilterTagType TagType { get; set; }

        /// <summary>
        /// 1 and 2 pick the summary kinds joined in by aaRequest; a negative value means none.
        /// </summary>
        public int SummaryTagType { get; set; } = -1;

        /// <summary>
        /// " WHERE ..." with every condition set, or "" when there is none.
        /// </summary>
        public string WhereClause
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                AppendLike(sb, UseHierarchicalName ? aaTag.HierachicalNameComputation : "Tag.TagName", TagName);
                AppendLike(sb, "Tag.Description", Description);
                AppendLike(sb, aaTag.IOAddressComputation, IOAddress);
                AppendLike(sb, "SourceTag", SourceTag);
                AppendLike(sb, "SourceServer", SourceServer);
                if (TagType != aaFilterTagType.All)
                {
                    AppendCondition(sb, "Tag.TagType=" + (int)TagType);
                }
                return sb.Length > 0 ? " WHERE " + sb.ToString() : "";
            }
        }

        /// <summary>
        /// Orders by the sort column, then by tag name, so that every tag has one place in the
        /// order and WhereClauseFromReference can continue after any of them.
        /// </summary>
        public string OrderByClause
        {
            get
            {
                string direction = SortDirection == aaSortDirection.Descending ? " DESC" : " ASC";
                string column = SortColumnName;
                if (column == "TagName")
                {
                    return " ORDER BY TagName" + direction;
                }
                return " ORDER BY " + column + direction + ", TagName" + direction;
            }
        }

        /// <summary>
        /// The WHERE for the tags that come after the given tag in this order. It ends in a space,
        /// so that a caller can append "AND ..." to it. A null tag gives WhereClause.
        /// </summary>
        public string WhereClauseFromReference(aaTag tag)
        {
            if (tag == null)
            {
                return WhereClause;
            }

            string op = SortDirection == aaSortDirection.Descending ? "<" : ">";
            string after = "Tag.TagName" + op + aaQueryBuilder.SingleQuote(tag.Name);
            string column;
            string value;
            switch (SortColumn)
            {
                case aaSortColumn.ByDescription:
                    column = "ISNULL(Tag.Description, ' ')";
                    value = tag.Description;
                    break;
                case aaSortColumn.ByAddress:
                    column = aaTag.IOAddressComputation;
                    value = tag.IOAddress;
                    break;
                case aaSortColumn.BySourceTag:
                    column = "ISNULL(SourceTag, '')";
                    value = tag.SourceTag;
                    break;
                case aaSortColumn.BySourceServer:
                    column = "ISNULL(SourceServer, '')";
                    value = tag.SourceServer;
                    break;
                default:
                    column = UseHierarchicalName ? aaTag.HierachicalNameComputation : null;
                    value = tag.HierarchicalName;
                    break;
            }

            // Tags with the same sort value as the reference follow it by name.
            if (column != null)
            {
                value = aaQueryBuilder.SingleQuote(value);
                after = column + op + value + " OR (" + column + "=" + value + " AND " + after + ")";
            }

            string where = WhereClause;
            return (where.Length > 0 ? where + " AND " : " WHERE ") + "(" + after + ") ";
        }

        /// <summary>
        /// aaTag.IOAddressJoins when the address is filtered or sorted on, and
        /// aaTag.ReplicationJoins when the source tag or server is, else "".
        /// </summary>
        public string IOAddressJoins
        {
            get { return (UsesAddress ? aaTag.IOAddressJoins : "") + (UsesReplication ? aaTag.ReplicationJoins : ""); }
        }

        /// <summary>
        /// The Address column for a select list, when the address is filtered or sorted on.
        /// </summary>
        public string IOAddressComputation
        {
            get { return UsesAddress ? ", Address=" + aaTag.IOAddressComputation : ""; }
        }

        public string HierarchicalNameJoin
        {
            get { return UseHierarchicalName ? aaTag.HierachicalNameJoins : ""; }
        }

        private bool UsesAddress
        {
            get { return !string.IsNullOrWhiteSpace(IOAddress) || SortColumn == aaSortColumn.ByAddress; }
        }

        private bool UsesReplication
        {
            get
            {
                return !string.IsNullOrWhiteSpace(SourceTag) || !string.IsNullOrWhiteSpace(SourceServer) ||
                    SortColumn == aaSortColumn.BySourceTag || SortColumn == aaSortColumn.BySourceServer;
            }
        }

        private string SortColumnName
        {
            get
            {
                switch (SortColumn)
                {
                    case aaSortColumn.ByDescription:
                        return "Description";
                    case aaSortColumn.ByAddress:
                        return "Address";
                    case aaSortColumn.BySourceTag:
                        return "SourceTag";
                    case aaSortColumn.BySourceServer:
                        return "SourceServer";
                    default:
                        return UseHierarchicalName ? "HierarchicalName" : "TagName";
                }
            }
        }

        private static void AppendLike(StringBuilder sb, string column, string pattern)
        {
            if (!string.IsNullOrWhiteSpace(pattern))
            {
                AppendCondition(sb, column + " LIKE " + aaQueryBuilder.SingleQuote(pattern.Trim()));
            }
        }

        private static void AppendCondition(StringBuilder sb, string condition)
        {
            if (sb.Length > 0)
            {
                sb.Append(" AND ");
            }
            sb.Append(condition);
        }
    }
}
