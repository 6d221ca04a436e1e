/*
 * Storm cloud obstacle that flashes lightning on a random timer while it is being rendered, and
 * flashes again when a racer runs into it, this time with a different sound and a shock passed to
 * the racer. Each flash darkens the cloud, then snaps it back to white while a randomly chosen
 * bolt appears and fades out.
 */
using System.Collections;
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Source.Managers;
using JalvaNor.Platypus.Util;
using DG.Tweening;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.MemoryRacer
{
    public class Cloud : Obstacle
    {
        [SerializeField] private List<SpriteRenderer> lightningBolts;
        [SerializeField] private float minDelay = 2f;
        [SerializeField] private float maxDelay = 5f;
        [SerializeField] private Color lightningColor;
        /// <summary>
        /// White with zero alpha, so tweening a bolt toward it fades the bolt out without changing
        /// its hue.
        /// </summary>
        private static readonly Color ClearColor = new Color(1f, 1f, 1f, 0f);

        [SerializeField] private Color darkerColor = Color.black;
        [SerializeField] private SpriteRenderer cloudRenderer;

        /// <summary>
        /// Bolts start hidden; DoLightning shows one only for the length of its flash.
        /// </summary>
        private void Start()
        {
            foreach (SpriteRenderer bolt in lightningBolts)
            {
                bolt.gameObject.SetActive(false);
            }
            StartCoroutine(LightningRoutine());
        }

        public override void Hit(Racer racer)
        {
            DoLightning(true);
            racer.ReceiveShock();
        }

        private IEnumerator LightningRoutine()
        {
            while (true)
            {
                // isVisible is true while any camera renders the cloud. Clouds that are not
                // rendered skip the flash, but the timer keeps running.
                if (cloudRenderer.isVisible)
                {
                    DoLightning();
                }
                yield return new WaitForSeconds(Random.Range(minDelay, maxDelay));
            }
        }
        
        private void DoLightning(bool hit = false)
        {
            SpriteRenderer lightningBolt = lightningBolts.GetRandom();
            AudioManager.Instance.PlayAudio(hit? Sounds.Instance.ThunderAndLightningHit : Sounds.Instance.ThunderAndLightning);
            // Timeline: 0.7 s darkening toward darkerColor, then an instant reset with the bolt
            // shown in lightningColor, then a 0.5 s fade to clear, after which the bolt is hidden.
            // The whole flash takes about 1.2 s.
            DOTween.Sequence()
                .Append( cloudRenderer.DOColor(darkerColor, 0.7f).SetEase(Ease.InSine))
                .AppendCallback(()=>{
                    cloudRenderer.color = Color.white;
                    lightningBolt.gameObject.SetActive(true);
                    lightningBolt.color = lightningColor;
                })
                .Append( lightningBolt.DOColor(ClearColor, 0.5f).SetEase(Ease.InSine))
                .OnComplete(()=>lightningBolt.gameObject.SetActive(false));
        }
    }
}
