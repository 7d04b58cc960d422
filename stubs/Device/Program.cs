// The stand-in phone: like Android, it creates the app's launcher activity and calls its OnCreate;
// the activity then shows the app on the text screen until "quit" or the end of input.
using System;
using System.Linq;
using System.Reflection;
using Android.App;

namespace Device
{
    public static class Phone
    {
        public static void Launch(string appAssembly)
        {
            var launcher = Assembly.Load(appAssembly).GetTypes()
                .Single(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            ((Activity)Activator.CreateInstance(launcher)).PerformCreate(null);
        }

        static void Main() => Launch("ZenraTroDroid");
    }
}
