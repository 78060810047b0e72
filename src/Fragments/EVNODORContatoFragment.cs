/*
 * A contact screen whose radio group swaps the child fragment shown in fragment_container2.
 * Choosing radioLojas shows the stores fragment, and any other choice shows the "fale conosco"
 * fragment. The transactions go through ChildFragmentManager, so the nested fragments belong to
 * this fragment rather than to the activity.
 */
using System;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using AndroidX.Fragment.App;
using RaltaTor.Activities;
using RaltaTor.Helpers;
using RaltaTor.Models;
using Newtonsoft.Json;

namespace RaltaTor.Fragments
{
    public class EVNODORContatoFragment : AndroidX.Fragment.App.Fragment
    {
        public EVNODORContatoFragment()
        {
            // Keeps this instance across configuration changes instead of re-creating it.
            RetainInstance = true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View v = inflater.Inflate(Resource.Layout.evnodor_contato, null);

            RadioGroup radioGroup = v.FindViewById<RadioGroup>(Resource.Id.radioGroup);

            radioGroup.CheckedChange += (s, e) =>
            {
                FragmentTransaction fragmentTx = ChildFragmentManager.BeginTransaction();
                // Only radioLojas is tested, so every other checked id falls back to the "fale
                // conosco" fragment.
                if (e.CheckedId == Resource.Id.radioLojas)
                    fragmentTx.Replace(Resource.Id.fragment_container2, new EVNODORNossasLojasFragment());
                else
                    fragmentTx.Replace(Resource.Id.fragment_container2, new EVNODORFaleConoscoFragment());
                fragmentTx.Commit();
            };

            // Each time the view is created, the "fale conosco" fragment is placed in the
            // container before any radio change fires.
            FragmentTransaction fragmentTx2 = ChildFragmentManager.BeginTransaction();
            fragmentTx2.Replace(Resource.Id.fragment_container2, new EVNODORFaleConoscoFragment());
            fragmentTx2.Commit();

            return v;
        }

    }
}
