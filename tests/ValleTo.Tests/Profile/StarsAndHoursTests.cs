using System;
using System.Linq;
using ValleTo.Tests.Account;
using Xunit;

namespace ValleTo.Tests.Profile
{
    /// <summary>
    /// The menu and the comments fill stars as the profile does, and the profile's work and meal hours and
    /// Home's pickup hour show as stored on a phone outside UTC.
    /// </summary>
    [Collection("Phone")]
    public class StarsAndHoursTests : AccountPhone
    {
        /// <summary>How many full stars the current screen shows.</summary>
        int FullStars() => screen.Split('\n').Count(l => l.EndsWith($"label: \\u{(int)((string)Xamarin.Forms.Application.Current.Resources["Star_Full"])[0]:X4}"));

        void OpenProfile()
        {
            Do("tap", "button: Menú");
            // The menu row is the tappable layout just above its label.
            Run("tap " + (Item("Mi cuenta") - 1));
            Assert.Equal("Profile", PageName);
        }

        [Fact]
        public void A_rating_of_5_shows_three_stars_in_menu_profile_and_comments()
        {
            SignIn("ana@valleto.test", "Ana12345");
            Do("tap", "button: Menú");
            Assert.Equal(3, FullStars());
            Run("tap " + (Item("Mi cuenta") - 1));
            Assert.Equal(3, FullStars());
            // Ana's one rating (order 104) is also a 5.
            Run("tap " + (Item("label: Ana López") + 1));
            Assert.Equal("PopUpComentsOrders", PageName);
            Assert.Equal(3, FullStars());
            Assert.Empty(phone.Crashes);
        }

        [Fact]
        public void Hours_show_as_stored_on_a_phone_at_utc_minus_6()
        {
            string tz = Environment.GetEnvironmentVariable("TZ");
            Environment.SetEnvironmentVariable("TZ", "America/Mexico_City");
            TimeZoneInfo.ClearCachedData();
            try
            {
                Assert.Equal(TimeSpan.FromHours(-6), TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow));
                SignIn("ana@valleto.test", "Ana12345");
                // Order 103's pickup hour, stored 13:30.
                Do("tap", "button: Pedido 103");
                Assert.Contains("label: 13:30", screen);
                OpenProfile();
                Do("tap", "label: Horario");
                Assert.Contains("label: 09:00 - 18:00", screen);
                Assert.Contains("label: 14:00 - 15:00", screen);

                Do("pick", "time picker: 09:00", "08:00");
                Do("tap", "button: Guardar");
                Do("tap", "button: Sí");
                Do("tap", "button: Cerrar");
                Assert.Equal(new TimeSpan(8, 0, 0), Controllers.ApiCalls.GetAccountData().Result.Result.Result.inicioJornada);

                Run("back");
                OpenProfile();
                Do("tap", "label: Horario");
                Assert.Contains("label: 08:00 - 18:00", screen);
                Assert.Contains("time picker: 08:00", screen);
                Assert.Empty(phone.Crashes);
            }
            finally
            {
                Environment.SetEnvironmentVariable("TZ", tz);
                TimeZoneInfo.ClearCachedData();
            }
        }
    }
}
