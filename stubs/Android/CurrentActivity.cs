// Stand-in for the Plugin.CurrentActivity package (part of the Android stand-in): the activity
// that the phone shows.
using Android.App;
using Android.Content;
using Android.OS;

namespace Plugin.CurrentActivity
{
    public static class CrossCurrentActivity
    {
        public static CurrentActivityImplementation Current { get; } = new CurrentActivityImplementation();
    }

    public class CurrentActivityImplementation
    {
        public Activity Activity { get; set; }

        public Context AppContext => Activity;

        public void Init(Activity activity, Bundle bundle) => Activity = activity;
    }
}
