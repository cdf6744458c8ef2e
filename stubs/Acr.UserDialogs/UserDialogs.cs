// Stand-in for the Acr.UserDialogs package (platform loading dialogs and toasts), written from the app's calls.
// There is no platform here: the dialogs are state that a host (the phone stand-in) reads and shows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Acr.UserDialogs
{
    public enum MaskType { None, Clear, Black, Gradient }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public interface IUserDialogs
    {
        void ShowLoading(string title = null, MaskType? maskType = null);
        void HideLoading();
        IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null);
        void Toast(string title, TimeSpan? dismissTimer = null);
    }

    public static class UserDialogs
    {
        /// <summary>The dialogs of the app; a host reads their state through <see cref="HostUserDialogs"/>.</summary>
        public static IUserDialogs Instance { get; set; } = new HostUserDialogs();
    }

    /// <summary>Keeps the shown loading dialogs and the toasts for a host to read.</summary>
    public class HostUserDialogs : IUserDialogs
    {
        readonly object gate = new object();
        readonly List<ProgressDialog> shown = new List<ProgressDialog>();
        readonly List<string> toasts = new List<string>();
        ProgressDialog loading;

        /// <summary>True while any loading dialog is shown.</summary>
        public bool IsLoading { get { lock (gate) return shown.Count > 0; } }
        /// <summary>Title of the loading dialog on top (the last shown), or null.</summary>
        public string LoadingTitle { get { lock (gate) return shown.Count > 0 ? shown[shown.Count - 1].Title : null; } }
        /// <summary>Every toast shown so far, oldest first.</summary>
        public IList<string> Toasts { get { lock (gate) return toasts.ToList(); } }

        public void ClearToasts() { lock (gate) toasts.Clear(); }

        public void ShowLoading(string title = null, MaskType? maskType = null)
        {
            lock (gate)
            {
                if (loading == null || !loading.IsShowing) loading = new ProgressDialog(this, title);
                else loading.Title = title;
            }
            loading.Show();
        }

        public void HideLoading()
        {
            ProgressDialog d;
            lock (gate) d = loading;
            d?.Hide();
        }

        public IProgressDialog Loading(string title = null, Action onCancel = null, string cancelText = null, bool show = true, MaskType? maskType = null)
        {
            var d = new ProgressDialog(this, title);
            if (show) d.Show();
            return d;
        }

        public void Toast(string title, TimeSpan? dismissTimer = null)
        {
            lock (gate) toasts.Add(title);
        }

        void SetShown(ProgressDialog d, bool show)
        {
            lock (gate)
            {
                if (!show) shown.Remove(d);
                else if (!shown.Contains(d)) shown.Add(d);
            }
        }

        class ProgressDialog : IProgressDialog
        {
            readonly HostUserDialogs owner;
            public ProgressDialog(HostUserDialogs owner, string title) { this.owner = owner; Title = title; }
            public string Title { get; set; }
            public bool IsShowing { get; private set; }
            public void Show() { IsShowing = true; owner.SetShown(this, true); }
            public void Hide() { IsShowing = false; owner.SetShown(this, false); }
            public void Dispose() => Hide();
        }
    }
}
