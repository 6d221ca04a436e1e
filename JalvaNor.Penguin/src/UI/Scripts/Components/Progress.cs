/*
 * A base class for progress displays; the two-argument overload turns current and max into a
 * fraction, so 3 of 4 gives 0.75, skips a max of zero or less to avoid dividing by zero, and
 * applies no clamping.
 */
using System;

using UnityEngine;
using UnityEngine.UI;

namespace JalvaNor.Penguin.UI.Scripts.Components 
{
    public abstract class Progress : MonoBehaviour 
    {
        public abstract void SetProgress(float progress);

        public void SetProgress(float current, float max) 
        {
            if(max <= 0) {
                return;
            }

            SetProgress(current / max);
        }
    }
}
