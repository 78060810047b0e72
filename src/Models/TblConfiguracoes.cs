/*
 * SQLite-net row in deliv_config; id_config auto-increments, id_cidade starts null and dcidade_uf
 * starts as "none/none".
 */
using SQLite;

namespace RaltaTor.Models
{
    [Table("deliv_config")]
    class TblConfiguracoes
    {
        [PrimaryKey, AutoIncrement]
        public int id_config { get; set; }
        public int? id_cidade { get; set; }
        public string dcidade_uf { get; set; } = "none/none";

    }
}
