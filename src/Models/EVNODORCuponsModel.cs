/*
 * Plain record holding valor and id_voucher, both kept as strings.
 */
namespace RaltaTor.Models
{
    public class EVNODORCuponsModel
    {
        public string valor { get; set; }
        public string id_voucher { get; set; }
    }
}
