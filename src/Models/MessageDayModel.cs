/*
 * Wraps a list of MessageModel in a property named messages.
 */
using System.Collections.Generic;

namespace SymeRia.Models
{
    public class MessageDayModel
    {
        public List<MessageModel> messages { get; set; }
    }
}
