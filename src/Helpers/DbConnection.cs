/*
 * Opens a SQLite database file in the app's personal folder and exposes the connection for
 * creating tables and storing configuration. tryCreateDatabase should run before other queries so
 * that the tables exist. setConfigCidade keeps one configuration row, inserting or updating it
 * inside a transaction.
 */
using SQLite;
using System.IO;
using Environment = System.Environment;
using RaltaTor.Models;
using System.Linq;

namespace RaltaTor.Helpers
{
    class DbConnection
    {
        public SQLiteConnection db;

        public DbConnection()
        {
            var dbPath = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), "raltator_RaltaTor.db3");
            // The true argument makes sqlite-net store DateTime values as ticks.
            db = new SQLiteConnection(dbPath, true);
        }

        public void tryCreateDatabase()
        {
            // CreateTable only creates a missing table and adds missing columns, so calling this
            // at every start-up leaves existing data in place.
            db.CreateTable<TblConfiguracoes>();
            db.CreateTable<TblPedidoItens>();
            db.CreateTable<TblPedidoItensAdicionais>();
            db.CreateTable<TblPedidoItensPartes>();
            db.CreateTable<TblPedidoItensOpcoesEVNODOR>();
            db.CreateTable<Produtos>();
            db.CreateTable<TblEstabelecimentoAdicionais>();            
            db.CreateTable<TblEstabelecimentoParticoes>();
        }

        public SQLiteConnection getConnection()
        {
            return this.db;
        }

        public void setConfigCidade(int id_cidade, string dcidade_uf)
        {
            // Only the first row is read, and the read runs before the transaction; the insert
            // path runs only when the table is empty.
            TblConfiguracoes  config = db.Table<TblConfiguracoes>().FirstOrDefault();

            db.BeginTransaction();

            if (config == null)
            {
                config = new TblConfiguracoes();
                config.id_cidade = id_cidade;
                config.dcidade_uf = dcidade_uf;
                db.Insert(config);
            }
            else
            {
                config.id_cidade = id_cidade;
                config.dcidade_uf = dcidade_uf;
                db.Update(config);
            }

            db.Commit();
            // This closes the instance's connection, so any later query needs a new DbConnection.
            db.Close();
        }
    }
}
