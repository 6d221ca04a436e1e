/*
 * Makes a horizontal ScrollRect wrap without end: when the view nears either edge, three children
 * move from the far end to the near one and the normalized position shifts by three children's
 * worth so the visible content stays in place. The maths assumes all children share one width.
 */
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components 
{
    public class LoopingScroll : MonoBehaviour
    {
        private ScrollRect scroll;
        
        private void Awake()
        {
            scroll = GetComponent<ScrollRect>();
            scroll.onValueChanged.AddListener(UpdateScroll);
        }

        private void UpdateScroll(Vector2 progress)
        {
            print(progress.x);

            // Fraction of the normalized range one child spans; the range covers the content width
            // minus the viewport width.
            var viewRect = scroll.viewport != null ? scroll.viewport : (RectTransform)scroll.transform;
            // Content 1000 wide with 10 children in a 400 viewport gives 100 / 600 ≈ 0.167 per
            // child.
            var width = scroll.content.rect.width / scroll.content.childCount / (scroll.content.rect.width - viewRect.rect.width);

            // Within two children of the left edge: at 0.3 ≤ 0.333, three children move to the
            // front and the position becomes 0.3 + 0.5 = 0.8.
            if(progress.x <= width * 2f) {
                for (int i = 0; i < 3; i++)
                {
                    scroll.content.GetChild(scroll.content.childCount - 1).SetAsFirstSibling();
                }

                scroll.horizontalNormalizedPosition += width * 3f;
            }
            else if (progress.x >= 1f - width * 2f) {
                for (int i = 0; i < 3; i++)
                {
                    scroll.content.GetChild(0).SetAsLastSibling();
                }

                scroll.horizontalNormalizedPosition -= width * 3f;
                // Velocity is cleared only after wrapping at the right edge.
                scroll.velocity = Vector2.zero;
            }
        }
    }
}
