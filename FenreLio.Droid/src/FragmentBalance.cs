/*
 * Hosts the balance screen as tabs backed by a ViewPager. Page switches are forwarded to the page
 * fragments that implement IFragmentLifecycle, so each one learns when it becomes, or stops being,
 * the visible tab.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    public class FragmentBalance : Fragment
    {
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View layout = inflater.Inflate(Resource.Layout.fragment_balance, container, false);

            TabLayout tabs = layout.FindViewById<TabLayout>(Resource.Id.memeber_balance_tabs);
            var viewPager = layout.FindViewById<ViewPager>(Resource.Id.tabviewpages);
            // ChildFragmentManager is used because the page fragments are nested inside this
            // fragment.
            var adapter = new BalancePagerAdatper(this.ChildFragmentManager, this.Context);
            viewPager.Adapter = adapter;
            viewPager.AddOnPageChangeListener(new PageChangeListener(adapter));
            tabs.SetupWithViewPager(viewPager);

            this.HasOptionsMenu = true;
            return layout;
        }

        public override void OnDestroyOptionsMenu()
        {
            base.OnDestroyOptionsMenu();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        class PageChangeListener : Java.Lang.Object, ViewPager.IOnPageChangeListener
        {
            public PageChangeListener(BalancePagerAdatper adapter)
            {
                this.adapter = adapter;
            }

            /// <summary>
            /// The newly selected page is resumed before the previous one is paused.
            /// currentPosition starts at 0, the page a ViewPager shows first. Pages that do not
            /// implement IFragmentLifecycle are skipped by the null-conditional calls.
            /// </summary>
            public void OnPageSelected(int position)
            {
                (adapter.GetFragment(position) as IFragmentLifecycle)?.OnResumeFragment();
                (adapter.GetFragment(currentPosition) as IFragmentLifecycle)?.OnPauseFragment();
                this.currentPosition = position;
            }

            int currentPosition = 0;

            BalancePagerAdatper adapter;

            public void OnPageScrollStateChanged(int state)
            {
            }

            public void OnPageScrolled(int position, float positionOffset, int positionOffsetPixels)
            {
            }
        }

    }
}
