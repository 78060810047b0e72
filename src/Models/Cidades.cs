/*
 * Plain record of an id with dcidade, uf and duf strings; its only constructor sets the first
 * three and leaves duf null.
 */
namespace RaltaTor.Models
{
    class Cidades
    {
        public int id_cidade { get; set; }
        public string dcidade { get; set; }
        public string uf { get; set; }
        public string duf { get; set; }

        public Cidades(int id_cidade, string dcidade, string uf)
        {
            this.id_cidade = id_cidade;
            this.dcidade = dcidade;
            this.uf = uf;
        }
    }
}
