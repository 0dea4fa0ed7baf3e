/*
 * Android service that, once started, sends the device location right away and then every 30
 * seconds through ApiCalls.SendCurrrentPosition. The running flag ties start, timer and destroy
 * together. OnStartCommand sets it, the timer keeps firing only while it is true, and OnDestroy
 * clears it so the timer stops at its next tick. Returning Sticky asks Android to recreate the
 * service if the system kills it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using ValleTo.Clases;
using ValleTo.Controllers;
using Xamarin.Essentials;
using Xamarin.Forms;
using static ValleTo.Models.Positions;

namespace ValleTo.Droid.Services
{
    /// <summary>
    /// Android service that sends the driver's position to the server while the shift is on.
    /// MainActivity starts it on the "StartService" message and stops it on "StopService"
    /// (ValleTo.Services.GPSService).
    /// </summary>
    [Service]
    public class GPService : Service
    {
        private static readonly TimeSpan Interval = TimeSpan.FromSeconds(30);
        private bool running;

        public override IBinder OnBind(Intent intent)
        {
            // Nothing binds to this service; it is only started and stopped.
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            // A second start while running keeps the one timer.
            if (!running)
            {
                running = true;
                SendPosition();
                // Device.StartTimer repeats while the callback returns true. Returning running
                // ends the timer once OnDestroy has cleared it.
                Device.StartTimer(Interval, () =>
                {
                    if (running)
                        SendPosition();
                    return running;
                });
            }
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            running = false;
            base.OnDestroy();
        }

        private async void SendPosition()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync();
                // running is checked again after the await, because the service may have been
                // destroyed while the location was fetched.
                if (location == null || !running)
                    return;

                // This needs a signed-in user. If DataUser or MiUsuario is null, the resulting
                // exception is caught and logged, and no position is sent.
                await ApiCalls.SendCurrrentPosition(new RepartidorUltimaUbicacion
                {
                    id_repartidor = DataApplication.DataUser.MiUsuario.id_usuario,
                    id_sucursal = DataApplication.DataUser.MiUsuario.id_sucursal,
                    lat = (decimal)location.Latitude,
                    lng = (decimal)location.Longitude,
                    fecha = DateTime.UtcNow
                });
            }
            catch (Exception ex)
            {
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "GPService", "SendPosition"));
            }
        }
    }
}
