/*
 * Plain record of an id_periodo with dperiodo text and banner_url.
 */
namespace RaltaTor.Models
{
    public class EVNODORPeriodoEspecial
    {
        public int id_periodo { get; set; }
        public string dperiodo { get; set; }
        public string banner_url { get; set; }
    }
}
