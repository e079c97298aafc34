// Stands in for the screen as Forms' Android renderer draws it: which page is shown. Like the
// renderer, after each change (MainPage set, NavigationPage push/pop, modal push/pop) it marks the
// shown pages IsPlatformEnabled and sends Disappearing to the pages that went away and Appearing to
// the ones that came, on the main thread after the navigating code has run. Toasts are shown here
// too (printed and recorded).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace AndroidStandIn
{
    public static class Screen
    {
        private static readonly object s_lock = new object();
        private static readonly List<Page> s_shown = new List<Page>();
        private static readonly List<string> s_toasts = new List<string>();
        private static Application s_app;
        private static List<Page> s_visible = new List<Page>();
        private static int s_renderPosted;

        /// <summary>The page the user sees now: the top modal page, else MainPage, followed down
        /// through NavigationPage.CurrentPage; as of the last render (null before the first).</summary>
        public static Page Top => MainThread.Run(() => s_visible.LastOrDefault());

        /// <summary>Every page that came to the top, in order.</summary>
        public static IReadOnlyList<Page> Shown
        {
            get { lock (s_lock) return s_shown.ToArray(); }
        }

        /// <summary>Every toast text shown, in order.</summary>
        public static IReadOnlyList<string> Toasts
        {
            get { lock (s_lock) return s_toasts.ToArray(); }
        }

        public static event Action<Page> PageShown;

        public static event Action<string> ToastShown;

        /// <summary>Forgets the recorded pages and toasts.</summary>
        public static void Clear()
        {
            lock (s_lock)
            {
                s_shown.Clear();
                s_toasts.Clear();
            }
        }

        internal static void ShowToast(string text)
        {
            lock (s_lock)
                s_toasts.Add(text);
            Console.WriteLine("[toast] " + text);
            ToastShown?.Invoke(text);
        }

        /// <summary>Starts drawing the application (FormsAppCompatActivity.LoadApplication).</summary>
        internal static void Show(Application app)
        {
            if (s_app != null)
            {
                s_app.PropertyChanged -= OnChanged;
                s_app.ModalPushed -= OnModal;
                s_app.ModalPopped -= OnModal;
            }
            s_app = app;
            s_visible = new List<Page>();
            app.PropertyChanged += OnChanged;
            app.ModalPushed += OnModal;
            app.ModalPopped += OnModal;
            PostRender();
        }

        private static void OnChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage) || e.PropertyName == nameof(NavigationPage.CurrentPage))
                PostRender();
        }

        private static void OnModal(object sender, EventArgs e) => PostRender();

        private static void PostRender()
        {
            if (System.Threading.Interlocked.Exchange(ref s_renderPosted, 1) == 0)
                MainThread.Post(Render);
        }

        private static void Render()
        {
            s_renderPosted = 0;
            var app = s_app;
            if (app == null)
                return;

            var chain = new List<Page>();
            for (Page page = app.NavigationProxy.ModalStack.LastOrDefault() ?? app.MainPage; page != null;
                 page = (page as IPageContainer<Page>)?.CurrentPage)
            {
                chain.Add(page);
                if (page is IPageContainer<Page>)
                {
                    page.PropertyChanged -= OnChanged;
                    page.PropertyChanged += OnChanged;
                }
            }

            var before = s_visible;
            s_visible = chain;
            for (int i = before.Count - 1; i >= 0; i--)
            {
                if (!chain.Contains(before[i]))
                    before[i].SendDisappearing();
            }
            foreach (var page in chain)
                page.IsPlatformEnabled = true;
            foreach (var page in chain)
                page.SendAppearing();

            var top = chain.LastOrDefault();
            if (top != null && top != before.LastOrDefault())
            {
                lock (s_lock)
                    s_shown.Add(top);
                PageShown?.Invoke(top);
            }
        }
    }
}
