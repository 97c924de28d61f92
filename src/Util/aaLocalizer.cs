using System;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Threading;
using System.Collections;

namespace ElleLix.HistClient.Util
{
	/// <summary>
	/// Hands out one shared ResourceManager wrapper per resource name.
	/// </summary>
	public class aaLocalizer : IDisposable
	{
		ResourceManager m_resourceManager;
		private static Hashtable s_resourceManagers = new Hashtable();

		private aaLocalizer( string resourceName, Assembly a )
		{
			m_resourceManager = new ResourceManager( resourceName, a );
		}

		/// <summary>
		/// The instance is shared by every caller of GetLocalizer, so disposing it only releases the
		/// loaded resource sets; the manager reloads them on the next lookup.
		/// </summary>
		void IDisposable.Dispose()
		{
			m_resourceManager.ReleaseAllResources();
		}

		public static aaLocalizer GetLocalizer( string resourceName )
		{
			// This must run in this method so it captures the assembly that called GetLocalizer.
			Assembly callingAssembly = Assembly.GetCallingAssembly();
			lock( s_resourceManagers )
			{
				// Every call sets the thread's UI culture to its formatting culture, so resource
				// lookups follow the regional settings of the calling thread.
				Thread.CurrentThread.CurrentUICulture = Thread.CurrentThread.CurrentCulture;
				// search for existing object

				aaLocalizer localizer = (aaLocalizer)s_resourceManagers[resourceName];

				// if there isn't any, then create new object of it 
				if( localizer == null )
				{
					localizer = new aaLocalizer( resourceName, callingAssembly );
					// The cache is keyed by name only. The first caller's assembly supplies the
					// resources, and later callers from other assemblies share that manager.
					s_resourceManagers.Add( resourceName, localizer );
				}
				return localizer;
			}
		}

		/// <summary>
		/// Localize a String and format it using supplied parameters.
		/// </summary>
		/// <param name="name">Name of the String to localize and format.</param>
		/// <param name="arg0">Parameter used for formatting.</param>
		/// <returns>The localized and formatted version of parameter "name"</returns>
		public string Format( string name, object arg0 ) { return string.Format( GetString( name ), arg0 ); }

		/// <summary>
		/// Localize a String and format it using supplied parameters.
		/// </summary>
		/// <param name="name">Name of the String to localize and format.</param>
		/// <param name="arg0">First parameter used for formatting.</param>
		/// <param name="arg1">Second parameter used for formatting.</param>
		/// <returns>The localized and formatted version of parameter "name"</returns>
		public string Format( string name, object arg0, object arg1 ) { return string.Format( GetString( name ), arg0, arg1 ); }

		/// <summary>
		/// Localize a String and format it using supplied parameters.
		/// </summary>
		/// <param name="name">Name of the String to localize and format.</param>
		/// <param name="arg0">First parameter used for formatting.</param>
		/// <param name="arg1">Second parameter used for formatting.</param>
		/// <param name="arg2">Third parameter used for formatting.</param>
		/// <returns>The localized and formatted version of parameter "name"</returns>
		public string Format( string name, object arg0, object arg1, object arg2 ) { return string.Format( GetString( name ), arg0, arg1, arg2 ); }

		/// <summary>
		/// Localize a String and format it using supplied parameters.
		/// </summary>
		/// <param name="name">Name of the String to localize and format.</param>
		/// <param name="arg0">First parameter used for formatting.</param>
		/// <param name="arg1">Second parameter used for formatting.</param>
		/// <param name="arg2">Third parameter used for formatting.</param>
		/// <param name="arg3">Fourth parameter used for formatting.</param>
		/// <returns>The localized and formatted version of parameter "name"</returns>
		public string Format( string name, object arg0, object arg1, object arg2, object arg3 ) { return string.Format( GetString( name ), new object[]{arg0, arg1, arg2, arg3} ); }

		/// <summary>
		/// Localize a String and format it using supplied parameters.
		/// </summary>
		/// <param name="name">Name of the String to localize and format.</param>
		/// <param name="args">Parameters used for formatting.</param>
		/// <returns>The localized and formatted version of parameter "name"</returns>
		public string Format( string name, params object[] args ) { return string.Format( GetString( name ), args ); }

		/// <summary>
		/// Localize a String.
		/// </summary>
		/// <param name="name">Name of the String to localize.</param>
		/// <returns>The localized version of parameter "name"</returns>
		public string GetString( string name )
		{
			// A missing name raises a trace assertion and returns null. The Format overloads then
			// throw ArgumentNullException from string.Format.
			string s = ResourceManager.GetString( name );
			Trace.Assert( s != null, "Missing resource!", "'" + name + "' not found!" );
			return s;
		}

		/// <summary>
		/// Access to the internally used ResourceManager.
		/// </summary>
		public ResourceManager ResourceManager { get { return m_resourceManager; } }
	}
}
