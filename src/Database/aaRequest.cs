using System.Collections;
using System.Collections.Generic;
using System.Data;
using ElleLix.Diagnostics;
using ElleLix.HistClient.Util;
using System;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    ///   Encapsulates a call to IServerInterface.GetTags(), viewing its results
    ///   as a list.  Uses server-side cursors.
    /// </summary>
    [Guid("0BA826F0-B3B1-40e3-84A3-F186DF7284AE")]
    [ComVisible(false)]
    public class aaRequest : IDisposable
    {
        static aaLocalizer s_localizer = aaLocalizer.GetLocalizer("ElleLix.HistClient.CommonTypes.LocalizationDB");

        IServerInterface m_server;
        // Caching

        /// <summary>
        ///   Number of tag names that are cached in memory, starting from tag 0.
        /// </summary>
        int m_prefetch;

        IGroup m_group;

        /// <summary>
        /// Stores the query filter strings
        /// </summary>
        aaFilter m_filter;
        /// <summary>
        ///   Total number of tags returned by query.
        /// </summary>
        int m_count;

        int m_maxCachedTags;

        private int tagsBatchCount;

        /// <summary> oData tokens for: index -> token </summary>
        private Dictionary<int, ODataFeed> odataTokens = new Dictionary<int, ODataFeed>();

        /// <summary>
        ///   Caches tags in memory, indexed by the overall position of the tag in the query.
        /// </summary>
        Hashtable m_cache;
        /// <summary>
        ///   Least-recently-used list where we store indexes of tags
        ///   that are in the cache. The list is sorted so that the first 
        ///   element is the least recently used tag and the last item
        ///   is the most recently used tag.
        /// </summary>
        ArrayList m_lru;

        string m_cursorName;

        /// <summary>
        ///   Initialize a new aaRequest to return the tags as listed by the specified group.
        /// </summary>
        /// <param name="maxCachedTags">
        ///   How many tags to keep in memory as tags are accessed. Closed tags
        ///   are removed from memory.
        /// </param>
        /// <param name="prefetch">
        ///   How many tags to read from the cursor at a time.
        /// </param>
        public aaRequest(IGroup group, aaFilter filter, int maxCachedTags, int prefetch)
        {
            if (group == null)
            {
                throw new ArgumentNullException("group");
            }

            this.m_server = group.GetServer();
            this.m_group = group;
            this.m_filter = filter;

            this.m_maxCachedTags = maxCachedTags;
            // Prefetch is capped at the cache size so the first batch loaded by Open always fits
            // in the cache without evicting.
            this.m_prefetch = Math.Min(prefetch, maxCachedTags);
            this.m_cache = new Hashtable();
            this.m_lru = new ArrayList(this.m_maxCachedTags);
            aaTag.ServerVersion = m_server.ServerVersion;
            odataTokens.Clear();
            // Entry 0 holds a null token, which asks the feed for its first batch. Each later
            // entry holds the token returned after the batch before it.
            odataTokens.Add(0, new ODataFeed { Token = null, Executed = false });
            this.Open();
        }

        /// <summary>
        ///   Initialize a new aaRequest to return the tags as listed by the specified group.
        ///   The internal tag prefetch is set to the same value as maxCachedTags argument.
        /// </summary>
        public aaRequest(IGroup group, aaFilter filter, int maxCachedTags)
            : this(group, filter, maxCachedTags, maxCachedTags)
        { }

        #region IDisposable Members

        void IDisposable.Dispose()
        {
            // Errors from Close are ignored here so that the references below are always released.
            try
            {
                this.Close();
            }
            catch
            {
            }
            this.m_server = null;
            this.m_group = null;
            this.m_filter = null;
            this.m_cache = null;
            this.m_lru = null;
        }

        #endregion

        #region Public Properties
        public int Count
        {
            get { return this.m_count; }
        }

        public aaFilter Filter
        {
            get { return this.m_filter; }
        }

        public IGroup Group
        {
            get { return this.m_group; }
        }

        public int MaxCachedTags
        {
            get { return this.m_maxCachedTags; }
        }

        public int Prefetch
        {
            get { return this.m_prefetch; }
        }
        #endregion

        #region Public Methods
        public void Close()
        {
            if (this.m_cursorName != null)
            {
                string cname = this.m_cursorName;
                // The field is cleared before the server calls, so a failing close or deallocate
                // is not tried again by a later Close or Dispose.
                this.m_cursorName = null;
                this.m_server.CloseCursor(cname);
                this.m_server.DeallocateCursor(cname);
            }
        }

        /// <summary>
        ///   Retrieves the specified tag. Returns <code>null</code> if index is out of bounds
        ///   or an error occurs.
        /// </summary>
        public aaTag GetTag(int index)
        {
            aaTag cachedTag = null;
            // Every query in this class runs under the server's connection lock, so requests
            // sharing one connection are serialized.
            lock (this.m_server.ConnectionLock)
            {
                // The index is checked against Count before the cache is used. On the feed path,
                // this makes indexes beyond the batches read so far return null.
                if (index < 0 || index >= m_count)
                {
                    Logger.LogTrace(s_localizer.Format("aaRequest_InvalidIndex", index, m_count));
                    return null;
                }

                // If the tag is cached, just return it.
                cachedTag = TagInCache(index);
                if (cachedTag != null)
                {
                    return cachedTag;
                }

                if (this.m_server is IServerInterface2 serverInterface2)
                {
                    // This maps the index to its feed batch. For example, with a batch size of
                    // 100, index 250 uses token 2, and that batch is cached from index 200.
                    var currentTokenIndex = index / this.tagsBatchCount;
                    // A token exists only after the batch before it has been read. An index in a
                    // batch that has not been reached yet gets null.
                    if (this.odataTokens.ContainsKey(currentTokenIndex))
                    {
                        var nextTokenIndex = currentTokenIndex + 1;
                        var cachedFeed = this.odataTokens[currentTokenIndex];
                        var cacheIndex = currentTokenIndex * this.tagsBatchCount;
                        // This re-reads the whole batch for the token and caches every tag in it,
                        // so the requested index is normally cached afterwards.
                        this.UpdateCache(cacheIndex, nextTokenIndex, cachedFeed);
                        cachedTag = this.TagInCache(index);
                    }
                    else
                    {
                        Logger.LogTrace(s_localizer.Format("aaRequest_NoODataFeed", index, m_count));
                        cachedTag = null;
                    }
                }
                else
                {
                    // If the index is lower than the prefetch count, query the previous 
                    // tag in cache and perform a GetTopTags  query just once. If it can't
                    // be performed, go back to the cursor.

                    // Find the highest tag in cache, but below index
                    int highestTagIndexInCache = -1;
                    // This finds the nearest cached tag below the index. It is used as the
                    // reference for a TOP query that continues after it.
                    foreach (int tagIndex in this.m_lru)
                    {
                        if (tagIndex < index && tagIndex > highestTagIndexInCache)
                        {
                            highestTagIndexInCache = tagIndex;
                        }
                    }
                    // The TOP query is used only if the reference tag lies within one prefetch
                    // window below the index. For example, with a prefetch of 50, a cached tag 120
                    // and a request for 150: 120 + 50 > 150, so tags 121 to 169 are read.
                    if (highestTagIndexInCache + m_prefetch > index)
                    {
                        cachedTag = (aaTag)m_cache[highestTagIndexInCache];
                    }
                    if (cachedTag == null)
                    {
                        // FETCH ABSOLUTE counts from 1, so the zero-based index is shifted by one.
                        // A failed fetch is not cached, so the index is fetched again next time.
                        cachedTag = FetchFromCursor(index + 1);
                        if (cachedTag != null)
                            UpdateCache(index, cachedTag);
                    }
                    else
                    {
                        ArrayList tags = new ArrayList();
                        // The reference tag is already cached, so one fewer than the prefetch
                        // count is read. The tags come back in order after it and are stored at
                        // consecutive indexes.
                        this.GetTopTags(tags, m_prefetch - 1, cachedTag, "");
                        foreach (aaTag t in tags)
                        {
                            UpdateCache(++highestTagIndexInCache, t);
                        }
                        // If the TOP query returned fewer rows than expected, this lookup can
                        // still miss and return null.
                        cachedTag = TagInCache(index);
                    }
                }
            }
            return cachedTag;
        }
        #endregion


        private ArrayList UpdateCache(int cacheIndex, int nextTokenIndex, ODataFeed odataFeed)
        {
            var serverInterface = (IServerInterface2)this.m_server;
            var tags = serverInterface.GetTags(this.m_group, this.m_filter, odataFeed.Token);
            // The Executed flag makes sure each batch adds to Count only once. Re-reading an
            // evicted batch must not count its tags twice.
            if (!odataFeed.Executed)
            {
                this.m_count += tags.Count;
                odataFeed.Executed = true;
            }

            // The continuation token is recorded only the first time a batch is read. Later
            // re-reads keep the token already stored.
            if (!this.odataTokens.ContainsKey(nextTokenIndex))
            {
                this.odataTokens.Add(nextTokenIndex, new ODataFeed { Token = serverInterface.NextODataToken, Executed = false });
            }

            var list = new ArrayList();
            foreach (DataRowView element in tags)
            {
                var t = new aaTag((string)element[0], this.m_server);
                t.ReadFields(element);
                // On the feed path, each row carries the extra fields starting at column 17 of the
                // same row, so no second query is needed.
                t.AdditionalReadFields(element, 17);
                this.UpdateCache(cacheIndex, t);
                list.Add(t);
                cacheIndex += 1;
            }

            return list;
        }

        #region FindTag
        /// <summary>
        /// Finds the tag starting with the specified string, starting at startingIndex. Returns -1 if a tag was not found.
        /// </summary>
        public int FindTag(int startingIndex, string startsWith)
        {
            lock (this.m_server.ConnectionLock)
            {
                // A start outside the range becomes -1, so the whole list is searched once from
                // index 0 and no wrap-around is done.
                if (startingIndex < 0 || startingIndex >= m_count)
                    startingIndex = -1;

                // The search first runs from just after the start to the end. If nothing is found,
                // it wraps to search 0 through the start. For example, with a start of 40 in 100
                // tags, it searches 41 to 99, then 0 to 40.
                int result = FindTag(startingIndex + 1, m_count, startsWith, false);
                if (result != -1)
                    return result;

                if (startingIndex > -1)
                    return FindTag(0, startingIndex + 1, startsWith, false);

                return -1;
            }
        }

        public int FindTag(int startingIndex, string tagName, bool exactMatch)
        {
            lock (this.m_server.ConnectionLock)
            {
                // This is the same wrap-around search as the overload above, with exact or prefix
                // matching chosen by the caller.
                if (startingIndex < 0 || startingIndex >= m_count)
                    startingIndex = -1;

                int result = FindTag(startingIndex + 1, m_count, tagName, exactMatch);
                if (result != -1)
                    return result;

                if (startingIndex > -1)
                    return FindTag(0, startingIndex + 1, tagName, exactMatch);

                return -1;
            }
        }
        #endregion

        public aaTag[] GetTags()
        {
            ArrayList tags = new ArrayList();

            try
            {
                // Add the analog tag names to a list.
                Hashtable analogTags = new Hashtable();
                // Add the analog tag names to a list.
                var analogTagsBuilder = new System.Text.StringBuilder();

                lock (m_server.ConnectionLock)
                {
                    string query = string.Empty;
                    if (m_server.IsVersion10Pt2OrHigher == true)
                    { 
                        query = aaTag.GetBasicTagInformationQuery(m_filter.WhereClause, string.Empty, 0, m_group.SQLString) + m_filter.OrderByClause;
                    }
                    else
                    {
                        query = "SELECT Tag.TagName, " + aaTag.BasicQuery + m_group.SQLString + m_filter.WhereClause + m_filter.OrderByClause;
                    }

                    Logger.LogTrace("Query used in GetTags = " + query);

                    if (this.m_server is IServerInterface2)
                    {
                        // On the feed path, only the last known batch is read, and only if it has
                        // a continuation token. Otherwise an empty array is returned.
                        var lastCached = this.odataTokens.Last();
                        if (lastCached.Value.Token != null)
                        {
                            var cacheIndex = lastCached.Key * this.tagsBatchCount;
                            var currentTokenIndex = lastCached.Key + 1;
                            tags = UpdateCache(cacheIndex, currentTokenIndex, lastCached.Value);
                        }
                    }
                    else
                    {
                        DataView dv = m_server.CreateDataViewNoLock(query);

                        foreach (DataRowView element in dv)
                        {
                            aaTag t = new aaTag((string)element[0], m_server);
                            t.ReadFields(element);

                            tags.Add(t);

                            if (t.TypeAsTagType == aaTagType.Analog)
                            {
                                analogTags[t.Name] = t;

                                if (analogTagsBuilder.Length > 0)
                                    analogTagsBuilder.Append(", ");
                                analogTagsBuilder.Append(aaQueryBuilder.SingleQuote(t.Name));
                            }
                        }

                        // Extra fields are loaded for all analog tags in one IN query. Tags are
                        // matched back by name, and rows with no match are skipped.
                        if (m_server.IsVersion9OrHigher == true && analogTagsBuilder.Length > 0)
                        {
                            string additionalQueryForAnalog = "SELECT "
                                                           + aaTag.AdditionalQueryForRequest
                                                           + "\n    WHERE TagName IN ("
                                                           + analogTagsBuilder
                                                           + ")";

                            // Query and populate the data for all tags, including the non analog ones
                            dv = m_server.CreateDataViewNoLock(additionalQueryForAnalog);
                            foreach (DataRowView element in dv)
                            {
                                aaTag tag = (aaTag)analogTags[(string)element[0]];
                                if (null != tag)
                                {
                                    tag.AdditionalReadFields(element, 1);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogError("Error getting tags: " + e.ToString());
            }

            return aaTag.ToArray(tags);
        }

        /// <summary>
        /// Call this function after calling GetTags. The tags numbers must match with the number of tags
        /// that GetTags returns.
        /// </summary>
        /// <returns>An array of tags without any runtime information.</returns>
        public aaTag[] GetEmptyTags()
        {
            ArrayList tags = new ArrayList();

            lock (m_server.ConnectionLock)
            {
                string query = string.Empty;
                if (m_server.IsVersion10Pt2OrHigher == true)
                {
                    query = aaTag.GetBasicTagInformationQuery(m_filter.WhereClause, string.Empty, 0, m_group.SQLString) + m_filter.OrderByClause;
                }
                else
                {
                    query = "SELECT Tag.TagName" + m_filter.IOAddressComputation + " FROM Tag " + m_filter.IOAddressJoins +
                        m_group.SQLString + m_filter.WhereClause + m_filter.OrderByClause;
                }

                DataView dv = m_server.CreateDataViewNoLock(query);
                foreach (DataRowView element in dv)
                    tags.Add(new aaTag((string)element[0], m_server));
            }

            return aaTag.ToArray(tags);
        }

        private void Open()
        {
            lock (m_server.ConnectionLock)
            {
                try
                {
                    ArrayList firstTags = new ArrayList();

                    if (this.m_server is IServerInterface2)
                    {
                        var serverInterface = (IServerInterface2)m_server;
                        var firstBatch = serverInterface.GetTags(m_group, this.m_filter, null);
                        // The batch size is taken from the first feed batch and is used to map
                        // indexes to tokens. On the feed path, Count starts as the size of that
                        // first batch and grows only as later batches are read.
                        this.tagsBatchCount = this.m_count = firstBatch.Count;
                        odataTokens[0].Executed = true;

                        // Token 1 is the continuation returned with the first batch. GetTag needs
                        // it to reach indexes past that batch.
                        this.odataTokens.Add(1, new ODataFeed { Token = serverInterface.NextODataToken, Executed = false });

                        foreach (DataRowView element in firstBatch)
                        {
                            var t = new aaTag((string)element[0], this.m_server);
                            t.ReadFields(element);
                            t.AdditionalReadFields(element, 17);
                            firstTags.Add(t);
                        }
                    }
                    else
                    {
                        // Get count query
                        // extra inner join table added here when IO address add/edit in configuration toolset.
                        string countQuery = " SELECT TagCount = COUNT(DISTINCT Tag.TagName) FROM Tag "
                                + this.m_filter.IOAddressJoins;
                        // join Attribute table

                        if (this.m_filter.WhereClause.Contains(aaTag.HierachicalNameComputation))
                        {
                            countQuery += aaTag.HierachicalNameJoins;
                        }

                        // Summary filters replace the group's SQL with the summary joins.
                        if (m_filter.TagType == aaFilterTagType.Summary)
                        {
                            countQuery += this.SummaryQueryForPublicGroups() + this.m_filter.WhereClause;
                        }
                        else
                        {
                            countQuery += m_group.SQLString + m_filter.WhereClause;
                        }


                        this.m_count = m_server.ExecuteSingleIntValueCommandNoLock(countQuery);
                        // Get the first tag
                        this.GetTopTags(firstTags, m_prefetch, null, "");
                    }

                    // The cache is seeded with indexes 0 upward, added to the LRU list in order,
                    // so tag 0 becomes the first eviction candidate.
                    for (int i = 0; i < firstTags.Count; ++i)
                    {
                        this.m_cache[i] = firstTags[i];
                        this.m_lru.Add(i);
                    }
                }
                catch (Exception e)
                {
                    Logger.LogError("Error in getting tags. Error: " + e.ToString());
                }
            }
        }

        string SummaryQueryForPublicGroups()
        {
            string query = string.Empty;

            // A group with no SQL of its own falls back to the plain summary join picked by
            // SummaryTagType. If the type is neither 1 nor 2, nothing is added.
            if (string.IsNullOrEmpty(this.m_group.SQLString))
            {
                query = this.SummaryQueryJoin();
            }
            else
            {
                // For a group with SQL, summary tags are narrowed through their structure: type 2
                // keeps one structure id and type 1 excludes it. Types 0 and below add no join.
                if (this.m_filter.SummaryTagType > 0)
                {
                    // Note: Filter on StructureTag first before joining TagRef with StructureTag and then StructureType
                    query = this.m_group.SQLString + aaTag.structureTagJoins;

                    if (this.m_filter.SummaryTagType.Equals(2))
                    {
                        query += " and stp.StructureId = " + aaQueryBuilder.PlainSingleQuote(aaTag.idForStateSummaryTags);
                    }
                    else if (this.m_filter.SummaryTagType.Equals(1))
                    {
                        query += " and stp.StructureId != " + aaQueryBuilder.PlainSingleQuote(aaTag.idForStateSummaryTags);
                    }
                }
                else
                {
                    query = string.Empty;
                }
            }

            return query;
        }

        private string CursorName
        {
            get
            {
                // No cursor in advanced cfg; HTTP retrieval using 'TOP' and 'ID' unique column for tag names
                if (m_cursorName == null && m_server.UseHttp == false && m_count > m_prefetch)
                {
                    string cname = m_server.CreateCursorNoLock(this.CursorSqlStatement);
                    m_server.OpenCursorNoLock(cname);

                    // The name is stored only after the cursor has been opened, so a failed open
                    // leaves no name for Close to release.
                    m_cursorName = cname;
                }

                return m_cursorName;
            }
        }

        private string CursorSqlStatement
        {
            get
            {
                string query = string.Empty;
                if (m_server.IsVersion10Pt2OrHigher == true)
                {
                    string summarizingQuery = string.Empty;
                    // The group SQL is included in the cursor query only for negative summary
                    // types. Other types rely only on the summary join.
                    if (this.m_filter.SummaryTagType < 0)
                    {
                        summarizingQuery = m_group.SQLString;
                    }

                    query = aaTag.GetCursorQuery(
                        m_filter.WhereClause, // WHERE
                        m_filter.OrderByClause, // ORDER BY
                        summarizingQuery + this.SummaryQueryForPublicGroups() // GROUP
                    );
                }
                else
                {
                    query = "SELECT Tag.TagName, " + aaTag.BasicQuery + m_group.SQLString + m_filter.WhereClause + m_filter.OrderByClause;
                }
                return query;
            }
        }

        // In case that the sql is replicated, cursor is not supported anymore. We should just query tag one by one.
        private DataView FetchTagFromCursorNoLock(int position)
        {
            string querySQL =
                "DECLARE @tName as nvarchar(256) "
                + "DECLARE LOCAL_ACTIVEFACTORY_CURSOR CURSOR LOCAL SCROLL READ_ONLY FOR {0}"
                + " OPEN LOCAL_ACTIVEFACTORY_CURSOR "
                + " FETCH ABSOLUTE {1} FROM LOCAL_ACTIVEFACTORY_CURSOR "
                + " INTO @tName"
                + " CLOSE LOCAL_ACTIVEFACTORY_CURSOR "
                + " DEALLOCATE LOCAL_ACTIVEFACTORY_CURSOR "
                + " SELECT t1=@tName ";

            // Each call declares, fetches from, closes and deallocates its own local cursor. No
            // cursor state is kept between calls.
            DataView dv = m_server.CreateDataViewNoLock(string.Format(querySQL, this.CursorSqlStatement, position));
            return dv;
        }

        private void GetTopTags(
            ArrayList tags,
            int top,
            aaTag referenceTag,    // (Optional) tag used to query additional tags beyond this one
            string predicate)
        {
            // generate first part of query string
            string first = this.m_filter.WhereClauseFromReference(referenceTag);
            // The reference clause and the extra predicate are joined with AND when both exist. A
            // predicate on its own gets its own WHERE.
            if (first.Length > 0)
            {
                if (predicate.Length > 0)
                {
                    first += "AND " + predicate;
                }
            }
            else if (predicate.Length > 0)
            {
                first = "WHERE " + predicate;
            }

            string query = string.Empty;
            // generate full query string
            try
            {
                // Add the analog tag names to a list.
                Hashtable analogTags = new Hashtable();
                // Add the analog tag names to a list.
                System.Text.StringBuilder analogTagsBuilder = new System.Text.StringBuilder();
                // Add all tags to a list.
                System.Text.StringBuilder allTagsBuilder = new System.Text.StringBuilder();

                if (m_server.IsVersion10Pt2OrHigher == true)
                {
                    string inner = string.Empty;
                    if (this.m_filter.TagType == aaFilterTagType.Summary)
                    {
                        inner = aaTag.GetBasicTagInformationQuery(first, m_filter.OrderByClause, top, this.SummaryQueryForPublicGroups());
                    }
                    else
                    {
                        inner = aaTag.GetBasicTagInformationQuery(first, m_filter.OrderByClause, top, m_group.SQLString);
                    }

                    query = inner + m_filter.OrderByClause;
                }
                else
                {
                    query = "SELECT TOP " + top.ToString() + " Tag.TagName, " + aaTag.BasicQuery + m_group.SQLString + first + m_filter.OrderByClause;
                }

                DataView dv = m_server.CreateDataViewNoLock(query);

                foreach (DataRowView element in dv)
                {
                    aaTag t = new aaTag((string)element[0], m_server);
                    t.ReadFields(element);
                    tags.Add(t);
                    if (t.TypeAsTagType == aaTagType.Analog)
                    {
                        analogTags[t.Name] = t;

                        if (analogTagsBuilder.Length > 0)
                            analogTagsBuilder.Append(", ");
                        analogTagsBuilder.Append(aaQueryBuilder.SingleQuote(t.Name));
                    }

                    if (allTagsBuilder.Length > 0)
                        allTagsBuilder.Append(", ");
                    allTagsBuilder.Append(aaQueryBuilder.SingleQuote(t.Name));
                }

                if (m_server.IsVersion9OrHigher == true && analogTagsBuilder.Length > 0)
                {
                    string additionalQueryForAnalog = "SELECT "
                                                    + aaTag.AdditionalQueryForRequest
                                                    + "\n    WHERE TagName IN ("
                                                    + analogTagsBuilder
                                                    + ")";

                    // Query and populate the data for all tags, including the non analog ones
                    dv = m_server.CreateDataViewNoLock(additionalQueryForAnalog);
                    foreach (DataRowView element in dv)
                    {
                        aaTag tag = (aaTag)analogTags[(string)element[0]];
                        if (null != tag)
                        {
                            tag.AdditionalReadFields(element, 1);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogWarning("Exception in GetTopTags : " + e);
                Logger.LogInfo("Query used in GetTopTags : " + query);
            }

        }

        private string SummaryQueryJoin()
        {
            string summaryTagQuery = string.Empty;

            if (this.m_filter.SummaryTagType.Equals(1))
            {
                summaryTagQuery = aaTag.SummaryQuery + "5 ";
            }
            else if (this.m_filter.SummaryTagType.Equals(2))
            {
                summaryTagQuery = aaTag.SummaryQuery + "19 ";
            }

            return summaryTagQuery;
        }

        private int GetTagIndex(aaTag tag)
        {
            string query = string.Empty;
            // count tags before the given one
            if (m_server.IsVersion10Pt2OrHigher == true)
            {
                string trefCriteria = m_filter.WhereClauseFromReference(tag);

                //  When tag is a Summary Tag, we do not join groups table and use custom joins for querying whereresult
                string common = "" + m_filter.IOAddressJoins + m_filter.HierarchicalNameJoin;
                if (this.m_filter.TagType == aaFilterTagType.Summary)
                {
                    common = common + this.SummaryQueryForPublicGroups();
                }
                else
                {
                    //  When tag is not a Summary Tag, we use group table and join TagRef
                    common = common + this.m_group.SQLString;
                }
                common = common + trefCriteria;

                // Without hierarchical names, the count runs straight on Tag. Otherwise the joins
                // go into a derived table named Tag, so the outer COUNT keeps the same shape.
                if (string.IsNullOrEmpty(m_filter.HierarchicalNameJoin))
                {
                    string countTagTable = " SELECT TagCount = COUNT(Tag.TagName) FROM {0} Tag {1}";
                    //  when not using HNames, only GenericName needs to be stored or shipped back and forth
                    query = string.Format(countTagTable, string.Empty, common);
                }
                else
                {
                    string innerHierarchicalName = "( Select Tag.TagName, " + aaTag.HierachicalNameSelectQuery + " from Tag " + common + " )";
                    string countTagTable = " SELECT TagCount = COUNT(Tag.TagName) FROM {0} Tag {1}";
                    query = string.Format(countTagTable, innerHierarchicalName, string.Empty);
                }
            }
            else
            {
                query = "SELECT TagCount=COUNT(*) FROM Tag " + aaTag.IOAddressJoins + m_group.SQLString + m_filter.WhereClauseFromReference(tag);
            }

            int numTagsBefore = m_server.ExecuteSingleIntValueCommandNoLock(query);

            // remaining tags included the current one, so subtract 1
            return m_count - numTagsBefore - 1;
        }

        /// <summary>
        /// Get a tag object for expression tag string 
        /// </summary>
        /// <param name="expressionString"></param>
        /// <returns></returns>
        public aaTag GetTagExpression(string expressionString)
        {
            aaTag tag = new aaTag(expressionString, m_server);
            return tag;
        }

        private aaTag FetchFromCursor(int position)
        {
            try
            {
                System.Data.DataView dv = null;
                if (CursorName != null)
                {
                    dv = m_server.CreateDataViewNoLock("FETCH ABSOLUTE " + position.ToString() + " FROM " + CursorName);
                }
                else
                {
                    dv = FetchTagFromCursorNoLock(position);
                }

                // If the position has no row, indexing the view throws. The handler below then
                // logs the error and returns null.
                System.Data.DataRowView row = dv[0];
                aaTag t = new aaTag((string)row[0], m_server);
                t.FillIn();

                // Feeds with a server 9 or higher
                if (m_server.IsVersion9OrHigher == true && t.TypeAsTagType == aaTagType.Analog)
                {
                    // Add the analog tag names to a list.
                    System.Text.StringBuilder analogTagsBuilder = new System.Text.StringBuilder();
                    analogTagsBuilder.Append(aaQueryBuilder.SingleQuote(t.Name));

                    string additionalQueryForAnalog = "SELECT "
                                                    + aaTag.AdditionalQueryForRequest
                                                    + "\n    WHERE TagName IN ("
                                                    + analogTagsBuilder
                                                    + ")";

                    dv = m_server.CreateDataViewNoLock(additionalQueryForAnalog);
                    if (dv.Count > 0)
                    {
                        row = dv[0];
                        t.AdditionalReadFields(row, 1);
                    }


                }

                return t;
            }
            catch (Exception e)
            {
                Logger.LogError("Error fetching data from Cursor. Error: " + e.ToString());
            }
            return null;
        }

        private int FindTag(int startingIndex, int endingIndex, string startsWith, bool exactMatch)
        {
            // (CursorName == null) => retrieving tag names via 'TOP'; DAServer / CSV File / Mirrored SQL / HTTP retrieval
            // In this condition, we would not be able to leverage the index from cache to query the requested tag.
            if (CursorName == null)
            {
                // Both sides are uppercased with the invariant culture, and the comparison also
                // ignores case, so matching never depends on the current culture. An exact match
                // compares the whole name.
                startsWith = startsWith.ToUpper(CultureInfo.InvariantCulture);
                for (int i = startingIndex; i < endingIndex; i++)
                {
                    string name = (m_filter.UseHierarchicalName ? this.GetTag(i).HierarchicalName : this.GetTag(i).Name).ToUpper(CultureInfo.InvariantCulture);
                    if (exactMatch ? name == startsWith : name.StartsWith(startsWith, StringComparison.OrdinalIgnoreCase))
                        return i;
                }

                return -1;
            }

            // This moves to the tag just before the range, because GetTopTags returns only tags
            // that come after its reference tag. Starting at 0 gives -1 and no reference, so the
            // search begins at the first tag.
            --startingIndex;

            aaTag startTag = TagInCache(startingIndex);
            // If the tag before the range is not cached, it is read by absolute position, which
            // counts from 1.
            if (startTag == null && startingIndex >= 0)
            {
                // This means, a tag in the middle of the list has to be found!
                // If we have a valid Cursor then can find the tag as per index
                startTag = FetchFromCursor(startingIndex + 1);
            }

            const int cUseFindTagInfo = 1;
            ArrayList firstTags = new ArrayList();
            if (m_filter.UseHierarchicalName)
            {
                if (exactMatch)
                {
                    // An exact match passes the name to LIKE without a trailing wildcard. A prefix
                    // match appends %.
                    this.GetTopTags(firstTags, cUseFindTagInfo, startTag, aaTag.HierachicalNameComputation + " LIKE " + aaSqlTools.SingleQuote(startsWith) + " ");
                }
                else
                {
                    this.GetTopTags(firstTags, cUseFindTagInfo, startTag, aaTag.HierachicalNameComputation + " LIKE " + aaSqlTools.SingleQuote(startsWith + "%") + " ");
                }
            }
            else
            {
                if (exactMatch)
                {
                    this.GetTopTags(firstTags, cUseFindTagInfo, startTag, "Tag.TagName LIKE " + aaSqlTools.SingleQuote(startsWith) + " ");
                }
                else
                {
                    this.GetTopTags(firstTags, cUseFindTagInfo, startTag, "Tag.TagName LIKE " + aaSqlTools.SingleQuote(startsWith + "%") + " ");
                }
            }
            if (firstTags.Count > 0)
            {
                int index = this.GetTagIndex((aaTag)firstTags[0]);
                // A match at or past the end of the range is treated as not found, so each half of
                // the wrap-around search stays inside its own range.
                if (index < endingIndex)
                {
                    return index;
                }
            }
            return -1;
        }

        #region tag cache operations
        private aaTag TagInCache(int index)
        {
            aaTag tag = (aaTag)m_cache[index];
            if (tag != null)
            {
                // last used tag goes to the end of the list
                this.m_lru.Remove(index);
                this.m_lru.Add(index);
            }
            return tag;
        }

        private void UpdateCache(int index, aaTag t)
        {
            // When the LRU list is full, the least recently used tag is evicted before the new one
            // is stored, so the cache holds at most MaxCachedTags entries.
            if (m_lru.Count >= m_maxCachedTags)
            {
                // remove least recently used tag.
                int ltu = (int)m_lru[0];
                m_lru.RemoveAt(0);
                m_cache.Remove(ltu);
            }

            // re-add the tag so it goes to the most recently used spot.
            aaTag tag = this.TagInCache(index);
            if (tag == null)
            {
                m_cache.Add(index, t);
                m_lru.Add(index);
            }
            else
            {
                m_cache[index] = t;
            }
        }

        #endregion tag cache operations

    }
}
