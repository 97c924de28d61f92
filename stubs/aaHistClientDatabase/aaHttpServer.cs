// Stand-in for the historian's HTTP server class of the aaHistClientDatabase assembly: the same
// data file and SQL as aaServer, with each tag's Dimension in every answer that lists tags, and
// the paged tag feed of IServerInterface2, in pages of the data file's PageSize.
using System;
using System.Collections.Generic;
using System.Data;
using ElleLix.HistClient.Util;

namespace ElleLix.HistClient.Database
{
    public class aaHttpServer : aaServer, IServerInterface2
    {
        public aaHttpServer(string name)
            : base(name)
        {
            UseHttp = true;
        }

        /// <summary>
        /// Null after the last page.
        /// </summary>
        public string NextODataToken { get; private set; }

        /// <summary>
        /// The token is the position of the page's first tag in the filtered order.
        /// </summary>
        public DataView GetTags(IGroup group, aaFilter filter, string token = null)
        {
            DataTable tags = CreateDataView("SELECT * FROM Tag " + filter.IOAddressJoins + filter.HierarchicalNameJoin +
                filter.WhereClause + filter.OrderByClause).Table;
            int pageSize = Convert.ToInt32(CreateDataView("SELECT PageSize FROM Server")[0][0]);
            int start = token == null ? 0 : int.Parse(token);
            DataTable page = tags.Clone();
            for (int i = start; i < tags.Rows.Count && i < start + pageSize; i++)
            {
                page.ImportRow(tags.Rows[i]);
            }
            NextODataToken = start + pageSize < tags.Rows.Count ? (start + pageSize).ToString() : null;
            return page.DefaultView;
        }

        /// <summary>
        /// An answer with a TagName column carries each tag's Dimension too, as the feed rows do.
        /// </summary>
        public override DataView CreateDataViewNoLock(string commandText)
        {
            DataView view = base.CreateDataViewNoLock(commandText);
            DataTable result = view.Table;
            if (result.Columns.Contains("TagName") && !result.Columns.Contains("Dimension"))
            {
                DataView dimensions = base.CreateDataViewNoLock("SELECT TagName, Dimension FROM Tag");
                dimensions.Sort = "TagName";
                result.Columns.Add("Dimension", typeof(string));
                foreach (DataRow row in result.Rows)
                {
                    int found = dimensions.Find(row["TagName"]);
                    row["Dimension"] = found >= 0 ? dimensions[found]["Dimension"] : DBNull.Value;
                }
            }
            return view;
        }

        public DataView GetTag(string tagName)
        {
            return CreateDataView("SELECT * FROM Tag WHERE TagName=" + aaQueryBuilder.SingleQuote(tagName));
        }

        public string LoggedOnToken => throw new NotImplementedException();
        public bool RESTNotSupportedForAddin { get; set; }
        public DataView GetTagsDetails(List<string> tagNames) => throw new NotImplementedException();
    }
}
