// Stand-in for the Rg.Plugins.Popup package (pages shown as popups over the app), written from the app's calls.
// There is no platform here: the popups are a stack that a host (the phone stand-in) reads and shows over the page.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
        void Preparing(View content, PopupPage page);
        Task Appearing(View content, PopupPage page);
        Task Disappearing(View content, PopupPage page);
    }

    /// <summary>Scales (and moves, when the page has a size) the popup's content in and out.</summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.SinOut;
        public Easing EasingOut { get; set; } = Easing.SinIn;
        public bool HasBackgroundAnimation { get; set; } = true;

        public void Preparing(View content, PopupPage page)
        {
            if (HasBackgroundAnimation) page.Opacity = 0;
            if (content == null) return;
            content.Scale = ScaleIn;
            content.TranslationY = Offset(PositionIn, page.Height);
        }

        public Task Appearing(View content, PopupPage page)
        {
            var tasks = new List<Task>();
            if (HasBackgroundAnimation) tasks.Add(page.FadeTo(1, DurationIn, EasingIn));
            if (content != null)
            {
                tasks.Add(content.ScaleTo(1, DurationIn, EasingIn));
                tasks.Add(content.TranslateTo(0, 0, DurationIn, EasingIn));
            }
            return Task.WhenAll(tasks);
        }

        public Task Disappearing(View content, PopupPage page)
        {
            var tasks = new List<Task>();
            if (HasBackgroundAnimation) tasks.Add(page.FadeTo(0, DurationOut, EasingOut));
            if (content != null)
            {
                tasks.Add(content.ScaleTo(ScaleOut, DurationOut, EasingOut));
                tasks.Add(content.TranslateTo(0, Offset(PositionOut, page.Height), DurationOut, EasingOut));
            }
            return Task.WhenAll(tasks);
        }

        static double Offset(MoveAnimationOptions position, double height)
        {
            if (height <= 0) return 0;
            return position == MoveAnimationOptions.Top ? -height : position == MoveAnimationOptions.Bottom ? height : 0;
        }
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public IPopupAnimation Animation { get; set; } = new ScaleAnimation();

        /// <summary>A tap outside the popup's content; true closes the popup.</summary>
        protected virtual bool OnBackgroundClicked() => true;
    }
}

namespace Rg.Plugins.Popup.Services
{
    /// <summary>The popup stack. A host shows <see cref="PopupStack"/> (last = on top) over the current page.</summary>
    public static class PopupNavigation
    {
        static readonly List<PopupPage> stack = new List<PopupPage>();

        public static IReadOnlyList<PopupPage> PopupStack { get { lock (stack) return stack.ToList(); } }

        /// <summary>Raised after a popup was pushed (Appearing already sent).</summary>
        public static event EventHandler<PopupPage> Pushed;

        public static async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            lock (stack)
            {
                if (stack.Contains(page)) throw new InvalidOperationException("The page has already been pushed.");
                stack.Add(page);
            }
            if (animate) page.Animation?.Preparing(page.Content, page);
            page.SendAppearing();
            Pushed?.Invoke(null, page);
            if (animate && page.Animation != null) await page.Animation.Appearing(page.Content, page);
        }

        public static Task PopAsync(bool animate = true)
        {
            PopupPage page;
            lock (stack)
            {
                if (stack.Count == 0) throw new IndexOutOfRangeException("No popup page is shown.");
                page = stack[stack.Count - 1];
            }
            return RemovePageAsync(page, animate);
        }

        public static async Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            lock (stack)
            {
                if (!stack.Remove(page)) throw new InvalidOperationException("The page is not on the popup stack.");
            }
            if (animate && page.Animation != null) await page.Animation.Disappearing(page.Content, page);
            page.SendDisappearing();
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation sender, PopupPage page, bool animate = true) => PopupNavigation.PushAsync(page, animate);

        public static Task PopPopupAsync(this INavigation sender, bool animate = true) => PopupNavigation.PopAsync(animate);
    }
}
