// Stand-in of Vuplex 3D WebView (Vuplex.WebView): the canvas web view prefab and its pointer input detector.
using System;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Vuplex.WebView
{
    /// <summary>
    /// A web view on a canvas. On Start (once active and enabled) it creates its WebView, shows the web view's texture
    /// (a blank page of the view's size, nothing is rendered) on its view, loads InitialUrl if set, and completes
    /// WaitUntilInitialized; destroying it disposes the WebView.
    /// </summary>
    public partial class CanvasWebViewPrefab : MonoBehaviour, IPointerClickHandler
    {
        public string InitialUrl;

        readonly TaskCompletionSource<bool> m_initialized = new TaskCompletionSource<bool>();

        public event EventHandler<ClickedEventArgs> Clicked;

        /// <summary>Null until the prefab is initialized.</summary>
        public IWebView WebView { get; private set; }

        public Task WaitUntilInitialized() => m_initialized.Task;

        private void Start()
        {
            WebView = new StandInWebView();
            RawImage view = GetComponentInChildren<RawImage>(true);
            if (view != null)
            {
                Rect size = view.rectTransform.rect;
                view.texture = new Texture2D(Mathf.Max(1, (int)size.width), Mathf.Max(1, (int)size.height));
            }
            if (!string.IsNullOrEmpty(InitialUrl))
            {
                WebView.LoadUrl(InitialUrl);
            }
            m_initialized.TrySetResult(true);
        }

        private void OnDestroy()
        {
            WebView?.Dispose();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Clicked?.Invoke(this, new ClickedEventArgs(eventData != null ? eventData.position : Vector2.zero));
        }
    }

    /// <summary>The prefab's view that takes pointer input; a click on it is a click on its prefab.</summary>
    public partial class CanvasPointerInputDetector : MonoBehaviour, IPointerClickHandler
    {
        public void OnPointerClick(PointerEventData eventData)
        {
            GetComponentInParent<CanvasWebViewPrefab>()?.OnPointerClick(eventData);
        }
    }
}
