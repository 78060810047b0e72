/*
 * Lists delivery time slots for EscolherHorarioActivity as radio buttons. Each row's text combines
 * the weekday, the date, and hour and minute of the start and end times. A volume limit is added
 * when max_volumes is positive. A tap hands the slot to the activity's SelecionarHorario.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    class ListaHorariosEntregaAdapter : BaseAdapter<HorariosEntrega>
    {
        private readonly IList<HorariosEntrega> _items;
        private readonly EscolherHorarioActivity _context;

        public ListaHorariosEntregaAdapter(EscolherHorarioActivity context, IList<HorariosEntrega> items)
        {
            _items = items;
            _context = context;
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
            view = inflater.Inflate(Resource.Layout.linha_horarios_entrega, parent, false);

            RadioButton card_itens_carrinho_opcao = view.FindViewById<RadioButton>(Resource.Id.card_itens_carrinho_opcao);

            // Substring(0, 5) keeps the first five characters, e.g. "08:00:00" becomes "08:00". A
            // time string shorter than five characters throws here.
            string texto = item.ddia_semana_entrega + " (" + item.dt_entrega + "), de " + item.horario_ini_entrega.Substring(0,5) + " às " + item.horario_fim_entrega.Substring(0, 5);
            // Zero or a negative max_volumes leaves out the limit line.
            if (item.max_volumes > 0)
            {
                texto += "\nAté " + item.max_volumes.ToString() + " volumes";
            }
            card_itens_carrinho_opcao.Text = texto;
            // The handler is added only when the button has no listener yet, so one button never
            // gets duplicate handlers.
            if (!card_itens_carrinho_opcao.HasOnClickListeners)
            {
                card_itens_carrinho_opcao.Click += delegate {
                    _context.SelecionarHorario(item);
                };
            }
            // This is a reference comparison with the activity's current choice. Checks move only
            // when the rows are redrawn.
            card_itens_carrinho_opcao.Checked = (item == _context.horarioEscolhido);
            
            return view;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override HorariosEntrega this[int position]
        {
            get { return _items[position]; }
        }
    }
}
