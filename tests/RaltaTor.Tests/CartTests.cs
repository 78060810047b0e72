/*
 * Exercises CarrinhoRepository directly on the app's local database. It covers adding items with
 * their parts and options, counting a product across items, removing one item with its children,
 * and clearing the cart.
 */
using RaltaTor.Helpers;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;

namespace RaltaTor.Tests;

[Collection("app")]
public class CartTests
{
    [Fact]
    public void CartKeepsEachItemsChildrenUnderItsNewIdAndCountsAProductOverItsItems()
    {
        // Called only to set up a phone with an empty data folder before the database and
        // Application.Context are used.
        Backend.Phone();
        var db = new DbConnection();
        db.tryCreateDatabase();
        var carrinho = new CarrinhoRepository(db.getConnection(), Android.App.Application.Context);

        // As VerProdutoActivity does, the option is built before the item has its id.
        var pao = new TblPedidoItens(1005, "Pão Francês", 15.9, null, 2, "", "pao.jpg", 0, 5);
        // The option takes pao.id_pedido_item before AddItem gives the item its id. The lookups
        // below by the item's new id still find it, so AddItem moves the children to that id.
        carrinho.AddItem(pao, new[] { new TblPedidoItensPartes(0, 1006, "Meia dúzia", 8.0) }, null, new TblPedidoItensOpcoesEVNODOR(pao.id_pedido_item, "Bem assado"));
        carrinho.AddItem(new TblPedidoItens(1005, "Pão Francês", 15.9, null, 1, "", "pao.jpg", 0, 5), null, null, null);
        carrinho.AddItem(new TblPedidoItens(1003, "Leite Integral 1L", 4.79, null, 6, "", "leite.jpg", 0, null), null, null, null);

        Assert.Equal("Bem assado", Assert.Single(carrinho.GetItemOpcoes(pao.id_pedido_item)).dopcao);
        Assert.Single(carrinho.GetItemPartes(pao.id_pedido_item));
        // Both Pão Francês items count, 2 + 1 = 3; the milk is a different product.
        Assert.Equal(3, carrinho.GetProdutoLimitadoQtde(1005));

        Assert.True(carrinho.RemoveItem(pao));
        Assert.Empty(carrinho.GetPedidoItensOpcoesEVNODOR());
        Assert.Empty(carrinho.GetItemPartes(pao.id_pedido_item));
        Assert.Equal(1, carrinho.GetProdutoLimitadoQtde(1005));
        // A second removal of the same item finds nothing and returns false.
        Assert.False(carrinho.RemoveItem(pao));

        Assert.True(carrinho.Limpar());
        Assert.Empty(carrinho.GetPedidoItens());
    }
}
