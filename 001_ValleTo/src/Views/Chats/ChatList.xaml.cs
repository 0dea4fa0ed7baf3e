/*
 * Shows the chat list as a popup page, bound to a ChatListViewModel, and either opens a chosen
 * chat or closes itself. Chats are reloaded when the page appears and whenever an "UpdateChatList"
 * message arrives while it is visible; the subscription is dropped on disappearing. Two flags
 * ignore repeated taps: CloseAction while the popup is being removed, and OpenChatAction from the
 * start of opening a chat until that chat page disappears.
 */
using System;
using System.Windows.Input;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ValleTo.ViewModels;
using ValleTo.Models.Chat;

namespace ValleTo.Views.Chats
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatList
    {
        /// <summary>
        /// Also set as the BindingContext, so calling GetInfoChats on it refreshes what the page
        /// shows.
        /// </summary>
        private ChatListViewModel _ViewModel;
        /// <summary>
        /// Cleared when the argument is not a chat, when opening throws, or when the opened chat
        /// page disappears; while it is set, further open taps do nothing.
        /// </summary>
        private bool OpenChatAction = false;
        /// <summary>
        /// True only while RemovePageAsync is awaited, so back taps in that window are ignored.
        /// </summary>
        private bool CloseAction = false;
        private ICommand backCommand;

        public ICommand OpenChatCommand { get; set; }
        public ICommand BackCommand
        {
            get
            {
                // Created on the first read and reused afterwards.
                return backCommand ?? (backCommand = new Command(Back));
            }
        }

        public ChatList()
        {

            InitializeComponent();

            OpenChatCommand = new Command(OpenChat);

            BindingContext = _ViewModel = new ChatListViewModel();
        }

        async private void Back(object obj)
        {
            try
            {
                if (!CloseAction)
                {
                    CloseAction = true;

                    await PopupNavigation.Instance.RemovePageAsync(this);

                    CloseAction = false;
                }
            }
            catch (Exception)
            {
                // Reset so that a failed removal does not block every later back action.
                CloseAction = false;
            }
        }

        void SubscribeEvents()
        {
            try
            {
                MessagingCenter.Subscribe<string>(this, "UpdateChatList", (sender) =>
                {
                    _ViewModel.GetInfoChats();
                });
            }
            catch (Exception)
            {
            }
        }

        async private void OpenChat(object obj)
        {
            try
            {
                if (!OpenChatAction)
                {
                    OpenChatAction = true;

                    // No chat page will be opened here to clear the flag later, so it is cleared
                    // at once.
                    if (!(obj is ChatListUI item))
                    {
                        OpenChatAction = false;
                        return;
                    }

                    // Android pushes the chat onto the app's navigation stack (this popup is not on
                    // it); other platforms show it as another popup.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        var ChatPage = new ChatAndroid(item);
                        await Application.Current.MainPage.Navigation.PushAsync(ChatPage);
                        // The handler is attached after the push, and the flag stays set until the
                        // chat page disappears, even though this popup is removed next.
                        ChatPage.Disappearing += ChatPage_Disappearing;
                        await PopupNavigation.Instance.RemovePageAsync(this);
                    }
                    else
                    {
                        var ChatPage = new Chat(item);
                        await PopupNavigation.Instance.PushAsync(ChatPage);
                        ChatPage.Disappearing += ChatPage_Disappearing;
                        // Removing this popup after the chat is shown means the chat list is not
                        // left under the chat.
                        await PopupNavigation.Instance.RemovePageAsync(this);
                    }
                }
            }
            catch (Exception)
            {
                OpenChatAction = false;
            }
        }

        private void ChatPage_Disappearing(object sender, EventArgs e)
        {
            try
            {
                OpenChatAction = false;
            }
            catch (Exception)
            {
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Stops reloads while hidden; OnAppearing subscribes again on the next display.
            MessagingCenter.Unsubscribe<string>(this, "UpdateChatList");
        }

        protected override void OnAppearing()
        {
            App.Page = "ChatList";
            _ViewModel.GetInfoChats();
            MessagingCenter.Subscribe<string>(this, "UpdateChatList", (sender) =>
            {
                _ViewModel.GetInfoChats();
            });
            base.OnAppearing();
        }

        private void SwipeGestureRecognizer_Swiped(object sender, SwipedEventArgs e)
        {
            try
            {
                // Only a left swipe on iOS closes the popup; other directions and platforms are
                // ignored.
                if (e.Direction == SwipeDirection.Left && Device.RuntimePlatform == Device.iOS)
                {
                    this.Back(null);
                }
            }
            catch (Exception)
            {
            }
        }

        private void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                // A tap goes through the same guarded close path as the back command.
                this.Back(null);
            }
            catch (Exception)
            {
            }
        }
    }
}
