/*
 * Builds the account menu for ContaFragment, one row per MenuItem with its icon and title. Tapping
 * a row fades it and then acts on item.activity. If no activity is set, the tap logs out: it
 * clears the stored user through LoginHelper and has the fragment rebuild the menu. LoginActivity
 * is started through the fragment for a result. Any other activity type is started directly from
 * the context.
 */
using System.Collections.Generic;

using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Activities;
using RaltaTor.Fragments;
using RaltaTor.Helpers;
using RaltaTor.Models;

namespace RaltaTor.Adapters
{
    class ListaMenuAdapter : BaseAdapter<MenuItem>
    {
		IList<MenuItem> _items;
		Context _context;
		ContaFragment _fragment;

		public ListaMenuAdapter(Context context, ContaFragment fragment, IList<MenuItem> items)
		{
			this._items = items;
            this._context = context;
			this._fragment = fragment;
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
			view = inflater.Inflate(Resource.Layout.linha_menu, parent, false);

            LinearLayout rowRoot = view.FindViewById<LinearLayout>(Resource.Id.rowRoot);
            ImageView imageViewPerfilMenu = view.FindViewById<ImageView>(Resource.Id.imageViewPerfilMenu);
            TextView textViewPerfilMenu = view.FindViewById<TextView>(Resource.Id.textViewPerfilMenu);

            imageViewPerfilMenu.SetImageResource(item.imageResource);
            textViewPerfilMenu.Text = item.titulo;

            rowRoot.Click += delegate 
            {
                rowRoot.StartAnimation(new Android.Views.Animations.AlphaAnimation(1F, 0.3F));

                if (item.activity == null)
                {
                    // The cast requires the context given to the constructor to be an Activity.
                    // Any other Context throws here when a logout row is tapped.
                    var activity = (Android.App.Activity)_context;
                    LoginHelper LoginHelper = new LoginHelper(activity);
                    LoginHelper.ClearUsuario(activity.Application);
                    // The menu is rebuilt after clearing, so the rows reflect the logged-out
                    // state.
                    _fragment.recarregaMenu();
                    return;
                }

                if (item.activity.Equals(typeof(LoginActivity)))
                {
                    // Starting from the fragment routes the result to the fragment's own result
                    // callback with request code 1.
                    _fragment.StartActivityForResult(new Intent(_context, item.activity), 1);
                    return;
                }
                // Other entries open without a request code, so no result comes back for them.
                _context.StartActivity(new Intent(_context, item.activity));
            };


			return view;
		}


		public override int Count
		{
			get { return _items.Count; }
		}

		public override MenuItem this[int position]
		{
			get { return _items[position];  }
		}
    }
}
