using Xamarin.Forms;

namespace ValleTo.Services
{
    /// <summary>
    /// Starts and stops the platform's location service while the driver's shift is on. The
    /// platform head (MainActivity) subscribes to "StartService" and "StopService".
    /// </summary>
    public class GPSService
    {
        public static void Start()
        {
            MessagingCenter.Send(nameof(GPSService), "StartService");
        }

        public static void Stop()
        {
            MessagingCenter.Send(nameof(GPSService), "StopService");
        }
    }
}
