/*
 * Job service whose work runs on a thread-pool task that immediately reports the job finished.
 */
using System.Threading.Tasks;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace ZenraTro.Droid
{
    [Service(Name = "com.calnenex.ZenraTro.UploadJob", Permission = "android.permission.BIND_JOB_SERVICE")]
    class UploadJob : JobService
    {
        public override bool OnStartJob(JobParameters jobParams)
        {
            Task.Run(() => {
               
                // False means the system does not reschedule the job.
                JobFinished(jobParams, false);
            });
            // True tells the system the job continues until JobFinished is called.
            return true;
        }
        public override bool OnStopJob(JobParameters jobParams)
        {
            // False asks the system not to retry a job stopped early.
            return false;
        }

    }
}
