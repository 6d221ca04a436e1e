/*
 * Card that shows either a front or a back object. Each swap, SetFront or SetBack updates isFront
 * and then activates exactly one of the two visuals to match.
 */
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Components
{
    public class CMSwapCard : CMSwap
    {
        [Header("Variables")]
        [SerializeField]
        private GameObject frontVisual = null;

        [SerializeField]
        private GameObject backVisual = null;

        /// <summary>
        /// Starts on the back, but the visuals are only synced once a swap, SetFront or SetBack
        /// runs.
        /// </summary>
        private bool isFront = false;

        public GameObject FrontVisual { get { return frontVisual; } set { frontVisual = value; } }
        public GameObject BackVisual { get { return backVisual; } set { backVisual = value; } }
        public bool IsFront { get { return isFront; } }

        protected override void InternalSwap()
        {
            isFront = !isFront;
            SetVisuals();
        }

        public void SetFront()
        {
            isFront = true;
            SetVisuals();
        }

        public void SetBack()
        {
            isFront = false;
            SetVisuals();
        }

        private void SetVisuals()
        {
            frontVisual.SetActive(isFront);
            backVisual.SetActive(!isFront);
        }
    }
}
