/*
 * Provides one lazily created SimpleInjector container shared by the whole program. Dispose
 * releases it and clears the field, so the next Curr read makes a new, empty container that needs
 * its registrations again.
 */
using SimpleInjector;

namespace FenreLio
{
    /// <summary> Inversion of control </summary>
    public static class Ioc
    {
        private static Container _Curr;
        public static Container Curr
        {
            get
            {
                if (_Curr == null)
                {
                    _Curr = new Container();
                }
                return _Curr;
            }
        }

        public static void Dispose()
        {
            if (_Curr != null)
            {
                _Curr.Dispose();
                _Curr = null;
            }
        }
    }
}
