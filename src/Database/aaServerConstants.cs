using System;
using System.Xml.Serialization;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
	/// <summary>
	/// Contains constants used by aaServer and it's sub items.
	/// </summary>
    [Guid("2C30F4D7-231A-4a96-AF03-6E93D435DB86")]
    [ComVisible(true)]
	public sealed class aaServerConstants
	{
        // should be a constant but that will not pass from a dll to interop.
        public static readonly bool DEFAULTUSETRUSTEDCONNECTION = false;

        //must be a constant for metadata of database.  literals are acceptable
        //for interop compatability
        public static readonly string Runtime = "Runtime";
		public static readonly String DEFAULTUSERNAME = "" ;
		public static readonly String DEFAULTPASSWORD = "";
		public static readonly String DEFAULTVIRTUALDIRECTORYNAME = "Historian/v1";
		public static readonly String DEFAULTBASEURLADDRESS = "https://online.example/";
		/// <summary>
		/// The dots between the octets are not escaped, so they match any character. The pattern
		/// requires a host followed by a colon and a port, with an optional trailing slash or
		/// backslash.
		/// </summary>
		public static readonly String ONPREMISEURLPATTERN = "(([0-9]{1,3}.){3}([0-9]{1,3})|localhost:[0-9]|([a-zA-Z0-9][a-zA-Z0-9\\-]{0,61}[a-zA-Z0-9])|b\\[a-z]{A-Z}+):((\\d+)|(\\d+(\\\\|\\/)))$";

    }

}
