/*
 * Editor-created asset that bundles a brush color collection with two sprites, TargetGraphic and
 * Graphic, for one color swatch.
 */
using JalvaNor.Penguin.Scenes.Corners.DrawCorner.Scripts;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    [CreateAssetMenu(fileName = "Color swatch", menuName = "Draw corner/Color swatch")]
    public class DrawCornerColorSwatch : ScriptableObject
    {
        public BrushColorCollection BrushColors;
        public Sprite TargetGraphic;
        public Sprite Graphic;
    }
}
