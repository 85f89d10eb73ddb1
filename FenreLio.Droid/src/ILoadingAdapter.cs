using System.Threading.Tasks;
using Android.Widget;

namespace FenreLio.Droid
{
    /// <summary>Адаптер автодополнения, который сам загружает варианты</summary>
    public interface ILoadingAdapter : IListAdapter, IFilterable
    {
        /// <summary>
        /// Loads the options for the typed text. CancelLoadingTask stops that loading.
        /// </summary>
        Task GetLoadingTask(string filter);
        void CancelLoadingTask();
        object GetItemByIdx(int index);
    }

    /// <summary>Элемент, отбираемый фильтром автодополнения по строке</summary>
    public interface IFilterableItem
    {
        /// <summary>
        /// Text that the typed filter is matched against.
        /// </summary>
        string GetFilterableString();
    }
}
