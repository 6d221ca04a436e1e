/*
 * Plays the splash face animation while the scene at build index 1 loads in the background. That
 * scene is activated only after loading is nearly done and the looping pulse has completed at
 * least one step. The allowSceneSwap flag carries that signal from the tween callback to the
 * loading coroutine.
 */
using DG.Tweening;
using System.Collections;
using JalvaNor.Penguin.Source.Managers;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace JalvaNor.Penguin.Scenes.Splash
{
    public class SplashScene : MonoBehaviour
    {
        [SerializeField] private RectTransform face;
        
        /// <summary>
        /// Set by the pulse tween's step callback; LoadBase waits on it before finishing.
        /// </summary>
        private bool allowSceneSwap;
        
        private void Start()
        {
            App.AppController.Instance.InitializeDeeplink();

            StartCoroutine(LoadBase());
            
            // From() makes the face grow from zero to its current scale over 0.5 s; then a 1.1x
            // yoyo loop runs forever, setting allowSceneSwap after each half-cycle.
            DOTween.Sequence().Append(face.DOScale(Vector3.zero, 0.5f).From()).OnComplete(() =>
            {
                face.DOScale(Vector3.one * 1.1f, 0.8f).SetLoops(-1, LoopType.Yoyo).OnStepComplete(() =>
                {
                    allowSceneSwap = true;
                });
            });
        }

        private IEnumerator LoadBase()
        {
            AsyncOperation ao = SceneManager.LoadSceneAsync(1);
            // With activation held back, Unity stops reporting progress at 0.9, so the 0.85
            // threshold can be reached while the scene stays inactive.
            ao.allowSceneActivation = false;

            yield return new WaitUntil(() => ao.progress > 0.85f);
            yield return new WaitUntil(() => allowSceneSwap);

            // The endless pulse is killed so the final scale-to-one tween is the only tween
            // driving the face's scale.
            DOTween.Kill(face);
            yield return null;
            
            yield return face.DOScale(Vector3.one, 0.3f).WaitForCompletion();

            ao.allowSceneActivation = true;
        }
    }
}
