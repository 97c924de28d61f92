/*
 * Orders best-fit intervals for List.BinarySearch. A record whose start time falls in the other
 * record's start-to-end range compares equal, so a search record carrying only a time finds the
 * interval containing it.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ElleLix.HistClient.Util
{
    [DataContract]
    public class aaTrendDataBestFitComparer : IComparer<aaTrendDataBestFit>
    {
        public int Compare(aaTrendDataBestFit x, aaTrendDataBestFit y)
        {
            if (ReferenceEquals(x, y))
            {
                return 0;
            }

            // Null sorts before any record.
            if (x == null)
            {
                return -1;
            }

            if (y == null)
            {
                return 1;
            }

            if ((DateTime.Compare(y.m_timeStart, x.m_timeStart) >= 0) &&
                (DateTime.Compare(y.m_timeStart, x.m_timeEnd) <= 0))
            {
                return 0;
            }

            return x.m_timeStart.CompareTo(y.m_timeStart);
        }
    }
}
