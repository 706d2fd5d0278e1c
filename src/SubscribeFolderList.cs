/*
 * Folder subscription answer, with helpers to find and compare folders. Folders are grouped into
 * GroupFolder entries. FolderSubscribeAnswer.FindFolder asks each group in list order and returns
 * the first folder whose rid and name both match. The Compare methods nest the same way, from
 * answer to group to folder, and compare lists by position.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuataVik
{
    public class FolderSubscribeRequest
    {
        public FolderSubscribeRequest()
        {
            this.function = FunctionId.FunctionId_SubFolder;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public string account { get; set; }
    }

    /// <summary>
    /// One folder. rid and name together are what the FindFolder lookups match on.
    /// </summary>
    public class Folder
    {
        public string folderId { get; set; }
        public BLFolderType type { get; set; }
        public string name { get; set; }
        public bool isLocalFolder { get; set; }

        public ulong rid { get; set; }

        /// <summary>
        /// Equal when it is the same object, or when every field matches. folderId is compared with
        /// the == operator, while name goes through StringUtil.StringCompare.
        /// </summary>
        public bool Compare(Folder otherFolder)
        {
            if (otherFolder == this)
            {
                return true;
            }

            return (otherFolder != null &&
                    otherFolder.folderId == this.folderId &&
                    otherFolder.type == this.type &&
                    0 == StringUtil.StringCompare(otherFolder.name, this.name) &&
                    otherFolder.isLocalFolder == this.isLocalFolder &&
                    otherFolder.rid == this.rid);
        }
    }

    public class GroupFolder
    {
        public int index { get; set; }

        public List<Folder> folders { get; set; }

        /// <summary>
        /// Returns the first folder in list order that has the given rid and name, or null when
        /// none matches.
        /// </summary>
        public Folder FindFolder(ulong rid, string name)
        {
            foreach (var folder in this.folders)
            {
                if (folder.rid == rid && 0 == StringUtil.StringCompare(name, folder.name))
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Groups are equal when index matches and their folder lists match position by position.
        /// Two null lists count as equal, and one null list counts as different. Example: with the
        /// same index, folders [A, B] against [B, A] gives false.
        /// </summary>
        public bool Compare(GroupFolder otherGroup)
        {
            if (otherGroup == this)
            {
                return true;
            }

            if (otherGroup != null && this.index == otherGroup.index)
            {
                if (this.folders != null && otherGroup.folders != null && this.folders.Count == otherGroup.folders.Count)
                {
                    for (int i = 0; i != this.folders.Count; i++)
                    {
                        if (!this.folders[i].Compare(otherGroup.folders[i]))
                        {
                            return false;
                        }
                    }
                }
                else if (this.folders == null && otherGroup.folders == null)
                {
                    
                }
                else
                {
                    return false;
                }
                return true;
            }
            return false;
        }

    }

    public class FolderSubscribeAnswer
    {
        public FolderSubscribeAnswer()
        {
            this.function = FunctionId.FunctionId_SubFolder;
        }

        public FunctionId function { get; set; }

        public int packetId { get; set; }

        public ErrorAnswer error { get; set; }

        public List<GroupFolder> groups { get; set; }

        public Folder FindFolder(ulong rid, string name)
        {
            foreach (var group in this.groups)
            {
                var folder = group.FindFolder(rid, name);
                if (folder != null)
                {
                    return folder;
                }
            }
            return null;
        }

        /// <summary>
        /// Compares this answer's groups with the given list. The same reference, including both
        /// being null, gives true. One null list or differing counts gives false. Otherwise groups
        /// are compared by position.
        /// </summary>
        public bool Compare(List<GroupFolder> otherGroups)
        {
            if (otherGroups == this.groups)
            {
                return true;
            }
            if (this.groups != null && otherGroups != null && this.groups.Count == otherGroups.Count)
            {
                for (int i = 0; i != this.groups.Count; i++)
                {
                    if (!this.groups[i].Compare(otherGroups[i]))
                    {
                        return false;
                    }
                }
                return true;
            }
            return false;
        }
    }
}
