/*
 * Helpers shared by the product lists. Card maps a product model to an adapter row. VerProduto
 * builds the intent for the product screen, or returns null after a toast when the product is out
 * of stock, so callers must check for null before starting it. FalhaConexao shows a dialog that
 * can't be dismissed and whose only button runs the caller's retry action.
 */
using System;
using Android.App;
using Android.Content;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Models;
using Newtonsoft.Json;

namespace RaltaTor.Helpers
{
    /// <summary>
    /// What the product lists of the home, the search and a section's detail share.
    /// </summary>
    public static class ProdutosHelper
    {
        /// <summary>The product as a row of EVNODORProdutosAdapter.</summary>
        public static EVNODORProdutos Card(Models.Produtos p)
        {
            // image is the product code plus ".jpg", so cproduto "123" gives "123.jpg"; the other
            // fields are copied unchanged.
            return new EVNODORProdutos
            {
                image = p.cproduto + ".jpg",
                product = p.dprodweb,
                price = p.preco_venda,
                originalPrice = p.preco_original,
                estoque_atual = p.estoque_atual,
                periodo_especial = p.periodo_especial,
                sommelier = p.sommelier
            };
        }

        /// <summary>
        /// VerProdutoActivity with the extras it reads (id_lista > 0: adds to that shopping list); null, with a
        /// toast, for a product out of stock.
        /// </summary>
        public static Intent VerProduto(Activity activity, Models.Produtos p, EVNODORPeriodoEspecial periodoEspecial, int id_lista = 0)
        {
            // Zero or negative stock both count as unavailable.
            if (p.estoque_atual <= 0)
            {
                Toast.MakeText(activity, "Produto indisponível no momento.", ToastLength.Short).Show();
                return null;
            }

            Intent i = new Intent(activity, typeof(VerProdutoActivity));
            i.PutExtra("id_produto", p.id_produto);
            i.PutExtra("cproduto", p.cproduto);
            i.PutExtra("dprodweb", p.dprodweb);
            i.PutExtra("preco_venda", p.preco_venda);
            i.PutExtra("preco_original", p.preco_original);
            i.PutExtra("id_grupo", p.id_grupo);
            i.PutExtra("fracionada", p.fracionada);
            // Extras hold only simple values, so the options list travels as a JSON string; null
            // options become "null".
            i.PutExtra("opcoesJson", JsonConvert.SerializeObject(p.opcoes));
            i.PutExtra("periodo_especial_produto", p.periodo_especial);
            // The optional extras below are added only when they have a value, so the receiving
            // screen finds the key missing rather than holding null.
            if (periodoEspecial != null)
                i.PutExtra("periodo_especial", JsonConvert.SerializeObject(periodoEspecial));
            // limite_por_pedido is nullable; the cast runs only after the null check.
            if (p.limite_por_pedido != null)
                i.PutExtra("limite_por_pedido", (int)p.limite_por_pedido);
            if (p.sommelier != null)
                i.PutExtra("sommelier", JsonConvert.SerializeObject(p.sommelier));
            // An id_lista of 0 or less adds no extra, which is the default case of not adding to a
            // list.
            if (id_lista > 0)
                i.PutExtra("id_lista", id_lista);
            return i;
        }

        /// <summary>The "Falha na Conexão" dialog; "Tentar novamente" repeats the load.</summary>
        public static void FalhaConexao(Activity activity, Action tentarNovamente)
        {
            var alert = new AndroidX.AppCompat.App.AlertDialog.Builder(activity);
            alert.SetTitle("Falha na Conexão");
            // Back and outside taps do nothing, so the user must press the button, which closes
            // the dialog and runs tentarNovamente.
            alert.SetCancelable(false);
            alert.SetMessage("Não foi possível obter dados. Por favor, verifique sua conexão com a Internet e tente novamente. Se persistir, entre em contato.");
            // Each press runs the action once; a caller such as asyncLoadHorarios shows a new
            // dialog if the retry fails again.
            alert.SetPositiveButton("Tentar novamente", (sender, e) => tentarNovamente());
            alert.Show();
        }
    }
}
