// Replaces Rg.Plugins.Popup (NuGet, not served): the popup stack (Rg.Plugins.Popup.Services.PopupNavigation,
// Contracts.IPopupNavigation) and the INavigation extensions. Pushing gives the page the main page as parent and
// sends it Appearing; removing sends Disappearing and detaches it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    // The package's root namespace (its Android side, Popup.Init and Popup.SendBackPressed, lives with the Android
    // stand-in).
    internal static class NamespaceMarker
    {
    }
}

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task PopAllAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        static readonly Lazy<IPopupNavigation> instance = new Lazy<IPopupNavigation>(() => new PopupNavigationImpl());

        public static IPopupNavigation Instance => instance.Value;

        // The package's older static calls; they act on Instance.
        public static IReadOnlyList<PopupPage> PopupStack => Instance.PopupStack;

        public static Task PushAsync(PopupPage page, bool animate = true) => Instance.PushAsync(page, animate);

        public static Task PopAsync(bool animate = true) => Instance.PopAsync(animate);

        public static Task PopAllAsync(bool animate = true) => Instance.PopAllAsync(animate);

        public static Task RemovePageAsync(PopupPage page, bool animate = true) => Instance.RemovePageAsync(page, animate);
    }

    internal sealed class PopupNavigationImpl : IPopupNavigation
    {
        readonly object gate = new object();
        readonly List<PopupPage> stack = new List<PopupPage>();
        readonly Dictionary<PopupPage, Task> removing = new Dictionary<PopupPage, Task>();

        public IReadOnlyList<PopupPage> PopupStack
        {
            get { lock (gate) return stack.ToList(); }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (stack.Contains(page))
                    throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                stack.Add(page);
            }
            // As the package's Android side does: the main page is the parent, so the popup's Navigation pushes there.
            page.Parent = (Element)Application.Current.MainPage ?? Application.Current;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            PopupPage last;
            lock (gate)
            {
                if (stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                last = stack[stack.Count - 1];
            }
            return RemovePageAsync(last, animate);
        }

        /// <summary>
        /// As in the package, the removals of all the pages start at once.
        /// </summary>
        public Task PopAllAsync(bool animate = true)
        {
            lock (gate)
            {
                if (stack.Count == 0)
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                return Task.WhenAll(stack.AsEnumerable().Reverse().ToList().Select(page => RemovePageAsync(page, animate)));
            }
        }

        /// <summary>
        /// As in the package, the page stays on the stack until its removal has run (a turn of the main loop, where
        /// the package animates), and removing it again meanwhile answers the same removal.
        /// </summary>
        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
                throw new ArgumentNullException(nameof(page));
            lock (gate)
            {
                if (removing.TryGetValue(page, out var running))
                    return running;
                if (!stack.Contains(page))
                    throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                running = Remove(page);
                if (!running.IsCompleted)
                    removing[page] = running;
                return running;
            }
        }

        async Task Remove(PopupPage page)
        {
            await Task.Yield();
            page.SendDisappearing();
            lock (gate)
            {
                stack.Remove(page);
                removing.Remove(page);
            }
            page.Parent = null;
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true)
            => PopupNavigation.Instance.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true)
            => PopupNavigation.Instance.PopAsync(animate);

        public static Task PopAllPopupAsync(this INavigation sender, bool animate = true)
            => PopupNavigation.Instance.PopAllAsync(animate);

        public static Task RemovePopupPageAsync(this INavigation sender, PopupPage page, bool animate = true)
            => PopupNavigation.Instance.RemovePageAsync(page, animate);
    }
}
