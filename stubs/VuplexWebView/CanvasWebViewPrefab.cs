// Stand-in for Vuplex 3D WebView (Vuplex.WebView, CanvasWebViewPrefab): a web view that renders nothing; it initialises on its first frame and follows the URLs it is told to load.
using System;
using UnityEngine;

namespace Vuplex.WebView
{
	public class UrlChangedEventArgs : EventArgs
	{
		public UrlChangedEventArgs(string url) { Url = url; }
		public string Url { get; private set; }
	}

	public interface IWebView
	{
		event EventHandler<UrlChangedEventArgs> UrlChanged;
		void LoadUrl(string url);
	}

	public class CanvasWebViewPrefab : MonoBehaviour
	{
		sealed class HeadlessWebView : IWebView
		{
			public event EventHandler<UrlChangedEventArgs> UrlChanged;
			public string Url { get; private set; }

			public void LoadUrl(string url)
			{
				Url = url;
				UrlChanged?.Invoke(this, new UrlChangedEventArgs(url));
			}
		}

		public event EventHandler Initialized;

		/// <summary>Null until Initialized has been raised.</summary>
		public IWebView WebView { get; private set; }

		/// <summary>Creates the prefab under a new UI object; it initialises on its first frame.</summary>
		public static CanvasWebViewPrefab Instantiate()
		{
			return new GameObject("CanvasWebViewPrefab", typeof(RectTransform)).AddComponent<CanvasWebViewPrefab>();
		}

		void Start()
		{
			WebView = new HeadlessWebView();
			Initialized?.Invoke(this, EventArgs.Empty);
		}
	}
}
