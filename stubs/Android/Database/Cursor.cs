// Stand-in for the Xamarin.Android platform (Mono.Android and the Android Support libraries): Android.Database.
using System;
using Android.Runtime;

namespace Android.Database
{
	public interface ICursor : IJavaObject
	{
		int GetColumnIndexOrThrow(string columnName);
		bool MoveToFirst();
		string GetString(int columnIndex);
	}

	/// <summary>Ответ поставщика данных из одной строки</summary>
	internal sealed class RowCursor : Java.Lang.Object, ICursor
	{
		readonly string[] _Columns;
		readonly string[] _Row;
		int _Position = -1;

		public RowCursor(string[] columns, string[] row)
		{
			this._Columns = columns;
			this._Row = row;
		}

		public int GetColumnIndexOrThrow(string columnName)
		{
			int i = Array.IndexOf(this._Columns, columnName);
			if (i < 0)
				throw new Java.Lang.IllegalArgumentException("column '" + columnName + "' does not exist");
			return i;
		}

		public bool MoveToFirst() => (this._Position = 0) == 0;

		public string GetString(int columnIndex)
		{
			if (this._Position != 0)
				throw new Java.Lang.IllegalStateException("Cursor index out of bounds: " + this._Position);
			return this._Row[columnIndex];
		}
	}
}
