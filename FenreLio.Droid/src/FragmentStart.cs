/*
 * Shows the home screen tiles. Tapping a tile asks MainActivity to load the section whose menu id
 * equals the tile's view id. Tiles are collected from the direct LargeImageButton children of
 * llTiles when the view is created. Their click handlers are attached in OnResume and removed in
 * OnPause.
 */
using System;
using System.Collections.Generic;
using Android.OS;
using Android.Views;
using Android.Widget;

namespace FenreLio.Droid
{
    /// <summary>
    /// Главная: плитки разделов личного кабинета
    /// </summary>
    public class FragmentStart : Android.Support.V4.App.Fragment
    {
        List<LargeImageButton> listTile = new List<LargeImageButton>();
        MainActivity mainActivity;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.fragment_start, container, false);
            mainActivity = Activity as MainActivity;

            // id плитки - id пункта бокового меню, раздел которого она открывает
            var llTiles = view.FindViewById<LinearLayout>(Resource.Id.llTiles);
            // Cleared first because OnCreateView can run again for the same fragment instance,
            // which would otherwise add the tiles twice.
            listTile.Clear();
            for (int i = 0; i < llTiles.ChildCount; i++)
            {
                var tile = llTiles.GetChildAt(i) as LargeImageButton;
                if (tile != null)
                    listTile.Add(tile);
            }
            return view;
        }

        public override void OnResume()
        {
            base.OnResume();
            foreach (var tile in listTile)
                tile.Click += Tile_Click;
        }

        public override void OnPause()
        {
            base.OnPause();
            foreach (var tile in listTile)
                tile.Click -= Tile_Click;
        }

        void Tile_Click(object sender, EventArgs e)
        {
            // Depends on each tile's view id matching a side-menu item id.
            mainActivity.LoadFragment(((View)sender).Id, true, true);
        }
    }
}
