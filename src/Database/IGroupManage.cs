using System;
using System.Runtime.InteropServices;

namespace ElleLix.HistClient.Database
{
    /// <summary>
    /// Editing extension of IGroup with its own Guid. The same COM layout rule applies: keep the
    /// Guid and member order, and append new members.
    /// </summary>
    [
    ComVisible(true),
    Guid("B2CA778D-F0D7-4cd5-B013-24A76D457376")
    ]
    public interface IGroupManage : IGroup
    {
        /// <summary>
        /// Returns the type of the tag
        /// </summary>
        int ObjectType { get;}

        void Rename(string newName);

        /// <summary>
        /// Adds a tag to this groups tag-contents list
        /// </summary>
        /// <param name="name"></param>
        void AddTag(string name);

        /// <summary>
        /// Returns IGroupManage rather than IGroup, so the group found can be edited further
        /// without a cast.
        /// </summary>
        IGroupManage FindGroup(string name);

        void AddGroup(string newName);

        void RemoveTag(string name);

        /// <summary>
        /// Deletes a subgroup
        /// </summary>
        void Delete();

        string GroupTagTable
        {
            get;
        }

        string GroupNameSpaceTable
        {
            get;
        }
    }
}
