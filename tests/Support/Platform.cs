using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FacilityManager.Tests.Support
{
    /// <summary>
    /// For the tests that call the app's and framework's classes in this process: Xamarin.Forms started
    /// on the Android stand-in, as the launcher activity does, so the [assembly: Dependency] classes of
    /// the Android projects serve DependencyService, in an app folder of this test run.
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
                // The test assembly names no type of the Android projects, so nothing loads them for DependencyService.
                System.Reflection.Assembly.Load("FacilityManager.Droid");
                System.Reflection.Assembly.Load("TALRAREL.Mobile.Droid");
                var activity = new Android.App.Activity();
                // As the launcher activity does: the current activity (it also starts the Application,
                // which makes the app's files folder the process's home), then Forms.
                Plugin.CurrentActivity.CrossCurrentActivity.Current.Init(activity, null);
                Xamarin.Forms.Forms.Init(activity, null);
                TALRAREL.Mobile.BaseApp.talrarelConfigurations.AppName = "FacilityManager";
            }
        }
    }
}
