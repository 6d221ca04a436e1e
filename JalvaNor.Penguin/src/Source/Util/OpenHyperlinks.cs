/*
 * Makes TextMesh Pro links on this object clickable and highlights the hovered one. Awake caches
 * the text and picks the canvas camera, which is null for screen-space overlay canvases, as TMP's
 * hit tests expect. Entering the object starts a per-frame coroutine that finds the link under the
 * mouse and recolors its vertices. Exiting stops the coroutine and restores the regular color. A
 * click opens the link ID of the link under the mouse as a URL.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace JalvaNor.Penguin.Source.Util
{
	[RequireComponent(typeof(TextMeshProUGUI))]
	public sealed class OpenHyperlinks : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public bool DoesColorChangeOnHover = true;
		public Color RegularColor = Color.blue;
		public Color HoverColor = new Color(0.23529412f, 0.47058824f, 1f);

		private TextMeshProUGUI pTextMeshPro;
		private Canvas pCanvas;
		private Camera pCamera;
		/// <summary>
		/// Index into textInfo.linkInfo of the link tracked as hovered, or -1 when none is.
		/// </summary>
		private int pCurrentLink = -1;
		private Coroutine highlightRoutine;

		public bool IsLinkHighlighted { get { return pCurrentLink != -1; } }

		private void Awake()
		{
			pTextMeshPro = GetComponent<TextMeshProUGUI>();
			pCanvas = GetComponentInParent<Canvas>();
			pCamera = null;
			if (pCanvas.renderMode != RenderMode.ScreenSpaceOverlay)
				pCamera = pCanvas.worldCamera;
		}

		private void Start()
		{
			SetLinkColors();
		}

		public void SetLinkColors()
		{
			// Colors every link present in textInfo at the time of the call.
			for (int linkIndex = 0; linkIndex < pTextMeshPro.textInfo.linkInfo.Length; linkIndex++)
			{
				SetLinkToColor(linkIndex, (linkIdx, vertIdx1) => this.RegularColor);
			}
		}

		private IEnumerator HighlightRoutine()
		{
			while (true)
			{
				int intersectingLink = -1;
				if (TMP_TextUtilities.IsIntersectingRectTransform(pTextMeshPro.rectTransform, Input.mousePosition, pCamera))
					intersectingLink = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera);
				// The old link is reset first. Moving straight from one link to another therefore
				// resets one and highlights the other in the same frame.
				if (pCurrentLink != -1 && intersectingLink != pCurrentLink)
				{
					SetLinkToColor(pCurrentLink, (linkIdx, vertIdx) => this.RegularColor);
					pCurrentLink = -1;
				}
				if (intersectingLink != -1 && intersectingLink != pCurrentLink)
				{
					pCurrentLink = intersectingLink;
					// pCurrentLink is set even when hover coloring is off, so IsLinkHighlighted
					// still reports the hovered link.
					if (DoesColorChangeOnHover)
						SetLinkToColor(intersectingLink, (linkIdx, vertIdx) => this.HoverColor);
				}
				// Yielding null waits one frame, so the hit test repeats every frame while the
				// pointer is over the object.
				yield return null;
			}
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			int linkIndex = TMP_TextUtilities.FindIntersectingLink(pTextMeshPro, Input.mousePosition, pCamera);
			if (linkIndex != -1)
			{
				TMP_LinkInfo linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];
				Application.OpenURL(linkInfo.GetLinkID());
			}
		}

		public void OnPointerEnter(PointerEventData eventData)
		{
			// The handle is kept so OnPointerExit can stop this coroutine.
			highlightRoutine = StartCoroutine(HighlightRoutine());
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (highlightRoutine != null)
			{
				StopCoroutine(highlightRoutine);
				highlightRoutine = null;
			}
			if (pCurrentLink != -1)
			{
				SetLinkToColor(pCurrentLink, (linkIdx, vertIdx) => this.RegularColor);
				pCurrentLink = -1;
			}
		}

		/// <summary>
		/// Writes a color into the four vertices of each visible character in the link, then pushes
		/// all vertex data to the mesh. The delegate receives the character's offset within the
		/// link and the vertex index, though callers here return a fixed color.
		/// </summary>
		private void SetLinkToColor(int linkIndex, System.Func<int, int, Color32> colorForLinkAndVert)
		{
			var linkInfo = pTextMeshPro.textInfo.linkInfo[linkIndex];

			for (var characterIndex = 0; characterIndex < linkInfo.linkTextLength; characterIndex++)
			{
				var characterIdx = linkInfo.linkTextfirstCharacterIndex + characterIndex;

				var charInfo = pTextMeshPro.textInfo.characterInfo[characterIdx];
				var meshIndex = charInfo.materialReferenceIndex;
				var vertexIndex = charInfo.vertexIndex;

				var vertexColors = pTextMeshPro.textInfo.meshInfo[meshIndex].colors32;

				// Invisible characters such as spaces have no quad to color, so they are skipped.
				if (!charInfo.isVisible)
					continue;

				vertexColors[vertexIndex] = colorForLinkAndVert(characterIndex, vertexIndex);
				vertexColors[vertexIndex + 1] = colorForLinkAndVert(characterIndex, vertexIndex + 1);
				vertexColors[vertexIndex + 2] = colorForLinkAndVert(characterIndex, vertexIndex + 2);
				vertexColors[vertexIndex + 3] = colorForLinkAndVert(characterIndex, vertexIndex + 3);
			}

			pTextMeshPro.UpdateVertexData(TMP_VertexDataUpdateFlags.All);
		}
	}
}
