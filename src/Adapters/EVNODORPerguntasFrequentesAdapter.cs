/*
 * Feeds an ExpandableListView with one group per frequently asked question item. Each group row
 * shows the question text, and its single child row shows the answer. Both row kinds are inflated
 * from layouts only when no recycled view is supplied. Each bind hides one extra widget of its
 * layout. Group and child ids are their positions, and the list is told these ids are stable.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Util;
using Android.Views;
using Android.Widget;
using RaltaTor.Models;
using System;
using System.Collections.Generic;

namespace RaltaTor.Adapters
{
    class EVNODORPerguntasFrequentesAdapter : BaseExpandableListAdapter
    {
        protected Activity context;
        protected List<EVNODORPerguntaFrequente> items = new List<EVNODORPerguntaFrequente>();

        public EVNODORPerguntasFrequentesAdapter(Activity context, List<EVNODORPerguntaFrequente> items)
        {
            this.context = context;
            this.items = items;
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
            // Every question has exactly one child, its answer, so groupPosition is ignored and
            // each group expands to a single row.
            return 1;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            View view = convertView;

            if (view == null)
                view = context.LayoutInflater.Inflate(Resource.Layout.listaPerguntasFrequentesResposta, null);

            TextView pergunta = view.FindViewById<TextView>(Resource.Id.textViewPerguntasFrequentesResposta);
            // The answer comes from the same item as the group, indexed by groupPosition;
            // childPosition is always 0 here because GetChildrenCount returns 1.
            pergunta.Text = items[groupPosition].resposta;

            ImageView image = view.FindViewById<ImageView>(Resource.Id.imageViewHcsPerguntasFrequentesResposta);
            // The image in the answer layout is hidden on every bind, recycled views included, so
            // it never appears in this list.
            image.Visibility = ViewStates.Gone;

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
                view = context.LayoutInflater.Inflate(Resource.Layout.listaPerguntasFrequentesPergunta, null);

            EVNODORPerguntaFrequente item = items[position];

            TextView pergunta = view.FindViewById<TextView>(Resource.Id.textViewPerguntasFrequentesDescricao);
            pergunta.Text = item.dpergunta;

            TextView lblFooterItensPedido = view.FindViewById<TextView>(Resource.Id.lblFooterItensPedido);
            // The footer label in the question layout is hidden on every bind, so it never shows
            // here.
            lblFooterItensPedido.Visibility = ViewStates.Gone;

            return view;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override int GroupCount
        {
            // One group per item; an empty list gives an expandable list with no rows.
            get { return items.Count; }
        }

        public override bool HasStableIds
        {
            get { return true; }
        }
    }
}
