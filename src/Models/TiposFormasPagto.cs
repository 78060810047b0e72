/*
 * TiposFormasPagto groups FormasPagto entries under a payment type id and name; each FormasPagto
 * holds a tipo_pagto, a bandeira id and name, and an image name.
 */
using System.Collections.Generic;

namespace RaltaTor.Models
{
    class TiposFormasPagto
    {
        public int id_tipo_pagto { get; set; }
        public string dtipo_pagto { get; set; }
        public List<FormasPagto> formas_pagto { get; set; }
    }

    public class FormasPagto
    {
        public int tipo_pagto { get; set; }
        public string id_bandeira_cartao { get; set; }
        public string dbandeira { get; set; }
        public string nome_img { get; set; }
    }
}
