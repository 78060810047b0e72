/*
 * Lists a user's discount coupons with alternating row backgrounds. A coupon counts as used once
 * id_pedido is set. Each row shows the coupon id padded to six digits, whether the coupon was
 * used, and a description built from the discount type and the store it is limited to. Tapping a
 * row opens a cancelable dialog. The dialog explains where an unused coupon can be applied, or
 * when, in which order and at which store a used one was spent.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    class ListaCuponsUsuarioAdapter : BaseAdapter<CuponsDesconto>
    {
        private readonly IList<CuponsDesconto> _items;
        private readonly Context _context;

        public ListaCuponsUsuarioAdapter(Context context, IList<CuponsDesconto> items)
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
            view = inflater.Inflate(Resource.Layout.linha_lista_cupons, parent, false);

            LinearLayout card_cupons_container = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
            TextView card_cupons_titulo = view.FindViewById<TextView>(Resource.Id.card_cupons_titulo);
            TextView card_cupons_descr = view.FindViewById<TextView>(Resource.Id.card_cupons_descr);
            TextView card_cupons_usado = view.FindViewById<TextView>(Resource.Id.card_cupons_usado);

            // PadLeft fills to six characters with zeros, e.g. id 42 becomes "Cupom 000042". Ids
            // with six or more digits are left unchanged.
            card_cupons_titulo.Text = "Cupom " + item.id_voucher.ToString().PadLeft(6, '0');
            // A null id_pedido means the coupon is unused. Unused coupons get green text and used
            // ones black.
            card_cupons_usado.Text = item.id_pedido == null ? "Não" : "Sim";
            card_cupons_usado.SetTextColor(item.id_pedido == null ? Color.ParseColor("#005500") : Color.Black);

            // Even positions are white and odd ones light grey, which gives striped rows.
            card_cupons_container.SetBackgroundColor(position % 2 == 0
                ? Color.ParseColor("#FFFFFF")
                : Color.ParseColor("#EEEEEE"));

            // tipo_desconto 1 shows valor as a number with two decimals followed by %. Any other
            // type shows it as currency in the current culture. A null empresa_usar_em makes the
            // text say the coupon works in any store.
            card_cupons_descr.Text = "Este Cupom vale "
                + (item.tipo_desconto == 1 ? item.valor.ToString("N2") + "%" : item.valor.ToString("C2"))
                + " de desconto para ser usado no carrinho "
                + (item.empresa_usar_em == null ? "de qualquer estabelecimento do RaltaTor" : "do estabelecimento " + item.empresa_usar_em);

            card_cupons_container.Click += delegate {
                var alert = new Android.App.AlertDialog.Builder(_context);
                // In the used branch, dt_pedido.Value must hold a date whenever id_pedido is set,
                // otherwise reading it throws when the row is tapped.
                alert.SetMessage(item.id_pedido == null ? "Você ainda não utilizou este cupom. Este cupom poderá ser utilizado no carrinho "
                                            + (item.empresa_usar_em == null ? "de qualquer estabelecimento do RaltaTor" : "do estabelecimento " + item.empresa_usar_em)
                                            : "Você utilizou este cupom em " + item.dt_pedido.Value.ToString("dd/MM/yy HH:mm") + " no pedido Cód. " + item.id_pedido.ToString().PadLeft(6, '0') + " no estabelecimento " + item.empresa_usado_em);
                alert.SetCancelable(true);
                // The OK button only writes to the console. The dialog itself closes after any
                // button press.
                alert.SetPositiveButton("OK", (object s2, DialogClickEventArgs e2) => {
                    System.Console.Write("Botao OK pressionado");
                });

                alert.Show();
            };

            return view;
        }


        public override int Count
        {
            get { return _items.Count; }
        }

        public override CuponsDesconto this[int position]
        {
            get { return _items[position]; }
        }
    }
}
