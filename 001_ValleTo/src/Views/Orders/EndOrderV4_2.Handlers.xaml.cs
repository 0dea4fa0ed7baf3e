/*
 * Handles the order-finish page's chat button, its appear and disappear events, and the iOS shifts
 * made when its entry fields gain or lose focus. The OpenChatAction flag blocks repeat taps while
 * a chat opens. The chat opens as a pushed page on Android and as a popup on other platforms.
 * OnAppearing and the chat's Disappearing handler set App.Page to "Finish", while OnDisappearing
 * sets it to "Home". On iOS, each Focused handler lifts the content by a fixed amount and the
 * matching Unfocused handler lowers it by the same amount.
 */
using LeoJHarris.FormsPlugin.Abstractions;
using Rg.Plugins.Popup.Services;
using ValleTo.Controllers;
using ValleTo.Methods;
using ValleTo.Models;
using ValleTo.Models.Chat;
using ValleTo.Resources.R42;
using ValleTo.Resources.Style;
using ValleTo.ViewModels;
using ValleTo.Views.Chats;
using ValleTo.Views.Custom;
using Xamarin.Forms;

namespace ValleTo.Views.Orders
{
    public partial class EndOrderV4_2 : ContentPage
    {

        #region Chat
        private async void btnChat_Clicked(object sender, System.EventArgs e)
        {
            try
            {
                // Taps that arrive while the flag is set do nothing, so repeated taps during the
                // awaited push open only one chat page.
                if (OpenChatAction == false)
                {
                    OpenChatAction = true;
                    // Chat data is downloaded only when no list is held yet, using this order's ID
                    // and service type.
                    if (ChatListUI == null)
                    {
                        DownloadChatInformation(ID, IdTipoServicio);
                    }
                    if (Device.RuntimePlatform == "Android")
                    {
                        ChatAndroid chatPage = new ChatAndroid(ChatListUI);
                        await Navigation.PushAsync(chatPage);
                        // The handler is attached once the push completes; when the chat closes it
                        // restores App.Page and clears the flag.
                        chatPage.Disappearing += ChatPage_Disappearing;

                    }
                    else
                    {
                        Chat chatPage = new Chat(ChatListUI);
                        await PopupNavigation.Instance.PushAsync(chatPage, true);
                        chatPage.Disappearing += ChatPage_Disappearing;
                    }

                    OpenChatAction = false;
                }
            }
            catch (System.Exception ex)
            {
                // Failures are not rethrown; the message and stack trace go to the error log,
                // tagged with the page and method name.
                ApiCalls.SendLogError(Methods.Methods.GetInfoDevice(ex.Message + ex.StackTrace, "EndOrderV4_2", "btnChat_Clicked"));
            }

        }
        private void ChatPage_Disappearing(object sender, System.EventArgs e)
        {
            App.Page = "Finish";
            OpenChatAction = false;
        }
        #endregion

        protected override void OnAppearing()
        {
            App.Page = "Finish";
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            App.Page = "Home";
            // Drops this page's subscription to the string message, so indicator updates are no
            // longer handled once the page is off screen.
            MessagingCenter.Unsubscribe<string>(this, "UpdateIndicatorEndOrder");
            base.OnDisappearing();
        }

        private void entryQuienRecibe_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                // The lift is 210 when the cash field is visible and 230 when it is not. Unfocused
                // reads VisibleCash again, so the content returns to its start only if that value
                // is unchanged in between.
                if (_ViewModel.VisibleCash)
                {
                    Content.TranslationY = Content.TranslationY - 210;
                }
                else
                {
                    Content.TranslationY = Content.TranslationY - 230;
                }
            }
        }

        private void entryQuienRecibe_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                if (_ViewModel.VisibleCash)
                {
                    Content.TranslationY = Content.TranslationY + 210;
                }
                else
                {
                    Content.TranslationY = Content.TranslationY + 230;
                }
            }
        }

        private void entryEfectivo_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                // Cancels the 170 lift applied in entryEfectivo_Focused.
                Content.TranslationY = Content.TranslationY + 170;
            }
        }

        private void entryEfectivo_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content.TranslationY = Content.TranslationY - 170;
            }
        }

        private void entryPropina_Focused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content.TranslationY = Content.TranslationY - 220;
            }
        }

        private void entryPropina_Unfocused(object sender, FocusEventArgs e)
        {
            if (Device.RuntimePlatform == "iOS")
            {
                Content.TranslationY = Content.TranslationY + 220;
            }
        }
    }
}
