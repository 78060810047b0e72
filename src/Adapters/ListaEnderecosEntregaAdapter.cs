/*
 * A list adapter of delivery addresses, used only inside SelecionarEnderecoActivity, since the
 * context is cast to that type on every draw. Each row shows a numbered title, the full address, a
 * selected marker, and the delivery fee or a "Não entregamos" notice. A row equal to the address
 * passed as selecionarNovoEndereco is marked and selected in the activity as it is drawn. A row
 * equal to the activity's current user address is only marked. Clicking a row either selects the
 * address, in select-only mode, or opens the activity's options for it.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Models;
using Java.Lang;
using AlertDialog = Android.App.AlertDialog;
using View = Android.Views.View;

namespace RaltaTor.Adapters
{
    class ListaEnderecosEntregaAdapter : BaseAdapter<Endereco>
    {
        private readonly IList<Endereco> _items;
        private readonly Context _context;
        /// <summary>
        /// When true, clicking a row selects its address and never opens the options.
        /// </summary>
        private bool _selectOnly;
        private Endereco _selecionarNovoEndereco;

        public ListaEnderecosEntregaAdapter(Context context, IList<Endereco> items, bool selectOnly, Endereco selecionarNovoEndereco = null)
        {
            _items = items;
            _context = context;
            _selectOnly = selectOnly;
            _selecionarNovoEndereco = selecionarNovoEndereco;
        }
        
        public override long GetItemId(int position)
        {
            // Ids are positions, so they shift when items are reordered.
            return position;
        }

        public override Android.Views.View GetView (int position, Android.Views.View convertView, ViewGroup parent)
        {
            var item = _items[position];
            var view = convertView ?? new View(_context);

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            // A new row is inflated on every call, replacing the view chosen just above. The click
            // handler below therefore lands on a fresh view each time.
            view = inflater.Inflate(Resource.Layout.rowEnderecoEntrega, parent, false);

            // An explicit cast, so a context of any other type throws InvalidCastException.
            var Activity = (SelecionarEnderecoActivity)_context;

            var rowRoot = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
            var txtTitleEndereco = view.FindViewById<TextView>(Resource.Id.txtTitleEndereco);
            var txtEndereco = view.FindViewById<TextView>(Resource.Id.txtEndereco);
            var txtSelecionado = view.FindViewById<TextView>(Resource.Id.txtSelecionado);
            var txtValorPrecoEntrega = view.FindViewById<TextView>(Resource.Id.txtValorPrecoEntrega);

            // Numbering is 1-based: position 0 shows "Endereço #1".
            txtTitleEndereco.Text = $"Endereço #{position + 1}";
            txtEndereco.Text = item.PrintEnderecoCompleto();

            //aqui ele verifica se o item selecionado é o que estava no parametro e ja seleciona ele no cliqueem vez de abrir as opcoesParaEndereco
            if (item.Equals(_selecionarNovoEndereco))
            {
                // This call runs whenever the list draws this row, not only once.
                txtSelecionado.Visibility = ViewStates.Visible;
                Activity.SelecionarEndereco(_selecionarNovoEndereco);
            }
            else if (item.Equals(Activity.GetUsuarioEndereco()))
            {
                txtSelecionado.Visibility = ViewStates.Visible;
            }
            else
            {
                txtSelecionado.Visibility = ViewStates.Gone;
            }

            //DesabilitaRowEEscreveNaoEntregamos
            if (item.vr_taxa_entrega != null)
            {
                // Rows with a fee are clickable, and the fee is shown in black.
                rowRoot.Clickable = true;
                txtValorPrecoEntrega.SetTextColor(Color.ParseColor("#000000"));
                // The fee is formatted with the current culture's currency
                // format, for example 7.5 becomes "R$ 7,50" under pt-BR.
                txtValorPrecoEntrega.Text = item.vr_taxa_entrega.Value.ToString("C2");
            }
            else
            {
                rowRoot.Clickable = false;
                txtValorPrecoEntrega.SetTextColor(Color.ParseColor("#FF0000"));
                txtValorPrecoEntrega.Text = "Não entregamos";
            }

            // Fades the row from full to 80% opacity as touch feedback before acting on the click.
            rowRoot.Click += (c, e) =>
            {
                rowRoot.StartAnimation(new Android.Views.Animations.AlphaAnimation(1.0f, 0.8f));
                if (_selectOnly)
                {
                    Activity.SelecionarEndereco(item);
                    return;
                }
                // The second argument is true only when this row's address equals the activity's
                // current user address.
                Activity.AbrirOpcoes(item, item.Equals(Activity.GetUsuarioEndereco()));
            };
            

            return view;
        }

        public override int Count
        {
            get { return _items.Count;}
        }

        public override Endereco this[int position]
        {
            get {return _items[position];}
        }
    }
}
