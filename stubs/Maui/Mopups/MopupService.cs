// Stand-in for Mopups.Services: the one popup stack, shown by the phone host above the pages.
using Microsoft.Maui.Controls;
using Mopups.Interfaces;
using Mopups.Pages;

namespace Mopups.Services;

public static class MopupService
{
    public static IPopupNavigation Instance { get; } = new PopupNavigation();

    sealed class PopupNavigation : IPopupNavigation
    {
        readonly List<PopupPage> stack = new();

        public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

        /// <summary>
        /// The animate argument is ignored and the page appears at once, where Mopups runs the
        /// popup's animation when it is true.
        /// </summary>
        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (stack.Contains(page))
                throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
            stack.Add(page);
            page.Parent ??= Application.Current?.MainPage;
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new InvalidOperationException("PopupStack is empty");
            Remove(stack[^1]);
            return Task.CompletedTask;
        }

        public Task PopAllAsync(bool animate = true)
        {
            if (stack.Count == 0)
                throw new InvalidOperationException("PopupStack is empty");
            foreach (var page in stack.ToList())
                Remove(page);
            return Task.CompletedTask;
        }

        void Remove(PopupPage page)
        {
            stack.Remove(page);
            page.SendDisappearing();
            page.Parent = null;
        }
    }
}
