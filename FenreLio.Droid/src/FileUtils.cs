/*
 * Helpers for image files: decoding a bitmap from a path and turning a picker Uri into a file
 * path.
 */
using Android.Content;
using Android.Graphics;
using Android.Provider;

namespace FenreLio.Droid
{
    /// <summary>Файлы изображений: загрузка и путь по Uri</summary>
    static class FileUtils
    {
        public static Bitmap LoadBitmap(string path)
        {
            return BitmapFactory.DecodeFile(path);
        }

        /// <summary>Путь к файлу по Uri галереи (content://) или камеры (file://)</summary>
        public static string GetRealPathFromURI(Context context, Android.Net.Uri uri)
        {
            if (uri.Scheme == "file")
                return uri.Path;

            string[] projection = { MediaStore.MediaColumns.Data };
            using (var cursor = context.ContentResolver.Query(uri, projection, null, null, null))
            {
                // With no cursor or no row, the Uri's own path is returned. A provider without the
                // Data column makes GetColumnIndexOrThrow throw.
                if (cursor == null || !cursor.MoveToFirst())
                    return uri.Path;
                return cursor.GetString(cursor.GetColumnIndexOrThrow(projection[0]));
            }
        }
    }
}
