/*
 * Runs the client call from the Chat popup at most once at a time, skipping requests while a
 * previous call is still awaiting.
 */
using System;

namespace ValleTo.Views.Chats
{
    public partial class Chat : Rg.Plugins.Popup.Pages.PopupPage
    {
        async void CallClient()
        {
            try
            {
                if (!CallClientAction)
                {
                    CallClientAction = true;
                    await CallClientLocal();
                    CallClientAction = false;
                }
            }catch(Exception)
            {
                // Clearing the flag on failure keeps one thrown call from blocking every later
                // call.
                CallClientAction = false;
            }
        }
    }
}
