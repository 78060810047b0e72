/*
 * Lists the user's addresses with their delivery fee, numbered from 1. Tapping a row opens the
 * delivery-schedule screen for that address. Addresses with no fee are shown in red as not served,
 * with the schedule link and icon hidden, and their taps do nothing. The tapped address is passed
 * to EVNODORHorariosEnderecoActivity as a JSON string extra named "EnderecoJson".
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Models;
using System;
using System.Collections.Generic;
using Java.Lang;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace RaltaTor.Adapters
{
    class ListaTaxasUsuarioAdapter : BaseAdapter<Endereco>
    {
        readonly IList<Endereco> _items;
        readonly Context _context;

        public ListaTaxasUsuarioAdapter(Context context, IList<Endereco> items)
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
            if (view == null) // no view to re-use, create new
                view = new View(_context);

            LayoutInflater inflater = LayoutInflater.FromContext(_context);
            view = inflater.Inflate(Resource.Layout.EVNODORListaTaxasUsuario, parent, false);

            // The context must be a EVNODORHorariosTaxasActivity. Any other context throws
            // InvalidCastException here.
            var parentActivity = (EVNODORHorariosTaxasActivity)_context;

            LinearLayout llLista = view.FindViewById<LinearLayout>(Resource.Id.llLista);
            TextView lblEndereco = view.FindViewById<TextView>(Resource.Id.lblEndereco);
            TextView lblTitulo = view.FindViewById<TextView>(Resource.Id.lblTitulo);
            TextView lblValor = view.FindViewById<TextView>(Resource.Id.lblValor);
            TextView txtVerHorarios = view.FindViewById<TextView>(Resource.Id.imageView1);
            ImageView btnClose = view.FindViewById<ImageView>(Resource.Id.btnClose);


            // Titles are 1-based: position 0 shows "Endereço #1".
            lblTitulo.Text = "Endereço #" + (position + 1).ToString();
            lblEndereco.Text = item.PrintEnderecoCompleto();
            // A null fee marks an address outside the delivery area. A fee of 0 still counts as
            // served and is shown as a zero currency amount.
            if(item.vr_taxa_entrega == null)
            {
                lblValor.SetTextColor(Color.ParseColor("#FF0000"));
                lblValor.Text = "Não entregamos";

                txtVerHorarios.Visibility = ViewStates.Gone;
                btnClose.Visibility = ViewStates.Gone;
            }
            else
            {
                lblValor.SetTextColor(Color.ParseColor("#000000"));
                // The nullable fee is cast to double here because this branch runs only when it is
                // not null.
                lblValor.Text = ((double)item.vr_taxa_entrega).ToString("C2");

                // Visibility is set in both branches so each row gets its own state and none
                // carries over from an earlier bind.
                txtVerHorarios.Visibility = ViewStates.Visible;
                btnClose.Visibility = ViewStates.Visible;
            }

            // The handler checks the fee again so rows without delivery do nothing when tapped.
            // The address is serialized with Newtonsoft.Json so the next activity can rebuild it
            // from the string extra.
            llLista.Click += delegate {
                if (item.vr_taxa_entrega == null) return;
                Intent intent = new Intent(parentActivity, typeof(EVNODORHorariosEnderecoActivity));
                intent.PutExtra("EnderecoJson", Newtonsoft.Json.JsonConvert.SerializeObject(item));
                
                parentActivity.StartActivity(intent);
            };

            return view;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override Endereco this[int position]
        {
            get { return _items[position]; }
        }
    }
}
