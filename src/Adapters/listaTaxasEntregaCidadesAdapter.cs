/*
 * Lists delivery fees by neighbourhood, grouped under city labels in an ExpandableListView. Groups
 * are the caller's label list, and each group's children are the fee entries whose dcidade_uf
 * equals that label. Children are filtered from the flat list in its original order on every count
 * and bind. Each child row shows the neighbourhood and one of three fee texts: none, free, or a
 * currency amount.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Exception = System.Exception;
using Object = Java.Lang.Object;

namespace RaltaTor.Adapters
{
    class listaTaxasEntregaCidadesAdapter : BaseExpandableListAdapter
    {
        protected Activity context;
        protected List<TaxasEntrega> items = new List<TaxasEntrega>();
        protected List<string> grupos = new List<string>();

        public listaTaxasEntregaCidadesAdapter(Activity context, List<string> grupos, List<TaxasEntrega> items)
        {
            this.context = context;
            this.grupos = grupos;
            this.items = items;
        }

        /// <summary>
        /// Both lists are replaced together so labels and entries match. Nothing is redrawn until
        /// the list view is notified or rebound.
        /// </summary>
        public void UpdateItems(List<string> grupos, List<TaxasEntrega> items)
        {
            this.grupos = grupos;
            this.items = items;
        }

        public override Object GetChild(int groupPosition, int childPosition)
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
            // A group with no matching entry has 0 children; matching is exact string equality.
            return items.Where(x => x.dcidade_uf == grupo).ToArray().Count();
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View view = convertView;
            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.listaTaxasEntrega, null);

            string grupo = grupos[groupPosition];
            // This applies the same filter as GetChildrenCount, so childPosition stays within the
            // filtered array.
            var taxas = items.Where(x => x.dcidade_uf == grupo).ToArray();

            TextView lblLocal = view.FindViewById<TextView>(Resource.Id.lblLocal);
            TextView lblValor = view.FindViewById<TextView>(Resource.Id.lblValor);

            lblLocal.Text = taxas[childPosition].dbairro;
            // A null fee shows grey "SEM ENTREGA", and 0 shows green "GRÁTIS". Any other value
            // shows in green as currency with two decimals, e.g. 7.5 with the culture's symbol and
            // separator.
            if(taxas[childPosition].vr_taxa == null)
            {
                lblValor.Text = "SEM ENTREGA";
                lblValor.SetTextColor(Color.ParseColor("#CCCCCC"));
            }
            else
            {
                lblValor.Text = taxas[childPosition].vr_taxa == 0 ? "GRÁTIS" : ((double)taxas[childPosition].vr_taxa).ToString("C2");
                // Both branches set the color so a recycled row never keeps the color of another
                // row.
                lblValor.SetTextColor(Color.ParseColor("#228B22"));
            }
            

            return view;
        }

        public override Object GetGroup(int groupPosition)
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
                view = context.LayoutInflater.Inflate(Resource.Layout.listaTaxasEntregaCidadeGrupo, null);

            // The title is the group label exactly as the caller supplied it.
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
            get { return grupos.Count; }
        }

        public override bool HasStableIds
        {
            get { return true; }
        }
    }
}
