// Stands in for Android's launcher and activity manager: starting the app creates the activity
// marked [Activity(MainLauncher = true)] and calls its OnCreate on the main thread, as Android does
// when the user taps the app's icon, in a fresh process (the previous one's main thread and its
// pending work are gone). Finish on the activity ends up in Finished. Like an install,
// it gives the app its private files folder (Environment.SpecialFolder.Personal, here
// $HOME/Documents), which always exists on Android and which the app's own code writes into.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Android.App;

namespace AndroidStandIn
{
    public static class Launcher
    {
        /// <summary>Raised on the main thread when an activity has finished (e.g. the app closed itself).</summary>
        public static event Action<Activity> Finished;

        /// <summary>Starts the app whose code is in <paramref name="app"/>: its MainLauncher activity.</summary>
        public static Activity Start(Assembly app)
        {
            var type = app.GetTypes().SingleOrDefault(t =>
                typeof(Activity).IsAssignableFrom(t) && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            if (type == null)
                throw new InvalidOperationException($"{app.GetName().Name} has no [Activity(MainLauncher = true)].");
            return Start(type);
        }

        public static T Start<T>() where T : Activity => (T)Start(typeof(T));

        private static Activity Start(Type type)
        {
            MainThread.Restart();
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal, Environment.SpecialFolderOption.DoNotVerify));
            return MainThread.Run(() =>
            {
                var activity = (Activity)Activator.CreateInstance(type);
                activity.PerformCreate(null);
                return activity;
            });
        }

        internal static void OnFinished(Activity activity) => Finished?.Invoke(activity);
    }
}
