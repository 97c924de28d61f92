using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// The fixed Guid identifies this interface to COM clients. Changing the Guid, or reordering or
    /// removing members, breaks clients built against the current layout, so new members go at the
    /// end.
    /// </summary>
    [
    ComVisible(true),
    Guid("B493B82E-3755-4e95-8C18-E4640BB5C45D")
    ]
    public interface IGroup
    {
        string Name
        {
            get;
        }
        
        /// <summary>
        /// Returns subgroups for a given group
        /// Only if subgroups are allowed
        /// The name space root group will have one subgroup,
        /// which will be a restricted group
        /// </summary>
        /// <returns>
        /// An array of subgroups if allowed</returns>
        IGroup[] GetGroups();

        /// <summary>
        /// Gets the associated server interface
        /// </summary>
        /// <returns>
        /// A server interface</returns>
        IServerInterface GetServer();
        
        /// <summary>
        /// Allows paste operation
        /// </summary>
        bool PasteAllowed
        {
            get;
        }

        /// <summary>
        /// Allows renaming the group
        /// </summary>
        bool RenamingAllowed
        {
            get;
        }

        /// <summary>
        /// Allows deletion of the group
        /// </summary>
        bool DeletionAllowed
        {
            get;
        }

        /// <summary>
        /// Allows additional tags in the group
        /// </summary>
        bool TagAdditionAllowed
        {
            get;
        }

        /// <summary>
        /// Allows subgroup creation within the group
        /// </summary>
        bool GroupAdditionAllowed
        {
            get;
        }

        string SQLString
        {
            get;
        }
    }
}
