/*
 * Renders a small XML document as a vertical stack of TextMeshPro text blocks and images under
 * this object's RectTransform. ShowDoc clears the existing children, then walks the root element's
 * direct children. It sends "img" nodes to CreateImage and every other node to CreateText, which
 * styles the node by matching its tag name against the configured styles. Each creator returns the
 * height it adds. ShowDoc sums these heights from the layout's top padding and sets the summed
 * total as the height of this RectTransform. Link colours are applied when the text is created and
 * again one second later.
 */
using System.Collections.Generic;
using System.Xml;
using JalvaNor.Penguin.UI.Controls;
using JalvaNor.Penguin.UI.Controls.Styles;
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using JalvaNor.Penguin.Source.Managers;

namespace JalvaNor.Penguin.Source.Util
{
    public class DocDisplay : MonoBehaviour
    {
        /// <summary>
        /// Per-tag settings that CreateText looks up by element name; a tag with no entry is not
        /// rendered.
        /// </summary>
        [System.Serializable]
        public class TagStyle
        {
            [SerializeField]
            private string tag;
            public string Tag { get { return tag; } }

            [SerializeField]
            private TextStyle style;
            public TextStyle Style { get { return style; } }

            [SerializeField]
            private float fontSize = 30;
            public float FontSize { get { return fontSize; } }

            [SerializeField]
            private TextAlignmentOptions alignment;
            public TextAlignmentOptions Alignment { get { return alignment; } }

            [SerializeField]
            private float padding = 50;
            public float Padding { get { return padding; } }

        }

        [SerializeField]
        private VerticalLayoutGroup layout;

        [SerializeField]
        private GameObject imagePrefab;

        [SerializeField]
        private List<TagStyle> styles;

        [SerializeField]
        private List<Sprite> sprites;

        [SerializeField]
        private ColorReference linkColor;

        public string test;

        /// <summary>
        /// Parses the XML held in the test string and renders it at startup.
        /// </summary>
        private void Start()
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs or entities referenced by the XML are not fetched.
            doc.XmlResolver = null;
            doc.LoadXml(test);
            ShowDoc(doc);
        }

        public void ShowDoc(XmlDocument doc)
        {
            //destroy children
            for (int i = 0; i < transform.childCount; i++)
            {
                // Destroy is deferred until the end of the frame, so childCount does not shrink
                // while this loop runs.
                Destroy(transform.GetChild(i).gameObject);
            }

            float totalHeight = layout.padding.top;

            RectTransform myRect = transform as RectTransform;

            // Text blocks are laid out at this width, which is the rect width minus the layout's
            // left and right padding.
            float contentWidth = myRect.rect.width - layout.padding.left - layout.padding.right;

            // Only direct children of the root element become blocks; any markup nested inside a
            // text node is flattened into its InnerText.
            foreach (XmlNode node in doc.DocumentElement)
            {
                if(node.Name == "img")
                {
                    totalHeight += CreateImage(node);
                }
                else
                {
                    totalHeight += CreateText(node, contentWidth);
                }
            }

            // Runs after a one-second wait and calls SetLinkColors again on every OpenHyperlinks
            // component in the children.
            StartCoroutine(TEMP());

            if (myRect != null)
            {
                myRect.sizeDelta = new Vector2(myRect.sizeDelta.x, totalHeight);
            }

        }

        IEnumerator TEMP()
        {
            yield return new WaitForSeconds(1);

            var links = GetComponentsInChildren<OpenHyperlinks>();
            foreach (var item in links)
            {
                item.SetLinkColors();
            }
        }

        float CreateText(XmlNode node, float contentWidth)
        {
            // The first style whose Tag equals the element name is used; if none matches, the node
            // adds nothing and contributes zero height.
            var style = styles.Find((TagStyle ts) => { return ts.Tag == node.Name; });
            if (style == null)
            {
                return 0;
            }

            GameObject go = new GameObject(node.Name);
            RectTransform rt = go.AddComponent<RectTransform>();
            rt.SetParent(transform, false);
            rt.localScale = Vector3.one;
            TextMeshProUGUI text = go.AddComponent<TextMeshProUGUI>();

            text.text = node.InnerText;
            text.fontSize = style.FontSize;
            text.alignment = style.Alignment;

            PenguinTextStyleSetter ts = go.AddComponent<PenguinTextStyleSetter>();
            ts.Style = style.Style;
            ts.enabled = false;

            // The width is fixed before the mesh update so the text wraps at contentWidth; the 100
            // height is only temporary.
            rt.sizeDelta = new Vector2(contentWidth, 100);

            // Forcing the mesh update makes text.bounds reflect the wrapped text immediately
            // instead of on the next frame.
            text.ForceMeshUpdate();

            rt.sizeDelta = new Vector2(rt.sizeDelta.x, text.bounds.size.y + style.Padding);

            OpenHyperlinks link = go.AddComponent<OpenHyperlinks>();
            link.RegularColor = linkColor.Value;
            link.SetLinkColors();

            // For example, text bounds of 120, a style padding of 50 and a layout spacing of 10
            // give a rect height of 170 and a returned height of 180.
            return text.bounds.size.y + layout.spacing + style.Padding;
        }

        float CreateImage(XmlNode node)
        {
            var attr = XmlUtil.GetStringAttribute(node, "href");
            if (string.IsNullOrEmpty(attr))
            {
                return 0;
            }

            // The href attribute must equal the name of a sprite in the serialized list; an
            // unmatched or missing href skips the node.
            var image = sprites.Find((Sprite s) => { return s.name == attr; });
            if (image == null)
            {
                return 0;
            }

            GameObject obj = GameObject.Instantiate(imagePrefab, transform, false);
            RectTransform rt = obj.transform as RectTransform;
            // The prefab must contain a child at "padding/image" with an Image component.
            Image img = rt.Find("padding/image").GetComponent<Image>();
            img.sprite = image;

            // The height comes from the prefab's own rect, not from the sprite's size.
            return rt.rect.height + layout.spacing;
        }

    }
}
