/*
 * Plain record of an integer icon with title and amount as strings.
 */
namespace RaltaTor.Models
{
    public class EVNODORSecoes
    {
        public int icon { get; set; }
        public string title { get; set; }
        public string amount { get; set; }
    }
}
