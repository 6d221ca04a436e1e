/*
 * An abstract view that shows a scene rather than only UI. Showing loads the scene at SceneIndex
 * asynchronously, additively by default. Hiding unloads that scene before the base hide runs. In
 * Single mode, the name of the scene active at show time is remembered and loaded again after the
 * unload.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using JalvaNor.Penguin.App;

namespace JalvaNor.Penguin.UI.Views
{
    [Obsolete("Als je dit gebruikt, gaat alles waarschijnlijk kaput. Niet doen dus.")]
    public abstract class SceneView : SimpleView
    {
        [Header("Scene Settings")]
        public int SceneIndex;
        [SerializeField] LoadSceneMode loadSceneMode = LoadSceneMode.Additive;
        string previousScene;

        public override void VisualShow()
        {
            base.VisualShow();

            if (loadSceneMode == LoadSceneMode.Single)
            {
                previousScene = SceneManager.GetActiveScene().name;
            }
            SceneManager.LoadSceneAsync(SceneIndex, loadSceneMode);
        }

        public override void VisualHide()
        {
            StartCoroutine(HideRoutine());
        }

        IEnumerator HideRoutine()
        {
            // The base hide, and with it the hide-complete callbacks, waits until the unload has
            // finished.
            yield return SceneManager.UnloadSceneAsync(SceneIndex);
            if (previousScene != null)
            {
                SceneManager.LoadScene(previousScene, LoadSceneMode.Single);
            }
            base.VisualHide();
        }
    }
}
