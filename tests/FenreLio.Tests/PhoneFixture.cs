using System;
using System.IO;
using AndroidStandIn;
using FenreLio.Device;
using Xunit;

namespace FenreLio.Tests
{
    /// <summary>One phone for the whole test run: the app's statics (Ioc, AppLk) live once per process.</summary>
    public class PhoneFixture : IDisposable
    {
        public Phone Phone { get; } = new Phone();
        public string FirstScreen { get; }

        public PhoneFixture()
        {
            FirstScreen = Phone.Start(Path.Combine(Path.GetTempPath(), "fenrelio-tests-" + Guid.NewGuid().ToString("N")), true);
        }

        /// <summary>Back to the start screen (launching the app again if it was left).</summary>
        public void ToStart()
        {
            for (int i = 0; i < 10 && Host.CurrentActivity != null && !(Host.CurrentActivity is FenreLio.Droid.GroStartActivity); i++)
                Phone.Do("back");
            if (Host.CurrentActivity == null)
                Host.Launch();
            Assert.IsType<FenreLio.Droid.GroStartActivity>(Host.CurrentActivity);
        }

        public void Dispose()
        {
            try { Directory.Delete(Phone.Home, true); } catch (IOException) { }
        }
    }

    [CollectionDefinition("phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture> { }
}
