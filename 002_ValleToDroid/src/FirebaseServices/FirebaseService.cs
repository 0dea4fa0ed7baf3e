using Android.Gms.Extensions;
using Firebase.Messaging;
using ValleTo.Droid.FirebaseServices;
using ValleTo.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(FirebaseService))]
namespace ValleTo.Droid.FirebaseServices
{
    /// <summary>
    /// The device's Firebase Cloud Messaging token, and the link between this device and the signed-in courier.
    /// </summary>
    public class FirebaseService : IFirebaseServices
    {
        public FirebaseService()
        {
        }

        /// <summary>
        /// Waits for the token: App's constructor needs it before the first page goes on.
        /// </summary>
        public string GetToken()
        {
            return FirebaseMessaging.Instance.GetToken().AsAsync<Java.Lang.Object>().Result.ToString();
        }

        /// <summary>
        /// Subscribes this device (its token) to the courier's topic, so messages for the courier reach it.
        /// </summary>
        public void SetToken(string tokenFirebase, int idRepartidor)
        {
            FirebaseMessaging.Instance.SubscribeToTopic(idRepartidor.ToString());
        }
    }
}
