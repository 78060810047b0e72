/*
 * Binds delivery time slots to a plain list and renders each slot as one text block. The block
 * holds the weekday, the date and the start and end hours, plus an optional line with a volume
 * limit. The adapter reads the caller's list directly and uses each row's position as its item id.
 */
using System;
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using Java.Lang;
using System.Collections.Generic;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace RaltaTor.Adapters
{
    class ListaConsultaHorariosEntregaAdapter : BaseAdapter<HorariosEntrega>
    {
        readonly IList<HorariosEntrega> _items;
        readonly Activity _context;

        public ListaConsultaHorariosEntregaAdapter(Activity context, IList<HorariosEntrega> items)
        {
            _items = items;
            _context = context;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var item = _items[position];

            View view = convertView;
            if(view == null) // no view to re-use, create new
                view = new View(_context);

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            // A fresh row is inflated on each call, using parent for layout parameters without
            // attaching it.
            view = inflater.Inflate(Resource.Layout.listaConsultaHorariosEntrega, parent, false);

            TextView dataEntrega = view.FindViewById<TextView>(Resource.Id.textViewItem1);

            // Each hour string is cut to its first five characters, e.g. "08:00:00" becomes
            // "08:00". A string shorter than five characters makes Substring throw
            // ArgumentOutOfRangeException.
            string texto = item.ddia_semana_entrega + " (" + item.dt_entrega + "), de " + item.horario_ini_entrega.Substring(0, 5) + " às " + item.horario_fim_entrega.Substring(0, 5);

            // The volume line appears only for a positive limit: max_volumes 20 appends "\nAté 20
            // volumes", while 0 or a negative value adds nothing.
            if (item.max_volumes > 0)
                texto += "\nAté " + item.max_volumes.ToString() + " volumes";

            dataEntrega.Text = texto;

            return view;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override HorariosEntrega this[int position]
        {
            get { return _items[position]; }
        }
    }
}
