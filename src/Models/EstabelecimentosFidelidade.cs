/*
 * Internal plain record joining an establishment's identity fields with three fid_ settings and
 * the counters qtde_pedidos and vr_pedidos, with no logic of its own.
 */
namespace RaltaTor.Models
{
    class EstabelecimentosFidelidade
    {
        public int id_cliente { get; set; }
        public string empresa { get; set; }
        public string ramo_atuacao { get; set; }
        public string subdominio { get; set; }
        public string logo_cliente { get; set; }

        public int fid_qtde_pedidos_consecutivos { get; set; }

        public int fid_tipo_premiacao { get; set; }
        public double fid_valor_premiacao { get; set; }

        public int qtde_pedidos { get; set; }
        public double vr_pedidos { get; set; }

    }
}
