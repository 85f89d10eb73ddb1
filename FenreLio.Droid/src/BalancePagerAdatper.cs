/*
 * Supplies a two-page fragment pager: page 0 is the balance tab and page 1 the history tab, each
 * titled by an upper-cased localized string. Each fragment that is created or handed back by the
 * base class is recorded in an array, so GetFragment can return the live page for an index.
 */
namespace FenreLio.Droid
{
	using System;
	using Android.Content;
	using Android.Support.V4.App;
	using Java.Lang;

	class BalancePagerAdatper : FragmentPagerAdapter
	{
		Android.Support.V4.App.FragmentManager fm;
		Context context;
		const int fragmentsCount = 2;
		Fragment[] fragments = new Fragment[fragmentsCount];

		public BalancePagerAdatper(Android.Support.V4.App.FragmentManager fm, Context context) : base(fm)
		{
			this.fm = fm;
			this.context = context;
		}

		public override int Count { get { return fragmentsCount; } }

		public override Fragment GetItem(int position)
		{
			switch (position)
			{
				case 0:
					fragments[0] = new PageTabBalance();
					return fragments[0];

				case 1:
					fragments[1] = new PageTabBalanceHistory();
					return fragments[1];
			}
			return null;
		}

		public override Java.Lang.Object InstantiateItem(Android.Views.ViewGroup container, int position)
		{
			// The base class may return a fragment already held by the fragment manager without
			// calling GetItem, so the slot is overwritten here to keep GetFragment pointing at the
			// attached instance.
			fragments[position] = (Fragment)base.InstantiateItem(container, position);
			return fragments[position];
		}

		/// <summary>
		/// Returns null for a page not yet instantiated; an index outside 0..1 throws
		/// IndexOutOfRangeException.
		/// </summary>
		public Fragment GetFragment(int idx)
		{
			return fragments[idx];
		}

		public override ICharSequence GetPageTitleFormatted(int position)
		{
			switch (position)
			{
				case 0: return new Java.Lang.String(context.Resources.GetString(Resource.String.balance_tab_balance).ToUpper());
				case 1: return new Java.Lang.String(context.Resources.GetString(Resource.String.balance_tab_history).ToUpper());
			}
			return base.GetPageTitleFormatted(position);
		}		
	}
}
