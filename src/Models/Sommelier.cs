/*
 * Plain record of five descriptive text fields; temperatura1 and temperatura2 are nullable ints,
 * so either value can be absent.
 */
namespace RaltaTor.Models
{
    public class Sommelier
    {
        public string dpais { get; set; }
        public string dregiao { get; set; }
        public string dtipo_uva { get; set; }
        public string armonizacao { get; set; }
        public int? temperatura1 { get; set; }
        public int? temperatura2 { get; set; }
        public string vinicula { get; set; }
    }
}
