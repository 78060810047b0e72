/*
 * Plain record of a subgroup's id, name, photo and icon names, and its qtde_produtos count.
 */
namespace RaltaTor.Models
{
    public class Subcategorias
    {
        public int id_subgrupo { get; set; }
        public string dsubgrupo { get; set; }
        public string nome_foto { get; set; }
        public int qtde_produtos { get; set; }
        public string nome_icone { get; set; }
    }
}
