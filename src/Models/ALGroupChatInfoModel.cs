/*
 * Plain data holders for one group chat and its per-member entries, with no logic of their own.
 * ALGroupChatInfoModel keeps several parallel views of membership: string lists of keys and ids, a
 * list of ALGroupUserModel entries and a list of ALUserModel entries. Nothing here keeps those
 * lists in step with each other or with userCount. Unset lists stay null and unset numbers and
 * booleans stay zero or false.
 */
using System.Collections.Generic;

namespace SymeRia.Models
{
    public class ALGroupChatInfoModel
    {
        public int id { get; set; }
        public string clientGroupId { get; set; }
        public string name { get; set; }
        public string adminId { get; set; }
        public List<string> memberUserKeys { get; set; }
        public List<string> membersId { get; set; }
        public List<string> removedMembersId { get; set; }
        public int unreadCount { get; set; }
        public int type { get; set; }
        public long createdAtTime { get; set; }
        public long deletedAtTime { get; set; }
        public int userCount { get; set; }
        public List<ALGroupUserModel> groupUsers { get; set; }
        public List<ALUserModel> users { get; set; }
        public List<string> childKeys { get; set; }
        public List<string> childClientGroupIds { get; set; }
    }

    /// <summary>
    /// Per-member entry inside a group, carrying that member's flags, counters and creation time.
    /// </summary>
    public class ALGroupUserModel
    {
        public string id { get; set; }
        public int status { get; set; }
        public int role { get; set; }
        public string userId { get; set; }
        public bool deleted { get; set; }
        public bool connected { get; set; }
        public long createdAtTime { get; set; }
        public int unreadCount { get; set; }
        public bool deactivated { get; set; }
    }
}
