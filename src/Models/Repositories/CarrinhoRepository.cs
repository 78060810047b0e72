using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using RaltaTor.Helpers;
using SQLite;

namespace RaltaTor.Models.Repositories
{
    /// <summary>
    /// The cart kept in the phone's SQLite file: items, and their parts, extras and options linked by
    /// id_pedido_item. The connection belongs to the caller and is not closed here.
    /// </summary>
    public class CarrinhoRepository
    {
        private SQLiteConnection db;

        public CarrinhoRepository(SQLiteConnection db, Context context)
        {
            this.db = db;
        }

        public List<TblPedidoItens> GetPedidoItens()
        {
            return db.Table<TblPedidoItens>().ToList();
        }

        public List<TblPedidoItensOpcoesEVNODOR> GetPedidoItensOpcoesEVNODOR()
        {
            return db.Table<TblPedidoItensOpcoesEVNODOR>().ToList();
        }

        public List<TblPedidoItensOpcoesEVNODOR> GetItemOpcoes(int id_pedido_item)
        {
            return db.Table<TblPedidoItensOpcoesEVNODOR>().Where(x => x.id_pedido_item == id_pedido_item).ToList();
        }

        public List<TblPedidoItensPartes> GetItemPartes(int id_pedido_item)
        {
            return db.Table<TblPedidoItensPartes>().Where(x => x.id_pedido_item == id_pedido_item).ToList();
        }

        public List<TblPedidoItensAdicionais> GetItemAdicionais(int id_pedido_item)
        {
            return db.Table<TblPedidoItensAdicionais>().Where(x => x.id_pedido_item == id_pedido_item).ToList();
        }

        /// <summary>
        /// The quantity of that product already in the cart, all its items together.
        /// </summary>
        public int GetProdutoLimitadoQtde(int id_produto)
        {
            return (int)db.Table<TblPedidoItens>().Where(x => x.id_produto == id_produto).ToList().Sum(x => x.qtde);
        }

        /// <summary>
        /// Inserts the item, then each part, extra and the option (any may be null) with the item's new
        /// id_pedido_item.
        /// </summary>
        public void AddItem(TblPedidoItens item, IList<TblPedidoItensPartes> partes, IList<TblPedidoItensAdicionais> adicionais, TblPedidoItensOpcoesEVNODOR opcao)
        {
            db.RunInTransaction(() =>
            {
                db.Insert(item);
                foreach (var parte in partes ?? new List<TblPedidoItensPartes>())
                {
                    parte.id_pedido_item = item.id_pedido_item;
                    db.Insert(parte);
                }
                foreach (var adicional in adicionais ?? new List<TblPedidoItensAdicionais>())
                {
                    adicional.id_pedido_item = item.id_pedido_item;
                    db.Insert(adicional);
                }
                if (opcao != null)
                {
                    opcao.id_pedido_item = item.id_pedido_item;
                    db.Insert(opcao);
                }
            });
        }

        public void UpdateItem(TblPedidoItens item)
        {
            db.Update(item);
        }

        /// <summary>
        /// Removes the item with its parts, extras and options; false when it was not in the cart or the
        /// database failed.
        /// </summary>
        public bool RemoveItem(TblPedidoItens item)
        {
            try
            {
                int removidos = 0;
                db.RunInTransaction(() =>
                {
                    db.Table<TblPedidoItensPartes>().Delete(x => x.id_pedido_item == item.id_pedido_item);
                    db.Table<TblPedidoItensAdicionais>().Delete(x => x.id_pedido_item == item.id_pedido_item);
                    db.Table<TblPedidoItensOpcoesEVNODOR>().Delete(x => x.id_pedido_item == item.id_pedido_item);
                    removidos = db.Delete(item);
                });
                return removidos > 0;
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Models.Repositories.CarrinhoRepository: RemoveItem", e);
                return false;
            }
        }

        /// <summary>
        /// Empties the cart: items, parts, extras and options.
        /// </summary>
        public bool Limpar()
        {
            try
            {
                db.RunInTransaction(() =>
                {
                    db.DeleteAll<TblPedidoItensPartes>();
                    db.DeleteAll<TblPedidoItensAdicionais>();
                    db.DeleteAll<TblPedidoItensOpcoesEVNODOR>();
                    db.DeleteAll<TblPedidoItens>();
                });
                return true;
            }
            catch (Exception e)
            {
                ExceptionTracking.logException("Models.Repositories.CarrinhoRepository: Limpar", e);
                return false;
            }
        }
    }
}
