/*
 * Application class that, when constructed, registers the platform implementations of the shared
 * services with the IoC container and caches the default display. It exposes the instance and the
 * display through static properties, so other code can reach them without a Context.
 */
using System;
using System.Net;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Hardware;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using FenreLio.Rendering;
using FenreLio.Store;
using SimpleInjector;
using ISQLite = FenreLio.Store.ISQLite;

namespace FenreLio.Droid
{
    [Application(
        Logo = "@mipmap/ic_launcher",
        Icon = "@mipmap/ic_launcher",
        Name = "ru.calrerix.app.lk.App",
        Debuggable = false)]
    class App : Application
    {
        /// <summary>
        /// The (IntPtr, JniHandleOwnership) constructor is the one the Xamarin runtime uses to
        /// create the managed peer of the Java application object, and everything here runs before
        /// OnCreate.
        /// </summary>
        public App(IntPtr handle, JniHandleOwnership transfer)
            :base(handle, transfer)
        {
            _Current = this;
            Android.Support.V7.App.AppCompatDelegate.CompatVectorFromResourcesEnabled = true;
            // Services must be registered before anything resolves them through Ioc.Curr, so
            // registration happens at the very start of the application's lifetime.
            InitIoc();
            _Display = Context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay;
            // A DNS refresh timeout of 0 makes cached name resolutions expire immediately, so new
            // connections made through ServicePointManager resolve hosts again.
            ServicePointManager.DnsRefreshTimeout = 0;

        }

        private static Display _Display;
        public static Display Display
        {
            get
            {
                return _Display;
            }
        }

        private static App _Current;
        public static App Current
        {
            get
            {
                return _Current;
            }
        }

        public override void OnCreate()
        {
            base.OnCreate();
        }

        private void InitIoc()
        {
            try
            {
                Ioc.Curr.Register<ILog, LogImplementation>();
                Ioc.Curr.Register<ILocale, LocaleImplementation>();
                Ioc.Curr.Register<IUtils, UtilsImplementation>();
                Ioc.Curr.Register<ISQLite, SQLiteImplementation>();
                Ioc.Curr.Register<ITimer, TimerImplementation>();
                Ioc.Curr.Register<FenreLio.Rendering.IPaint, PaintImpl>();
                Ioc.Curr.Register<FenreLio.Rendering.IPath, PathImpl>();
                Ioc.Curr.Register<FenreLio.Rendering.IRenderer, RendererImpl>();
                Ioc.Curr.Register<FenreLio.Rendering.IGradientEffect, GradientEffect>();
                Ioc.Curr.Register<FenreLio.Rendering.ILineDashEffect, LineDashEffect>();
                Ioc.Curr.Register<FenreLio.Rendering.Animations.IValueAnimator, ValueAnimatorImpl>();
                Ioc.Curr.Register<FenreLio.Rendering.Animations.IAccelerateDecelerateInterpolator, AccelerateDecelerateInterpolatorImpl>();
                Ioc.Curr.Register<FenreLio.Rendering.Animations.IDecelerateInterpolator, DecelerateInterpolatorImpl>();
            }
            catch (System.Exception ex)
            {
                // A registration failure is logged under the class name and rethrown, so the
                // application fails to start rather than running with missing services.
                Log.Error(this.GetType().Name, ex);
                throw;
            }
        }

    }
}
