/*
 * Shows the account menu in a ListView, which recarregaMenu builds according to whether
 * LoginHelper holds a user. The menu is rebuilt in OnStart and again when the login opened as
 * request 1 returns, so the entries match the session after sign-in or sign-out.
 */
using System.Collections.Generic;
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Adapters;
using RaltaTor.Helpers;
using RaltaTor.Models;

namespace RaltaTor.Fragments
{
    /// <summary>
    /// The account tab: the account menu, whose entries depend on whether a user is logged in.
    /// </summary>
    public class ContaFragment : AndroidX.Fragment.App.Fragment
    {
        LoginHelper LoginHelper;
        ListView listaMenu;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.conta, null);

            // Kept for recarregaMenu, which asks it for the user on every rebuild.
            LoginHelper = new LoginHelper(Activity);

            listaMenu = view.FindViewById<ListView>(Resource.Id.listaMenu);

            return view;
        }

        /// <summary>
        /// Rebuilt each time the tab shows, so a login, logout or change made on another screen is seen.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();
            recarregaMenu();
        }

        public void recarregaMenu()
        {
            Usuario usuario = LoginHelper.GetUsuario();
            // Signed in, the list has eight entries: five account ones, then Sobre, Termos de Uso
            // and Sair. Signed out, it has three: Entrar, Sobre and Termos de Uso.
            var itens = new List<MenuItem>();

            if (usuario != null)
            {
                itens.Add(new MenuItem { titulo = "Meus Pedidos", imageResource = Resource.Drawable.ic_menu_pedidos, activity = typeof(MeusPedidosActivity) });
                itens.Add(new MenuItem { titulo = "Meus Endereços", imageResource = Resource.Drawable.ic_menu_enderecos, activity = typeof(SelecionarEnderecoActivity) });
                itens.Add(new MenuItem { titulo = "Meus Cartões", imageResource = Resource.Drawable.ic_menu_cartoes, activity = typeof(MeusCartoesActivity) });
                itens.Add(new MenuItem { titulo = "Cupons de Desconto", imageResource = Resource.Drawable.ic_menu_cupons, activity = typeof(CuponsDescontoActivity) });
                itens.Add(new MenuItem { titulo = "Alterar Dados", imageResource = Resource.Drawable.ic_menu_dados, activity = typeof(AlterarDadosCadActivity) });
            }
            else
            {
                itens.Add(new MenuItem { titulo = "Entrar", imageResource = Resource.Drawable.ic_menu_entrar, activity = typeof(LoginActivity) });
            }

            // Shown in both states, after the entries that depend on the state.
            itens.Add(new MenuItem { titulo = "Sobre", imageResource = Resource.Drawable.ic_menu_sobre, activity = typeof(SobreActivity) });
            itens.Add(new MenuItem { titulo = "Termos de Uso", imageResource = Resource.Drawable.ic_menu_termos, activity = typeof(TermosActivity) });

            // A null activity is the logout entry (ListaMenuAdapter).
            if (usuario != null)
                itens.Add(new MenuItem { titulo = "Sair", imageResource = Resource.Drawable.ic_menu_sair, activity = null });

            // A new adapter each time, given this fragment along with the list.
            listaMenu.Adapter = new ListaMenuAdapter(Activity, this, itens);
        }

        /// <summary>
        /// The result code is not checked, so a cancelled login also rebuilds the menu, which then
        /// shows the same entries as before.
        /// </summary>
        public override void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            // Request 1: the login opened by the "Entrar" entry.
            if (requestCode == 1)
                recarregaMenu();
        }
    }
}
