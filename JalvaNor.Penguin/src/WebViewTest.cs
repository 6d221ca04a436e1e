/*
 * Adds a PenguinWebView to the assigned RectTransform's GameObject in Awake, then loads a fixed
 * page in Start.
 */
using UnityEngine;
using UnityEngine.UI;
using JalvaNor.Penguin.UI.Controls;

    public class WebViewTest : MonoBehaviour {
        [SerializeField]
        private RectTransform webViewRect;

        private PenguinWebView webView;

        void Awake() {
            webView = webViewRect.gameObject.AddComponent<PenguinWebView>();
        }

        void Start() {
            webView.LoadUrl( "http://www.kids-portal.example" );
        }
    }
