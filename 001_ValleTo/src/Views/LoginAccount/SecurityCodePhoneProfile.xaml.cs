/*
 * Drives a six-box entry for a security code tied to the phone number given to the constructor.
 * Each box holds one character: typing moves focus forward, and backspace on an empty box moves it
 * back. A box's TextChanged handler is attached when the box gains focus and detaches itself once
 * it has taken a character, so trimming its own text does not re-enter the handler. Filling the
 * sixth box waits 300 ms, trims that box to one character and calls ValidateCode.
 */
using System;
using System.Linq;
using LeoJHarris.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using ValleTo.Methods;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ValleTo.Views.LoginAccount
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SecurityCodePhoneProfile : ContentPage
    {

        bool isCodeForFirebase = true;

        string Code;
        /// <summary>
        /// Phone number passed in by the constructor.
        /// </summary>
        string Celular;

        bool CancelAction;
        bool NewCodeAction;
        bool ContinueAction;
        bool ValidateAction;
        bool SendMailAction;

        string CodeGenerated;

        bool SendCodeForFirebase = true;

        public SecurityCodePhoneProfile(string celular)
        {
            InitializeComponent();

            Celular = celular;

            // Backspace handlers only step focus backward; forward movement comes from the
            // TextChanged handlers attached on focus.
            entryDigit1.OnBackSpace += EntryDigit1_OnBackSpace;

            entryDigit2.OnBackSpace += EntryDigit2_OnBackSpace;

            entryDigit3.OnBackSpace += EntryDigit3_OnBackSpace;

            entryDigit4.OnBackSpace += EntryDigit4_OnBackSpace;

            entryDigit5.OnBackSpace += EntryDigit5_OnBackSpace;

            entryDigit6.OnBackSpace += EntryDigit6_OnBackSpace;
        }

        private void EntryDigit6_OnBackSpace(object sender, EventArgs e)
        {

            // Focus moves back only when this box is already empty, so a backspace that deletes
            // this box's own character stays here. The previous box gets its TextChanged
            // re-attached so that a new character typed there is accepted and moves focus forward
            // again.
            if (string.IsNullOrWhiteSpace(entryDigit6.Text))
            {

                entryDigit5.Focus();

                entryDigit5.TextChanged += entryDigit5_TextChanged;

            }

        }

        private void EntryDigit5_OnBackSpace(object sender, EventArgs e)
        {

            if (string.IsNullOrWhiteSpace(entryDigit5.Text))
            {

                entryDigit4.Focus();

                entryDigit4.TextChanged += entryDigit4_TextChanged;

            }

        }

        private void EntryDigit4_OnBackSpace(object sender, EventArgs e)
        {

            if (string.IsNullOrWhiteSpace(entryDigit4.Text))
            {

                entryDigit3.Focus();

                entryDigit3.TextChanged += entryDigit3_TextChanged;

            }

        }

        private void EntryDigit3_OnBackSpace(object sender, EventArgs e)
        {

            if (string.IsNullOrWhiteSpace(entryDigit3.Text))
            {

                entryDigit2.Focus();

                entryDigit2.TextChanged += entryDigit2_TextChanged;

            }

        }

        private void EntryDigit2_OnBackSpace(object sender, EventArgs e)
        {

            if (string.IsNullOrWhiteSpace(entryDigit2.Text))
            {

                entryDigit1.Focus();

                entryDigit1.TextChanged += entryDigit1_TextChanged;

            }

        }

        /// <summary>
        /// The first box has no box before it, so backspace here does nothing.
        /// </summary>
        private void EntryDigit1_OnBackSpace(object sender, EventArgs e)
        {

        }

        private void entryDigit1_Focused(object sender, FocusEventArgs e)
        {
            // Attached on focus and detached again after one character is taken, so the handler
            // acts once per visit to the box.
            entryDigit1.TextChanged += entryDigit1_TextChanged;

        }

        private void entryDigit1_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {

                // Detaching must come before setting Text, because that assignment raises
                // TextChanged again and would otherwise rerun this handler and move focus a second
                // time. Example: typing "7" into a box holding "3" gives "37", Last() keeps "7",
                // and focus moves to box 2.
                entryDigit1.TextChanged -= entryDigit1_TextChanged;

                entryDigit1.Text = e.NewTextValue.Last().ToString();

                entryDigit2.Focus();


            }

        }

        private void entryDigit2_Focused(object sender, FocusEventArgs e)
        {

            entryDigit2.TextChanged += entryDigit2_TextChanged;

        }

        private void entryDigit2_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {

                entryDigit2.TextChanged -= entryDigit2_TextChanged;

                entryDigit2.Text = e.NewTextValue.Last().ToString();

                entryDigit3.Focus();

            }

        }

        private void entryDigit3_Focused(object sender, FocusEventArgs e)
        {

            entryDigit3.TextChanged += entryDigit3_TextChanged;

        }

        private void entryDigit3_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {

                entryDigit3.TextChanged -= entryDigit3_TextChanged;

                entryDigit3.Text = e.NewTextValue.Last().ToString();

                entryDigit4.Focus();

            }

        }

        private void entryDigit4_Focused(object sender, FocusEventArgs e)
        {

            entryDigit4.TextChanged += entryDigit4_TextChanged;

        }

        private void entryDigit4_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {

                entryDigit4.TextChanged -= entryDigit4_TextChanged;

                entryDigit4.Text = e.NewTextValue.Last().ToString();

                entryDigit5.Focus();

            }

        }

        private void entryDigit5_Focused(object sender, FocusEventArgs e)
        {

            entryDigit5.TextChanged += entryDigit5_TextChanged;

        }

        private void entryDigit5_TextChanged(object sender, TextChangedEventArgs e)
        {

            if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
            {

                entryDigit5.TextChanged -= entryDigit5_TextChanged;

                entryDigit5.Text = e.NewTextValue.Last().ToString();

                entryDigit6.Focus();

            }

        }

        private void entryDigit6_Focused(object sender, FocusEventArgs e)
        {

            // Removing before adding leaves at most one subscription however often the sixth box
            // regains focus, so one character does not start validation twice.
            entryDigit6.TextChanged -= entryDigit6_TextChanged;
            entryDigit6.TextChanged += entryDigit6_TextChanged;

        }

        private async void entryDigit6_TextChanged(object sender, TextChangedEventArgs e)
        {

            // The loader is shown on every text change of the sixth box, before the text is
            // checked, so it also runs when the box is cleared.
            Methods.Methods.Loader();

            try
            {

                if (e.NewTextValue != null && !string.IsNullOrWhiteSpace(e.NewTextValue))
                {

                    // Any non-empty text passes this check.
                    if (entryDigit6.Text.Length >= 2 || entryDigit6.Text.Length == 1)
                    {

                        // Detached during the 300 ms wait so that further edits in that window do
                        // not schedule another validation.
                        entryDigit6.TextChanged -= entryDigit6_TextChanged;

                        // The callback returns false, so the timer fires only once.
                        Device.StartTimer(TimeSpan.FromMilliseconds(300), () =>
                        {

                            // Uses the last character of the text captured when the event was
                            // raised, not the box's text at the moment the timer fires.
                            entryDigit6.Text = e.NewTextValue.Last().ToString();

                            entryDigit6.TextChanged -= entryDigit6_TextChanged;
                            // Re-attached after trimming, with the removal first so that only one
                            // subscription remains.
                            entryDigit6.TextChanged += entryDigit6_TextChanged;

                            ValidateCode();

                            return false;

                        });

                    }

                }


            }
            catch (Exception)
            {

                // Only exceptions raised before the timer is started land here, because the timer
                // callback runs later, outside this try.
                ValidateAction = false;

            }

        }

    }

}
