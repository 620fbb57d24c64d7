/*
 * Pairs an API address with the name of a database server.
 */
namespace SymeRia.Models
{
    public class ServiceInfoModel
    {
        public string ApiUrl { get; set; }
        public string DatabaseServerName { get; set; }
    }
}
