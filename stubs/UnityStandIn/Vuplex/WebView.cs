// Stand-in of Vuplex 3D WebView (Vuplex.WebView): the web view interface, its event args, and a page-less web view.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using UnityEngine;
using UnityStandIn;

namespace Vuplex.WebView
{
    public partial class EventArgs<T> : EventArgs
    {
        public EventArgs(T value)
        {
            Value = value;
        }

        public T Value { get; }
    }

    public partial class UrlChangedEventArgs : EventArgs
    {
        public UrlChangedEventArgs(string url)
        {
            Url = url;
        }

        public string Url { get; }
    }

    /// <summary>A click on the web view; Point is the pointer's position.</summary>
    public partial class ClickedEventArgs : EventArgs
    {
        public ClickedEventArgs(Vector2 point)
        {
            Point = point;
        }

        public Vector2 Point { get; }
    }

    public interface IWebView
    {
        event EventHandler<UrlChangedEventArgs> UrlChanged;

        event EventHandler<EventArgs<string>> MessageEmitted;

        string Url { get; }

        bool IsDisposed { get; }

        /// <summary>Scripts run on every page load.</summary>
        List<string> PageLoadScripts { get; }

        void LoadUrl(string url);

        void LoadHtml(string html);

        Task<bool> CanGoBack();

        Task<bool> CanGoForward();

        void GoBack();

        void GoForward();

        void Reload();

        Task<string> ExecuteJavaScript(string javaScript);

        void SetFocused(bool focused);

        void Dispose();
    }

    /// <summary>
    /// A web view without a browser engine: it keeps the URL and the back/forward history and raises UrlChanged
    /// (next frame) when the URL changes. Pages are not loaded: scripts given to ExecuteJavaScript are recorded, and
    /// no message is emitted.
    /// </summary>
    public partial class StandInWebView : IWebView
    {
        readonly List<string> m_history = new List<string>();
        int m_index = -1;

        public event EventHandler<UrlChangedEventArgs> UrlChanged;

        public event EventHandler<EventArgs<string>> MessageEmitted;

        public string Url { get; private set; }

        public bool IsDisposed { get; private set; }

        public bool IsFocused { get; private set; }

        /// <summary>The HTML last given to LoadHtml while its page is shown (null once a URL is loaded).</summary>
        public string Html { get; private set; }

        public List<string> PageLoadScripts { get; } = new List<string>();

        /// <summary>The scripts given to ExecuteJavaScript, oldest first.</summary>
        public List<string> ExecutedScripts { get; } = new List<string>();

        /// <summary>Loading the URL shown again reloads it, as a browser does: the history gets no new entry.</summary>
        public void LoadUrl(string url)
        {
            if (IsDisposed || (url == Url && Html == null))
            {
                return;
            }
            m_history.RemoveRange(m_index + 1, m_history.Count - m_index - 1);
            m_history.Add(url);
            m_index = m_history.Count - 1;
            SetUrl(url);
        }

        public void LoadHtml(string html)
        {
            if (!IsDisposed)
            {
                Html = html;
            }
        }

        public Task<bool> CanGoBack() => Task.FromResult(!IsDisposed && m_index > 0);

        public Task<bool> CanGoForward() => Task.FromResult(!IsDisposed && m_index < m_history.Count - 1);

        public void GoBack()
        {
            if (!IsDisposed && m_index > 0)
            {
                SetUrl(m_history[--m_index]);
            }
        }

        public void GoForward()
        {
            if (!IsDisposed && m_index < m_history.Count - 1)
            {
                SetUrl(m_history[++m_index]);
            }
        }

        public void Reload()
        {
        }

        /// <summary>No page runs scripts here: the script is recorded and the result is null.</summary>
        public Task<string> ExecuteJavaScript(string javaScript)
        {
            if (!IsDisposed)
            {
                ExecutedScripts.Add(javaScript);
            }
            return Task.FromResult<string>(null);
        }

        public void SetFocused(bool focused)
        {
            IsFocused = focused;
        }

        public void Dispose()
        {
            IsDisposed = true;
        }

        void SetUrl(string url)
        {
            Html = null;
            if (url == Url)
            {
                return;
            }
            Url = url;
            Engine.Post(() =>
            {
                if (!IsDisposed)
                {
                    UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
                }
            });
        }
    }

    public interface ICookieManager
    {
        Task<bool> DeleteCookies(string url, string cookieName = null);
    }

    /// <summary>Global web view services.</summary>
    public static partial class Web
    {
        static readonly ICookieManager s_cookies = new StandInCookieManager();

        public static ICookieManager CookieManager => s_cookies;

        /// <summary>The stand-in web views keep no cookies, so deleting always leaves none.</summary>
        sealed class StandInCookieManager : ICookieManager
        {
            public Task<bool> DeleteCookies(string url, string cookieName = null) => Task.FromResult(true);
        }
    }
}

namespace Vuplex.WebView.Internal
{
    /// <summary>The on-screen keyboard's manager; the project reads its Instance by reflection to create it early.</summary>
    public partial class KeyboardManager
    {
        public static KeyboardManager Instance { get; } = new KeyboardManager();
    }
}
