/*
 * A class with no members, so its instances carry no data.
 */
namespace SymeRia.Models
{
    public class ALUserDetailListModel
    {
    }
}
