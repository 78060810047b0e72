/*
 * Plain record pairing an id_produto with a dopcao string.
 */
namespace RaltaTor.Models
{
    public class ProdutosOpcoesEVNODOR
    {
        public int id_produto { get; set; }
        public string dopcao { get; set; }
    }
}
