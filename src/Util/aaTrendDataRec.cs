/*
 * Holds one trend sample with a settable tag name, value, time and quality.
 */
using System;

namespace ElleLix.HistClient.Util
{
	public class aaTrendDataRec
	{
		private string m_tagName;
		private double m_value;
		private DateTime m_time;
        private int m_quality;

		public aaTrendDataRec( string tagName, double value, DateTime time )
		{
			m_tagName = tagName;
			m_value = value;
			m_time = time;
        }

        /// <summary>
        /// The constructor does not set quality, so it reads 0 until assigned.
        /// </summary>
        public int Quality
        {
            get { return m_quality; }
            set { m_quality = value; }
        }

		public string TagName
		{
			get { return m_tagName; }
			set { m_tagName = value; }
		}

		public double Value
		{
			get { return m_value; }
			set { m_value = value; }
		}

		public DateTime Time
		{
			get { return m_time; }
			set { m_time = value; }
		}
	}

}
