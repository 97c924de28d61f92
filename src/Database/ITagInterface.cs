using System;
using System.Data.SqlClient;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// Tag interface
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
	[Guid("5F400F4E-920D-443b-BF71-140918369110")]
    [ComVisible(true)]
	public interface ITagInterface
    {
        /// <summary>
        /// Gets the date created.
        /// </summary>
        string DateCreated { get; }

        /// <summary>
        /// Gets the description.
        /// </summary>
        string Description { get; }

        /// <summary>
        /// Gets the IO address.
        /// </summary>
        string IOAddress { get; }

        /// <summary>
        /// Gets the maximum raw.
        /// </summary>
        double MaxRaw { get; }

        /// <summary>
        /// Gets the minimum raw.
        /// </summary>
        double MinRaw { get; }

        /// <summary>
        /// Gets the minimum EU.
        /// </summary>
        double MinEU { get; }

        /// <summary>
        /// Gets the maximum EU.
        /// </summary>
        double MaxEU { get; }

        /// <summary>
        /// Gets the mode.
        /// </summary>
        string Mode { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        string Name { get;  }

        /// <summary>
        /// Gets the server.
        /// </summary>
        IServerBase Server { get;  }

        /// <summary>
        /// Gets the type.
        /// </summary>
        string Type { get; }

        /// <summary>
        /// Gets the type of the tag.
        /// </summary>
        aaTagType TypeAsTagType { get; }

        /// <summary>
        /// Gets the units.
        /// </summary>
        string Units { get; }

        /// <summary>
        /// Gets the message0.
        /// </summary>
        string Message0 { get; } 

        /// <summary>
        /// Gets the message1.
        /// </summary>
        string Message1 { get; } 

        /// <summary>
        /// Gets the type of the raw.
        /// </summary>
        int RawType { get; } 

        /// <summary>
        /// Gets the name of the hierarchical.
        /// </summary>
        string HierarchicalName { get; }
    }
}
