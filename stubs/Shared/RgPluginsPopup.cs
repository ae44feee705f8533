// Stand-in for the shared-side surface of Rg.Plugins.Popup, which no registry here serves:
// PopupPage, the popup stack and the push/pop extensions on INavigation, with only the members the
// project calls. The stack is real: a push shows the popup over the page and raises its Appearing,
// a pop removes the top one and raises its Disappearing.
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        internal static readonly List<PopupPage> Stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack => Stack;

        /// <summary>The platform's part of a push: it shows the popup before its Appearing.</summary>
        public static System.Action<PopupPage> Showing;
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtension
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true)
        {
            page.Parent = Application.Current;
            PopupNavigation.Stack.Add(page);
            PopupNavigation.Showing?.Invoke(page);
            page.SendAppearing();
            return Task.CompletedTask;
        }

        public static Task PopPopupAsync(this INavigation navigation, bool animate = true)
        {
            if (PopupNavigation.Stack.Count > 0)
            {
                var page = PopupNavigation.Stack[PopupNavigation.Stack.Count - 1];
                PopupNavigation.Stack.RemoveAt(PopupNavigation.Stack.Count - 1);
                page.SendDisappearing();
                page.Parent = null;
            }
            return Task.CompletedTask;
        }
    }
}
