/*
 * A brush toggle that also draws with a texture. It fills the LineConfig as BrushToggle does and
 * then sets its pattern as the line texture.
 */
using PaintCraft.Tools;
using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.Scenes.Corners.DrawCorner
{
    [RequireComponent(typeof(Toggle))]
    public class PatternBrushToggle : BrushToggle
    {
        [SerializeField]
        private Texture2D pattern;

        public override void UpdateLineConfig(LineConfig lineConfig)
        {
            base.UpdateLineConfig(lineConfig);
            lineConfig.texture = pattern;
        }

        public Texture2D Pattern
        {
            get => pattern;
            set => pattern = value;
        }
    }
}
