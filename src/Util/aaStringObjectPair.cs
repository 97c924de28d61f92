/*
 * Pairs a display string with an arbitrary object; DisplayString, Name and ToString all return the
 * same string, so the pair renders as its text.
 */
using System;

namespace ElleLix.HistClient.Util
{
	public class aaStringObjectPair
	{
		private object m_object;
		private string m_string;
		
		public object Object
		{
			get { return m_object; }
		}

		public string DisplayString
		{
			get { return m_string; }
		}

		public string Name
		{
			get { return m_string; }
		}

		public aaStringObjectPair ( string source, object objectdata )
		{
			m_object = objectdata;
			m_string = source;
		}

		public override string ToString()
		{
			return DisplayString;
		}
	}
}
