/*
 * Data holder for a response whose status and generation time accompany a list of group chat
 * records.
 */
using System.Collections.Generic;

namespace SymeRia.Models
{
    public class ALGroupChatExistingModel
    {
        public string status { get; set; }
        public long generatedAt { get; set; }
        public List<ALGroupChatInfoModel> response { get; set; }
    }
}
