/*
 * Lists the user's orders for MeusPedidosActivity. Each row shows the order date, the id padded to
 * six digits with a # prefix, the total as currency, and the delivery weekday with its time
 * window. Tapping a row opens DetalharPedidoActivity for a result. The order id, subdominio, raw
 * date string and total go along as intent extras.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Models;

using System;

namespace RaltaTor.Adapters
{
    class ListaPedidosAdapter : BaseAdapter<Pedidos>
    {
        private readonly IList<Pedidos> _items;
        private readonly MeusPedidosActivity _context;

        public ListaPedidosAdapter(MeusPedidosActivity context, IList<Pedidos> items)
        {
            _items = items;
            _context = context;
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
            view = inflater.Inflate(Resource.Layout.linha_meus_pedidos, parent, false);

            LinearLayout listaMeusPedidosItem = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
            TextView listaMeusPedidosData = view.FindViewById<TextView>(Resource.Id.listaMeusPedidosData);
            TextView listaMeusPedidosId = view.FindViewById<TextView>(Resource.Id.listaMeusPedidosId);
            TextView listaMeusPedidosValor = view.FindViewById<TextView>(Resource.Id.listaMeusPedidosValor);
            TextView listaMeusPedidosDataEntrega = view.FindViewById<TextView>(Resource.Id.listaMeusPedidosDataEntrega);

            // dt_pedido is a string that DateTime.Parse must accept under the current culture,
            // otherwise building the row throws. It is shown with the full month name.
            listaMeusPedidosData.Text = DateTime.Parse(item.dt_pedido).ToString("dd MMMM yyyy");
            // e.g. id 1234 shows as "#001234".
            listaMeusPedidosId.Text = "#" + item.id_pedido.ToString().PadLeft(6, '0');
            listaMeusPedidosValor.Text = item.valor.ToString("C2");
            
            // Both times are cut to their first five characters, so each must be at least that
            // long.
            listaMeusPedidosDataEntrega.Text = item.ddia_semana_entrega + ", " + item.horario_ini_entrega.Substring(0, 5) + " às " + item.horario_fim_entrega.Substring(0, 5);

            listaMeusPedidosItem.Click += delegate
            {
                Intent intent = new Intent(_context, typeof(Activities.DetalharPedidoActivity));
                // PutExtra keeps each value's type, so the detail screen must read every extra
                // with the getter matching that type.
                intent.PutExtra("id_pedido", item.id_pedido);
                intent.PutExtra("subdominio", item.subdominio);
                intent.PutExtra("dt_pedido", item.dt_pedido);
                intent.PutExtra("vr_pedido", item.valor);
                // Request code 2 lets MeusPedidosActivity tell this result apart in its result
                // callback.
                _context.StartActivityForResult(intent, 2);
            };

            return view;
        }


        public override int Count
        {
            get { return _items.Count; }
        }

        public override Pedidos this[int position]
        {
            get { return _items[position]; }
        }
    }
}
