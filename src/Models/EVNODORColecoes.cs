/*
 * Plain record of an id_colecao with its photo name, dcolecao text and integer ordem.
 */
namespace RaltaTor.Models
{
    public class EVNODORColecoes
    {
        public int id_colecao { get; set; }
        public string nome_foto { get; set; }
        public string dcolecao { get; set; }
        public int ordem { get; set; }
    }
}
