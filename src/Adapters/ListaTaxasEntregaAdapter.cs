/*
 * Lists delivery fees, one row per TaxasEntrega, showing dbairro and a fee label. The label is
 * grey "SEM ENTREGA" when no fee is set, and a green "GRÁTIS" or currency amount otherwise.
 * UpdateItems swaps the list in place, and later redraws and Count read the new list.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using RaltaTor.Models.Repositories;

namespace RaltaTor.Adapters
{
    class ListaTaxasEntregaAdapter : BaseAdapter<TaxasEntrega>
    {
        private IList<TaxasEntrega> _items;
        private readonly Context _context;
        public CarrinhoRepository _CarrinhoRep;

        public ListaTaxasEntregaAdapter(Context context, IList<TaxasEntrega> items)
        {
            _items = items;
            _context = context;
        }

        /// <summary>
        /// Accepts a List, which is narrower than the constructor's IList. The new list is used
        /// from the next redraw on, because only the field changes here.
        /// </summary>
        public void UpdateItems(List<TaxasEntrega> items)
        {
            this._items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;

            if (view == null)
            {
                view = new View(_context);
            }

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            view = inflater.Inflate(Resource.Layout.linha_taxas_entrega, parent, false);

            TextView card_taxa_entrega_bairro = view.FindViewById<TextView>(Resource.Id.card_taxa_entrega_bairro);
            TextView card_taxa_entrega_valor = view.FindViewById<TextView>(Resource.Id.card_taxa_entrega_valor);

            card_taxa_entrega_bairro.Text = item.dbairro;
            // A null fee means no delivery and shows grey text. Zero shows "GRÁTIS", and any other
            // value is shown as currency in green, e.g. 7.5 with two decimals in the current
            // culture.
            if (item.vr_taxa == null)
            {
                card_taxa_entrega_valor.Text = "SEM ENTREGA";
                card_taxa_entrega_valor.SetTextColor(Color.ParseColor("#CCCCCC"));
            }
            else
            {
                // The comparison with zero is true only when vr_taxa holds zero. .Value cannot
                // throw here, because the null case went to the branch above.
                card_taxa_entrega_valor.Text = item.vr_taxa == 0 ? "GRÁTIS" : item.vr_taxa.Value.ToString("C2");
                card_taxa_entrega_valor.SetTextColor(Color.ParseColor("#228B22"));
            }

            return view;
        }


        public override int Count
        {
            get { return _items.Count; }
        }

        public override TaxasEntrega this[int position]
        {
            get { return _items[position]; }
        }
    }


}
