/*
 * Sways the first child SpriteRenderer in a looping rotation while enabled, and eases it back to
 * zero rotation when disabled.
 */
using UnityEngine;
using DG.Tweening;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class Wind : MonoBehaviour
    {
        /// <summary>
        /// Shared by all Wind components and picked once, by the first Awake; zero means not chosen
        /// yet. Each OnEnable seeds System.Random with it, so all instances produce the same angle
        /// sequence.
        /// </summary>
        static int seed = 0;
        Sequence sequence;

        void Awake() {
            if(seed == 0){
                seed = Random.Range(1, int.MaxValue);
            }
        }

        private void OnEnable() {
            var spriteRenderer = GetComponentInChildren<SpriteRenderer>();

            Transform imageTransform = spriteRenderer.transform;
            // Completes leftover tweens, such as the return to zero from OnDisable, before a new
            // sequence is built.
            imageTransform.DOKill(true);

            if(sequence != null) {
                sequence.Kill(false);
            }

            sequence = DOTween.Sequence();

            System.Random random = new System.Random(seed);

            // Ten steps of 0.25 s, each to a z angle from -10 to 29 degrees, make a 2.5 s pass
            // that yoyo looping plays forward and back forever.
            for(int i = 0; i < 10; i++) {
                sequence.Append(imageTransform.DOLocalRotate(new Vector3(0,0, 1 * random.Next(-10, 30)), 0.25F, RotateMode.Fast));
            }
            sequence.SetLoops(-1, LoopType.Yoyo);
        }

        private void OnDisable() {
            var spriteRenderer = GetComponentInChildren<SpriteRenderer>();

            Transform imageTransform = spriteRenderer.transform;
            imageTransform.DOKill();
            if(sequence != null) {
                sequence.Kill(false);
            }
            imageTransform.DOLocalRotate(new Vector3(0,0,0), 0.25F, RotateMode.Fast);
        }



    }

}
