// Stand-in for TextMeshPro (TMPro, text): TMP_Text, TextMeshProUGUI, TextMeshPro hold their settings; textInfo (characters, links, lines) is computed from the text, sizes are estimated, nothing is drawn.
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
	public enum TextAlignmentOptions { TopLeft = 257, Left = 513, Center = 514, Justified = 520, CenterGeoAligned = 544 }

	[Flags] public enum TMP_VertexDataUpdateFlags { All = 0xFF }

	public class TMP_FontAsset : ScriptableObject
	{
		public Material material;
		public Texture2D atlas;
		[SerializeField] private Texture2D m_AtlasTexture;

		public Texture2D atlasTexture => m_AtlasTexture;

		/// <summary>A font asset holds its atlas texture (blank: art) and the material TextMeshPro makes for it, which draws that atlas.</summary>
		public TMP_FontAsset()
		{
			m_AtlasTexture = new Texture2D(1, 1);
			material = new Material(Shader.Find("TextMeshPro/Distance Field")) { mainTexture = m_AtlasTexture };
		}
	}

	public struct TMP_CharacterInfo
	{
		public bool isVisible;
		public int materialReferenceIndex;
		public int vertexIndex;
	}

	public struct TMP_LinkInfo
	{
		public int linkTextfirstCharacterIndex;
		public int linkTextLength;
		internal string linkId;

		public string GetLinkID() => linkId ?? string.Empty;
	}

	public struct TMP_MeshInfo
	{
		public Color32[] colors32;
	}

	/// <summary>One entry per character after rich-text tags are removed; visible characters own four vertices each.</summary>
	public class TMP_TextInfo
	{
		public int lineCount;
		public TMP_CharacterInfo[] characterInfo = new TMP_CharacterInfo[0];
		public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
		public TMP_MeshInfo[] meshInfo = { new TMP_MeshInfo { colors32 = new Color32[0] } };
	}

	public abstract class TMP_Text : MaskableGraphic
	{
		// Estimated glyph advance and line height, in units of the font size.
		const float CharWidth = 0.5f, LineHeight = 1.2f;
		static readonly Regex Tag = new Regex(@"\G<(/?)([a-zA-Z#][^<>]*)>");

		[SerializeField] protected string m_text = string.Empty;
		[SerializeField] protected TMP_FontAsset m_fontAsset;
		[SerializeField] protected Material m_fontMaterial;
		[SerializeField] protected float m_fontSize = 36f;
		[SerializeField] protected float m_fontSizeMin = 18f;
		[SerializeField] protected float m_fontSizeMax = 72f;
		[SerializeField] protected bool m_enableAutoSizing;
		[SerializeField] protected bool m_enableWordWrapping = true;
		[SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
		private TMP_TextInfo m_textInfo;

		/// <summary>
		/// Clearing m_textInfo makes textInfo reparse on its next read, whereas TextMeshPro keeps
		/// the old textInfo until the mesh is rebuilt or ForceMeshUpdate runs.
		/// </summary>
		public virtual string text { get => m_text; set { m_text = value; m_textInfo = null; } }
		public TMP_FontAsset font { get => m_fontAsset; set => m_fontAsset = value; }
		public virtual Material fontMaterial { get => m_fontMaterial; set => m_fontMaterial = value; }
		public float fontSize { get => m_fontSize; set { m_fontSize = value; m_textInfo = null; } }
		public float fontSizeMin { get => m_fontSizeMin; set => m_fontSizeMin = value; }
		public float fontSizeMax { get => m_fontSizeMax; set => m_fontSizeMax = value; }
		/// <summary>
		/// Auto sizing is stored but never applied: Measure uses fontSize as set, where TextMeshPro
		/// picks a size between fontSizeMin and fontSizeMax.
		/// </summary>
		public bool enableAutoSizing { get => m_enableAutoSizing; set => m_enableAutoSizing = value; }
		public bool enableWordWrapping { get => m_enableWordWrapping; set { m_enableWordWrapping = value; m_textInfo = null; } }
		public TextAlignmentOptions alignment { get => m_textAlignment; set => m_textAlignment = value; }

		/// <summary>Rebuilt when the text or its size settings changed, or on ForceMeshUpdate.</summary>
		public TMP_TextInfo textInfo => m_textInfo ?? (m_textInfo = Parse());

		public Bounds bounds => textBounds;
		public Bounds textBounds => new Bounds(Vector3.zero, Measure(RectWidth(), out _));

		public void SetText(string sourceText) => text = sourceText;

		public virtual void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false) => m_textInfo = Parse();

		/// <summary>Uploads edited vertex data to the mesh in TextMeshPro; there is no mesh here.</summary>
		public virtual void UpdateVertexData(TMP_VertexDataUpdateFlags flags) { }

		public Vector2 GetPreferredValues(float width, float height) => Measure(width, out _);

		float RectWidth() => rectTransform != null ? rectTransform.rect.width : 0f;

		// Width of the longest line and height of all lines, wrapping at width when word wrapping is on.
		Vector2 Measure(float width, out int lines)
		{
			string plain = Plain(m_text);
			float advance = m_fontSize * CharWidth;
			// Wrapping splits by character count, not between words: fontSize 36 gives an advance
			// of 18, and width 100 fits 5 a line, so "hello world" takes 3 lines and measures 90
			// by 129.6.
			int perLine = m_enableWordWrapping && width > 0f && !float.IsInfinity(width) && advance > 0f ? Math.Max(1, (int)(width / advance)) : int.MaxValue;
			int longest = 0;
			lines = 0;
			if (plain.Length > 0)
				foreach (var line in plain.Split('\n'))
				{
					lines += line.Length <= perLine ? 1 : (line.Length + perLine - 1) / perLine;
					longest = Math.Max(longest, Math.Min(line.Length, perLine));
				}
			return new Vector2(longest * advance, lines * m_fontSize * LineHeight);
		}

		static string Plain(string source)
		{
			if (string.IsNullOrEmpty(source)) return string.Empty;
			var sb = new StringBuilder(source.Length);
			for (int i = 0; i < source.Length; i++)
			{
				var m = source[i] == '<' ? Tag.Match(source, i) : null;
				if (m != null && m.Success) i += m.Length - 1;
				else sb.Append(source[i]);
			}
			return sb.ToString();
		}

		TMP_TextInfo Parse()
		{
			string s = m_text ?? string.Empty;
			var chars = new List<TMP_CharacterInfo>();
			var links = new List<TMP_LinkInfo>();
			int visible = 0;
			bool linkOpen = false;
			for (int i = 0; i < s.Length; i++)
			{
				var m = s[i] == '<' ? Tag.Match(s, i) : null;
				// Every tag starting with a letter or # is dropped, even <br>, <sprite> and names
				// TextMeshPro does not know, which it turns into a line break, a character or
				// plain text.
				if (m != null && m.Success)
				{
					string name = m.Groups[2].Value;
					if (m.Groups[1].Value.Length == 0 && name.StartsWith("link=", StringComparison.OrdinalIgnoreCase))
					{
						links.Add(new TMP_LinkInfo { linkTextfirstCharacterIndex = chars.Count, linkId = name.Substring(5).Trim().Trim('"', '\'') });
						linkOpen = true;
					}
					else if (m.Groups[1].Value.Length == 1 && name.Equals("link", StringComparison.OrdinalIgnoreCase) && linkOpen)
					{
						CloseLink(links, chars.Count);
						linkOpen = false;
					}
					i += m.Length - 1;
					continue;
				}
				bool isVisible = !char.IsWhiteSpace(s[i]) && !char.IsControl(s[i]);
				chars.Add(new TMP_CharacterInfo { isVisible = isVisible, materialReferenceIndex = 0, vertexIndex = visible * 4 });
				if (isVisible) visible++;
			}
			if (linkOpen) CloseLink(links, chars.Count);
			var colors = new Color32[visible * 4];
			// Every vertex gets the graphic's colour; <color> tags are not applied.
			Color32 vertexColor = color;
			for (int i = 0; i < colors.Length; i++) colors[i] = vertexColor;
			Measure(RectWidth(), out int lineCount);
			return new TMP_TextInfo
			{
				lineCount = lineCount,
				characterInfo = chars.ToArray(),
				linkInfo = links.ToArray(),
				meshInfo = new[] { new TMP_MeshInfo { colors32 = colors } },
			};
		}

		static void CloseLink(List<TMP_LinkInfo> links, int end)
		{
			var link = links[links.Count - 1];
			link.linkTextLength = end - link.linkTextfirstCharacterIndex;
			links[links.Count - 1] = link;
		}
	}

	public class TextMeshProUGUI : TMP_Text { }

	public class TextMeshPro : TMP_Text
	{
		[SerializeField] private int m_sortingOrder;

		public int sortingOrder { get => m_sortingOrder; set => m_sortingOrder = value; }
	}

	public static class TMP_TextUtilities
	{
		public static bool IsIntersectingRectTransform(RectTransform rectTransform, Vector3 position, Camera camera)
			=> RectTransformUtility.RectangleContainsScreenPoint(rectTransform, position, camera);

		/// <summary>Glyphs are not laid out here, so no link is ever found under a point.</summary>
		public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera) => -1;
	}
}
