using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FacilityManager.Tests.Support
{
    /// <summary>
    /// For the tests that call the app's and framework's classes in this process: Xamarin.Forms started
    /// on the Android stand-in, as the launcher activity does, so the [assembly: Dependency] classes of
    /// 003 and 004 serve DependencyService, in an app folder of this test run.
    /// </summary>
    public static class Platform
    {
        private static readonly object initLock = new object();

        public static string AppDirectory { get; private set; }

        public static void Init()
        {
            lock (initLock)
            {
                if (AppDirectory != null)
                    return;
                AppDirectory = Directory.CreateTempSubdirectory("fm-tests-").FullName;
                Environment.SetEnvironmentVariable("FM_APP_DIR", AppDirectory);
                Xamarin.Forms.Forms.Init(new Android.App.Activity(), null);
                TALRAREL.Mobile.BaseApp.talrarelConfigurations.AppName = "FacilityManager";
            }
        }
    }
}
