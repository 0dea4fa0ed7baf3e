// Stand-in of Firebase for Android (Xamarin.Firebase.Common/Auth/Messaging/Database): phone-number sign-in, whose
// verification "SMS" arrives in the device's SMS inbox (DeviceSms) and whose wrong code fails as Firebase does, and
// Cloud Messaging: the device token, topics, and data messages handed to the app's FirebaseMessagingService.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Java.Util.Concurrent;

namespace Firebase
{
    public class FirebaseException : Java.Lang.Exception
    {
        public FirebaseException(string message)
            : base(message)
        {
        }
    }
}

namespace Firebase.Auth
{
    public class FirebaseAuthException : FirebaseException
    {
        public FirebaseAuthException(string errorCode, string message)
            : base(message) => ErrorCode = errorCode;

        public string ErrorCode { get; }
    }

    public class FirebaseAuthInvalidCredentialsException : FirebaseAuthException
    {
        public FirebaseAuthInvalidCredentialsException(string errorCode, string message)
            : base(errorCode, message)
        {
        }
    }

    public class AuthCredential : Java.Lang.Object
    {
    }

    public class PhoneAuthCredential : AuthCredential
    {
        internal PhoneAuthCredential(string verificationId, string smsCode)
        {
            VerificationId = verificationId;
            SmsCode = smsCode;
        }

        internal string VerificationId { get; }

        public string SmsCode { get; }
    }

    /// <summary>The phone's SMS inbox (not part of Firebase): the verification messages the device received.</summary>
    public static class DeviceSms
    {
        static readonly List<string> received = new List<string>();

        public static IReadOnlyList<string> Received
        {
            get { lock (received) return received.ToList(); }
        }

        internal static void Receive(string text)
        {
            lock (received) received.Add(text);
        }
    }

    public class PhoneAuthProvider : Java.Lang.Object
    {
        public static PhoneAuthProvider Instance { get; } = new PhoneAuthProvider();

        static readonly Dictionary<string, (string phone, string code)> sessions = new Dictionary<string, (string, string)>();

        public class ForceResendingToken : Java.Lang.Object
        {
        }

        public abstract class OnVerificationStateChangedCallbacks : Java.Lang.Object
        {
            public abstract void OnVerificationCompleted(PhoneAuthCredential credential);

            public abstract void OnVerificationFailed(FirebaseException exception);

            public virtual void OnCodeSent(string verificationId, ForceResendingToken forceResendingToken)
            {
            }

            public virtual void OnCodeAutoRetrievalTimeOut(string verificationId)
            {
            }
        }

        /// <summary>
        /// Sends a 6-digit code by SMS to the number (E.164, e.g. +525512345678); the callbacks run on the main
        /// thread: OnCodeSent with the verification id, or OnVerificationFailed for a missing or malformed number.
        /// </summary>
        public void VerifyPhoneNumber(string phoneNumber, long timeout, TimeUnit unit, Activity activity, OnVerificationStateChangedCallbacks callbacks)
        {
            // The timeout, unit and activity are ignored, and neither OnVerificationCompleted nor
            // OnCodeAutoRetrievalTimeOut is ever called, whereas Firebase can complete the
            // verification itself and reports a timeout when auto-retrieval ends.
            Task.Run(() =>
            {
                if (string.IsNullOrWhiteSpace(phoneNumber))
                {
                    Looper.MainLooper.Post(() => callbacks.OnVerificationFailed(new FirebaseAuthInvalidCredentialsException(
                        "ERROR_MISSING_PHONE_NUMBER", "To send verification codes, provide a phone number for the recipient.")));
                    return;
                }
                if (!Regex.IsMatch(phoneNumber, @"^\+[1-9]\d{6,14}$"))
                {
                    Looper.MainLooper.Post(() => callbacks.OnVerificationFailed(new FirebaseAuthInvalidCredentialsException(
                        "ERROR_INVALID_PHONE_NUMBER",
                        "The format of the phone number provided is incorrect. Please enter the phone number in a format that can be parsed into E.164 format. E.164 phone numbers are written in the format [+][country code][subscriber number including area code]. [ Invalid format. ]")));
                    return;
                }
                var code = (BitConverter.ToUInt32(RandomBytes(4), 0) % 1000000).ToString("D6");
                var verificationId = Convert.ToBase64String(Guid.NewGuid().ToByteArray()).TrimEnd('=');
                lock (sessions)
                    sessions[verificationId] = (phoneNumber, code);
                DeviceSms.Receive(phoneNumber + ": " + code + " is your verification code.");
                Looper.MainLooper.Post(() => callbacks.OnCodeSent(verificationId, new ForceResendingToken()));
            });
        }

        internal static byte[] RandomBytes(int count)
        {
            var bytes = new byte[count];
            using (var random = RandomNumberGenerator.Create())
                random.GetBytes(bytes);
            return bytes;
        }

