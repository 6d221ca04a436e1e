/*
 * Adds transitions, input blocking and screen orientation on top of View. Showing and hiding mark
 * the view InTransition and disable its GraphicRaycaster. If a UiItemBase component is present, it
 * animates visibility and its completion events call ShowComplete or HideComplete; otherwise those
 * run immediately. ShowComplete ends the transition and re-enables input. HideComplete deactivates
 * the GameObject and raises OnVisualHideComplete, which ViewController uses to destroy closed
 * views. Every show and reactivation reapplies the orientation chosen for the device type.
 */
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using JalvaNor.Penguin.UI.Animation;
using JalvaNor.Penguin.Source.Util;

namespace JalvaNor.Penguin.UI.Views
{
    public abstract class SimpleView : View
    {

        private UiItemBase animator;
        public GraphicRaycaster GraphicsRaycaster { get; private set; }

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name. This orientation
        /// applies to every device type except phones.
        /// </summary>
        [FormerlySerializedAs("forcedOrientation"), SerializeField] Orientations baseOrientation = Orientations.Landscape;
        /// <summary>
        /// Replaces baseOrientation when DeviceInformation reports a phone.
        /// </summary>
        [SerializeField] Orientations phoneOrientation = Orientations.Any;

        /// <summary>
        /// Inherit has no case in UpdateOrientation. Choosing it leaves the Screen settings
        /// untouched and only notifies OnUpdateOrientation.
        /// </summary>
        public enum Orientations { Portrait, Landscape, Any, Inherit }
        /// <summary>
        /// Static, so one subscriber list is shared by all views. It fires with the resolved
        /// orientation before Screen is changed.
        /// </summary>
        public static Action<Orientations> OnUpdateOrientation;

        protected override void Awake()
        {
            base.Awake();
            // try to get animator
            animator = GetComponent<UiItemBase>();
            if (animator != null)
            {
                animator.OnHideComplete += HideComplete;
                animator.OnShowComplete += ShowComplete;
            }
            GraphicsRaycaster = GetComponent<GraphicRaycaster>();
        }

        public override void VisualShow()
        {
            UpdateOrientation();

            // Set before base.VisualShow so that View.CheckShowComplete cannot report completion
            // while the show animation is still running.
            InTransition = true;
            SetInteractable(false);

            // Activated before the animator starts, since an inactive GameObject cannot run it.
            gameObject.SetActive(true);

            base.VisualShow();

            // Without an animator, the show completes within this same call.
            if (animator == null) 
            {
                ShowComplete();
                return;
            }

            animator.SetVisibility(true);
        }

        public override void VisualHide()
        {
            // Input is blocked for the whole hide, and HideComplete keeps it blocked afterwards.
            InTransition = true;
            SetInteractable(false);

            base.VisualHide();

            if(animator == null)
            {
                HideComplete();
                return;
            }

            animator.SetVisibility(false);
        }  

        protected override void ShowComplete()
        {
            // Cleared before base.ShowComplete because View.CheckShowComplete only raises
            // OnVisualShowComplete when InTransition is false.
            InTransition = false;
            base.ShowComplete();
            SetInteractable(true);
        }

        protected virtual void HideComplete()
        {
            InTransition = false;
            SetInteractable(false);
            // The GameObject is deactivated before OnVisualHideComplete, since a handler may
            // destroy it.
            gameObject.SetActive(false);
            OnVisualHideComplete?.Invoke(this);
        }

        public override void Reactivate(ViewData vd)
        {
            // Reactivation does not go through VisualShow, so input is re-enabled directly here.
            SetInteractable(true);
            base.Reactivate(vd);
            UpdateOrientation();
        }

        public override void Deactivate()
        {
            base.Deactivate();
            SetInteractable(false);
        }

        protected void SetInteractable(bool interactable)
        {
            if (GraphicsRaycaster != null)
            {
                GraphicsRaycaster.enabled = interactable;
            }
        }

        void UpdateOrientation()
        {
            // For example, a view set to Landscape with phone setting Any rotates freely on a
            // phone and stays landscape on tablets.
            var forcedOrientation = baseOrientation;

            if (DeviceInformation.Type == DeviceInformation.DeviceType.Phone)
            {
                forcedOrientation = phoneOrientation;
            }

            OnUpdateOrientation?.Invoke(forcedOrientation);

            switch (forcedOrientation)
            {
                case Orientations.Portrait:
                    // Portrait locks the screen to one orientation and turns off every
                    // autorotation.
                    Screen.orientation = ScreenOrientation.Portrait;
                    Screen.autorotateToPortrait = false;
                    Screen.autorotateToPortraitUpsideDown = false;
                    Screen.autorotateToLandscapeLeft = false;
                    Screen.autorotateToLandscapeRight = false;
                    break;
                case Orientations.Landscape:
                    // AutoRotation is limited to the two landscape sides.
                    Screen.orientation = ScreenOrientation.AutoRotation;
                    Screen.autorotateToPortrait = false;
                    Screen.autorotateToPortraitUpsideDown = false;
                    Screen.autorotateToLandscapeLeft = true;
                    Screen.autorotateToLandscapeRight = true;
                    break;
                case Orientations.Any:
                    Screen.orientation = ScreenOrientation.AutoRotation;
                    Screen.autorotateToPortrait = true;
                    Screen.autorotateToPortraitUpsideDown = true;
                    Screen.autorotateToLandscapeLeft = true;
                    Screen.autorotateToLandscapeRight = true;
                    break;
            }
        }
    }
}
