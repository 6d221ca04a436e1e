using UnityEngine;

namespace JalvaNor.Penguin.UI.Controls.Styles
{
    /// <summary>
    /// Base for toggle looks kept as assets; ApplyStyle is the single public entry into each
    /// subclass.
    /// </summary>
    public abstract class ToggleStyle : ScriptableObject
    {
        public void ApplyStyle(PenguinToggle toggle, bool instant)
        {
            ApplyStyleInternal(toggle, instant);
        }

        protected abstract void ApplyStyleInternal(PenguinToggle toggle, bool instant);
    }
}
