// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Graphics.Drawables.
namespace Android.Graphics.Drawables
{
	public abstract class Drawable : Java.Lang.Object
	{
		/// <summary>Цветовой фильтр (цвет и режим) - только состояние</summary>
		internal Color? FilterColor { get; private set; }
		public void SetColorFilter(Color color, PorterDuff.Mode mode) => this.FilterColor = color;
		public virtual int IntrinsicWidth => -1;
		public virtual int IntrinsicHeight => -1;
	}

	public class BitmapDrawable : Drawable
	{
		public BitmapDrawable(Android.Content.Res.Resources res, Bitmap bitmap) { this.Bitmap = bitmap; }
		public Bitmap Bitmap { get; }
		public override int IntrinsicWidth => this.Bitmap?.Width ?? -1;
		public override int IntrinsicHeight => this.Bitmap?.Height ?? -1;
	}

	/// <summary>Рисунок из ресурсов приложения (res/drawable): помнит свой id</summary>
	internal sealed class ResourceDrawable : Drawable
	{
		public ResourceDrawable(int id) { this.Id = id; }
		public int Id { get; }
	}
}
