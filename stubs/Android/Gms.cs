// Stand-in of Google Play services (Xamarin.GooglePlayServices.Base/Basement/Tasks): availability (the device has Play
// services), and Android.Gms.Tasks.Task with its AsAsync extension (Android.Gms.Extensions).
using System;
using System.Threading.Tasks;
using Android.Content;

namespace Android.Gms.Common
{
    public static class ConnectionResult
    {
        public const int Success = 0;
        public const int ServiceMissing = 1;
    }

    public class GoogleApiAvailability : Java.Lang.Object
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        /// <summary>The device stand-in has Google Play services.</summary>
        public static bool Available { get; set; } = true;

        /// <summary>
        /// The answer comes from the static Available flag rather than from the device, and the
        /// context is ignored.
        /// </summary>
        public int IsGooglePlayServicesAvailable(Context context)
            => Available ? ConnectionResult.Success : ConnectionResult.ServiceMissing;

        public bool IsUserResolvableError(int errorCode) => errorCode == ConnectionResult.ServiceMissing;

        /// <summary>
        /// Every code other than Success gives "SERVICE_MISSING" here, while Play services names
        /// each code.
        /// </summary>
        public string GetErrorString(int errorCode)
            => errorCode == ConnectionResult.Success ? "SUCCESS" : "SERVICE_MISSING";
    }
}

namespace Android.Gms.Common.Apis
{
    public class ApiException : Java.Lang.Exception
    {
        public ApiException(string message)
            : base(message)
        {
        }
    }
}

namespace Android.Gms.Tasks
{
    /// <summary>A Play services task: a result that arrives later.</summary>
    public class Task : Java.Lang.Object
    {
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object> inner) => Inner = inner;

        internal System.Threading.Tasks.Task<Java.Lang.Object> Inner { get; }

        public bool IsComplete => Inner.IsCompleted;

        public bool IsSuccessful => Inner.Status == TaskStatus.RanToCompletion;
    }
}

namespace Android.Gms.Extensions
{
    public static class TasksExtensions
    {
        public static async Task<TResult> AsAsync<TResult>(this Android.Gms.Tasks.Task task) where TResult : Java.Lang.Object
            => (TResult)await task.Inner.ConfigureAwait(false);

        public static System.Threading.Tasks.Task AsAsync(this Android.Gms.Tasks.Task task) => task.Inner;
    }
}
