/*
 * Plain record of one order's header, delivery address, fees, rating and delivery slot, together
 * with its item, add-on, part and option lists.
 */
using System.Collections.Generic;

namespace RaltaTor.Models
{
    public class Pedido
    {
        public string dt_pedido { get; set; }
        public string status { get; set; }
        public string forma_pagto { get; set; }
        public string logradouro_entrega { get; set; }
        public string numero_lograd_entrega { get; set; }
        public string bairro_lograd_entrega { get; set; }
        public double taxa_entrega { get; set; }
        public double vr_desconto { get; set; }
        public string datareg_finalizado { get; set; }
        /// <summary>
        /// Nullable, so an order without a rating holds null rather than 0.
        /// </summary>
        public int? avaliacao_pontuacao { get; set; }
        public int modo_entrega { get; set; }
        public List<TblPedidoItens> itens { get; set; }
        public List<TblPedidoItensAdicionais> adicionais { get; set; }
        public List<TblPedidoItensPartes> partes { get; set; }
        /// <summary>
        /// Only opcoes starts as an empty list; itens, adicionais and partes stay null unless the
        /// data supplies them, so code that walks them has to check for null.
        /// </summary>
        public List<TblPedidoItensOpcoesEVNODOR> opcoes { get; set; } = new List<TblPedidoItensOpcoesEVNODOR>();
        public int favorito { get; set; }
        public string ddia_semana_entrega { get; set; }
        public string horario_ini_entrega { get; set; }
        public string horario_fim_entrega { get; set; }
        public string dt_entrega { get; set; }
    }
}
