/*
 * Plain record of a group's id, name, photo and icon names, with qtde_ofertas kept as a string.
 */
namespace RaltaTor.Models
{
    public class Categorias
    {
        public int id_grupo { get; set; }
        public string dgrupo { get; set; }
        public string nome_foto { get; set; }
        public string nome_icone { get; set; }
        public string qtde_ofertas { get; set; }
    }
}