        public static PhoneAuthCredential GetCredential(string verificationId, string smsCode)
            => new PhoneAuthCredential(verificationId, smsCode);

        internal static string Verify(PhoneAuthCredential credential)
        {
            (string phone, string code) session;
            lock (sessions)
                if (credential.VerificationId == null || !sessions.TryGetValue(credential.VerificationId, out session))
                    throw new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_VERIFICATION_ID",
                        "The verification ID used to create the phone auth credential is invalid.");
            if (string.IsNullOrEmpty(credential.SmsCode))
                throw new FirebaseAuthInvalidCredentialsException("ERROR_MISSING_VERIFICATION_CODE",
                    "The phone auth credential was created with an empty SMS verification code.");
            if (credential.SmsCode != session.code)
                throw new FirebaseAuthInvalidCredentialsException("ERROR_INVALID_VERIFICATION_CODE",
                    "The sms verification code used to create the phone auth credential is invalid. Please resend the verification code sms and be sure use the verification code provided by the user.");
            lock (sessions)
                sessions.Remove(credential.VerificationId);
            return session.phone;
        }
    }

    public class FirebaseUser : Java.Lang.Object
    {
        internal FirebaseUser(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
            // A new uid is made at each sign-in, so the same phone number gets a different uid
            // each time, unlike Firebase, which keeps one uid per phone account.
            Uid = Guid.NewGuid().ToString("N");
        }

        public string Uid { get; }

        public string PhoneNumber { get; }
    }

    public interface IAuthResult
    {
        FirebaseUser User { get; }
    }

    public class FirebaseAuth : Java.Lang.Object
    {
        sealed class AuthResult : Java.Lang.Object, IAuthResult
        {
            public AuthResult(FirebaseUser user) => User = user;

            public FirebaseUser User { get; }
        }

        public static FirebaseAuth Instance { get; } = new FirebaseAuth();

        public FirebaseUser CurrentUser { get; private set; }

        /// <summary>Signs in with a phone credential; a wrong or used code faults the task.</summary>
        public Task<IAuthResult> SignInWithCredentialAsync(AuthCredential credential)
            => Task.Run<IAuthResult>(() =>
            {
                // Only phone credentials are accepted; any other credential type fails the task
                // with an InvalidCastException rather than a Firebase error.
                var phone = PhoneAuthProvider.Verify((PhoneAuthCredential)credential);
                CurrentUser = new FirebaseUser(phone);
                return new AuthResult(CurrentUser);
            });
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        public RemoteMessage(IDictionary<string, string> data) => Data = data;

        public IDictionary<string, string> Data { get; }

        public string MessageId { get; } = Guid.NewGuid().ToString("N");
    }

    public class FirebaseMessagingService : Service
    {
        public const string MessagingEvent = "com.google.firebase.MESSAGING_EVENT";

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }

        public override IBinder OnBind(Intent intent) => null;
    }

    public class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        readonly string token = "fcm-" + Convert.ToBase64String(Auth.PhoneAuthProvider.RandomBytes(24)).Replace('+', '-').Replace('/', '_');
        readonly HashSet<string> topics = new HashSet<string>();

        /// <summary>The topics this device is subscribed to.</summary>
        public IReadOnlyList<string> Topics
        {
            get { lock (topics) return topics.ToList(); }
        }

        /// <summary>The device's registration token (a Play services task).</summary>
        public Android.Gms.Tasks.Task GetToken()
            => new Android.Gms.Tasks.Task(Task.FromResult<Java.Lang.Object>(new Java.Lang.String(token)));

        public Android.Gms.Tasks.Task SubscribeToTopic(string topic)
        {
            // The topic name is not checked and the task completes at once, whereas Firebase
            // rejects names outside its allowed pattern.
            lock (topics) topics.Add(topic);
            return new Android.Gms.Tasks.Task(Task.FromResult<Java.Lang.Object>(null));
        }

        /// <summary>
        /// The FCM connection (not part of the client API): a data message for this device is handed to the app's
        /// service that filters com.google.firebase.MESSAGING_EVENT, created on the main thread if it is not running;
        /// OnMessageReceived runs on a worker thread, as on Android.
        /// </summary>
        public static void Deliver(Assembly app, IDictionary<string, string> data)
        {
            var type = ActivityThread.FindService(app, FirebaseMessagingService.MessagingEvent);
            if (type == null)
                return;
            var service = (FirebaseMessagingService)Looper.MainLooper.Send(() => ActivityThread.GetService(type));
            Task.Run(() => service.OnMessageReceived(new RemoteMessage(data))).Wait();
        }
    }
}

namespace Firebase.Database
{
    // MainActivity imports this namespace; nothing in it is called.
    public class FirebaseDatabase : Java.Lang.Object
    {
    }
}

namespace Java.Lang
{
    public sealed class String : Object
    {
        readonly string value;

        public String(string value) => this.value = value;

        public override string ToString() => value;
    }
}
