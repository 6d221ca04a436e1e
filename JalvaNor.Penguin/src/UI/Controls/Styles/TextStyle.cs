/*
 * Font and color asset applied by PenguinTextStyleSetter; FormerlySerializedAs lets assets saved
 * under the old lowercase field names still load their values.
 */
using JalvaNor.Platypus.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Custom style asset for texts.
    /// </summary>
    [CreateAssetMenu(menuName = "Styles/Text style")]
    public class TextStyle : ScriptableObject
    {
        [FormerlySerializedAs("color")]
        public ColorReference Color;
        [FormerlySerializedAs("fontAsset")]
        public TMP_FontAsset FontAsset;
    }
}
