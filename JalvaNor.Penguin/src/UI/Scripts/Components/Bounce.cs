/*
 * Makes the object hop in place with DOTween, three jumps of height within duration seconds, then
 * raises OnComplete once the tween ends.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

namespace JalvaNor.Penguin.UI.Scripts.Components
{
    public class Bounce : MonoBehaviour
    {
        [SerializeField] private float height = 20f;
        [SerializeField] private float duration = .5f;
        public  UnityEvent             OnComplete;
        
        public void Play()
        {
            transform.DOJump(transform.position, height, 3, duration, false)
                     .OnComplete(() => OnComplete.Invoke());
        }
    }
}
