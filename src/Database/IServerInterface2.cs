using System;
using System.Data;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// Extends IServerInterface with tag paging. Existing members of the base interface keep their
    /// layout, and new members belong here.
    /// </summary>
    [
    Guid("b760142e-dcc8-4818-ab6f-457472acf636"),
    ComVisible(true),
    InterfaceType(ComInterfaceType.InterfaceIsDual)
    ]
    public interface IServerInterface2 : IServerInterface
    {
        // $odata.nexttoken value for getting continuation page of data in 
        // GetTags method.
        [DispId(0x60030001)]
        string NextODataToken { get; }

        /// <summary>
        /// Retrieves tag records from the attached server according to the 
        /// filter and token specified. To get the first group of tags pass 
        /// in a null for the token; to get subsequent page of tags pass 
        /// in the NextODataToken from the prior call to GetTags.
        /// </summary>
        /// <param name="group">Group from which the AF tags should be fetched
        /// </param>
        /// <param name="token">Odata nextToken (from prior GetTags call, if 
        /// data continuation is needed)
        /// </param>
        /// <param name="filter">Criteria to filter the set of tags 
        /// resulting from the call
        /// Save time by limiting returned values to requested tags</param>
        /// <returns>
        /// Set of the tags limited to the filter values selected.
        /// </returns>
        [DispId(0x60030002)]
        DataView GetTags(IGroup group, aaFilter filter, string token = null);

        /// <summary>
        /// Get token for loggedon user here. This is equivalent to 
        /// fbAccessToken in ElleLix.ICloudEffectors lib and some other 
        /// libs in the Cloud world
        /// </summary>
        [DispId(0x06003003)]
        string LoggedOnToken { get; }

        /// <summary>
        /// Retrieves the tag record for selected tag name on this server
        /// </summary>
        /// <param name="tagName">Name of tag</param>
        /// <returns>Tag details</returns>
        [DispId(0x06003004)]
        DataView GetTag(string tagName);

        /// <summary>
        /// Flag to inform SuiteLink bridge that it should not call REST path 
        /// even when client token is present
        /// </summary>
        [DispId(0x06003005)]
        bool RESTNotSupportedForAddin { get; set; }

        /// <summary>
        /// Retrieves minimal tag details for selected tags
        /// </summary>
        /// <param name="tagNames">List of tags in .ToUpper() format for 
        /// which details are needed</param>
        /// <returns>DataView containing tagname, friendly name & 
        /// data type details</returns>
        [DispId(0x06003006)]
        DataView GetTagsDetails(List<string> tagNames);
    }
}
