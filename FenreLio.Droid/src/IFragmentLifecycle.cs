namespace FenreLio.Droid
{
    /// <summary>Страница ViewPager узнаёт, что её показали или скрыли</summary>
    public interface IFragmentLifecycle
    {
        /// <summary>
        /// OnResumeFragment is called when the page is shown, OnPauseFragment when it is hidden.
        /// </summary>
        void OnResumeFragment();
        void OnPauseFragment();
    }
}
