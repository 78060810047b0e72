/*
 * Groups cities by state in an ExpandableListView. The caller supplies the ordered group labels
 * and a flat list of cities, and each group's children are the cities whose duf equals that label.
 * Child counts and child rows filter the flat list again on every call and keep its order, so both
 * agree on which city sits at each child position. Group rows show an up chevron when the
 * isExpandable flag is true and a dropdown arrow otherwise.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaltaTor.Adapters
{
    class listaEstadosCidadesAdapter : BaseExpandableListAdapter
    {
        protected Activity context;
        protected List<RaltaTor.Models.Cidades> items = new List<RaltaTor.Models.Cidades>();
        protected List<string> grupos = new List<string>();

        public listaEstadosCidadesAdapter(Activity context, List<string> grupos, List<RaltaTor.Models.Cidades> items)
        {
            this.context = context;
            this.items = items;
            this.grupos = grupos;
        }

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return null;
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }

        public override int GetChildrenCount(int groupPosition)
        {
            string grupo = grupos[groupPosition];
            // A label with no matching city yields 0 children; matching is exact, case-sensitive
            // string equality.
            return items.Where(x => x.duf == grupo).ToArray().Count();
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.listaCidade, null);

            string grupo = grupos[groupPosition];
            // This applies the same filter as GetChildrenCount. With cities A(SP), B(RJ), C(SP),
            // group "SP" has A at child 0 and C at child 1.
            var cidades = items.Where(x => x.duf == grupo).ToArray();

            TextView lblCidade = view.FindViewById<TextView>(Resource.Id.lblCidade);
            lblCidade.Text = cidades[childPosition].dcidade;

            return view;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return null;
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override View GetGroupView(int position, bool isExpandable, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.listaGrupoEstadosCidades, null);

            ImageView imgArrows = view.FindViewById<ImageView>(Resource.Id.imgArrows);
            // Both branches set the image, so a recycled group row never keeps the arrow of
            // another group.
            if (isExpandable)
                imgArrows.SetImageResource(Resource.Drawable.chevron_up_black_18dp);
            else
                imgArrows.SetImageResource(Resource.Drawable.dropdown_arrow);

            string grupo = grupos[position];

            TextView lblTitulo = view.FindViewById<TextView>(Resource.Id.lblTitulo);
            lblTitulo.Text = grupo;

            return view;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override int GroupCount
        {
            // Groups come only from the grupos list, so a city whose duf is not in it never
            // appears.
            get { return grupos.Count; }
        }

        public override bool HasStableIds
        {
            get { return true; }
        }
    }
}
