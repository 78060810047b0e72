/*
 * EVNODORFormasPagamentos pairs a string title and amount with a list of FormasPagto entries;
 * EVNODORFormaPgt has the same four fields as FormasPagto, but that list does not use it.
 */
using System.Collections.Generic;

namespace RaltaTor.Models
{
    public class EVNODORFormasPagamentos
    {
        public string title { get; set; }
        public string amount { get; set; }
        public List<FormasPagto> formas_pagto { get; set; }
    }

    class EVNODORFormaPgt
    {
        public int tipo_pagto { get; set; }
        public string id_bandeira_cartao { get; set; }
        public string dbandeira { get; set; }
        public string nome_img { get; set; }
    }
}
