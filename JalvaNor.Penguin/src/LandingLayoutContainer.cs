/*
 * Holds the Top, Content and Bottom layout areas and can switch all three background Images on or
 * off together as a debug aid.
 */
using JalvaNor.Penguin.Util;
using UnityEngine;
using UnityEngine.UI;

    public class LandingLayoutContainer : MonoBehaviour 
    {
        public RectTransform Top;
        public RectTransform Content;
        public RectTransform Bottom;
        bool debugColorsActive;

        #region Methods


        public void UpdateContentSize()
        {
            PLog.Debug("UpdateContentSize Not Yet Implemented");
        }

        public void ToggleAreaDebugColors()
        {
            debugColorsActive = !debugColorsActive;
            Image topImage = Top.GetComponent<Image>();
            // The chained assignment sets the Content and Bottom images to the new flag and reuses
            // it for Top. After each toggle all three match, and each area needs an Image
            // component.
            bool enableActiveSquare = Content.GetComponent<Image>().enabled = Bottom.GetComponent<Image>().enabled = debugColorsActive;
            topImage.enabled = enableActiveSquare;
        }

        #endregion
    }
