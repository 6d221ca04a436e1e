/*
 * Fakes a product download for testing in the scene. DownloadFileAsync creates a GameObject with a
 * CoroutineSlave, raises Start at once and runs a coroutine that reports progress until that
 * object is moved. The object's position then decides between Cancelled and Complete, and the
 * object is destroyed in either case.
 */
using JalvaNor.Penguin.Utils;
using System.Collections;
using UnityEngine;

namespace JalvaNor.Penguin.Source.Download
{
    public class TestProductDownload : IProductDownload, IDownload
    {
        public event DownloadEvent Start;
        public event DownloadProgress Progress;
        public event DownloadComplete Complete;
        public event DownloadEvent Cancelled;

        private CoroutineSlave coroutineSlave;

        public string ProductKey { get; }

        public TestProductDownload(string productKey)
        {
            ProductKey = productKey;
        }

        public void Abort()
        {
            Cancelled?.Invoke(this);
            KillSlave();
        }

        public void DownloadFileAsync()
        {
            var go = new GameObject("Downloading " + ProductKey);
            coroutineSlave = go.AddComponent<CoroutineSlave>();
            Debug.Log("Starting mocked download. Move object left to cancel, right to complete", coroutineSlave);
            Start?.Invoke(this);
            coroutineSlave.StartCoroutine(MockedLoadRoutine(coroutineSlave));
        }

        private IEnumerator MockedLoadRoutine(CoroutineSlave slave)
        {
            var duration = Random.Range(3f, 6f);
            var progress = 0f;

            bool inProgress()
            {
                // The download counts as running while the object stays within about 0.32 units of
                // the origin, because 0.1 is a squared distance.
                return slave.transform.position.sqrMagnitude < 0.1f;
            }
            while (inProgress())
            {
                // Example: with a duration of 4, after 6 seconds progress/duration is 1.5 and
                // PingPong gives 0.5, so the value rises and falls until the object is moved.
                Progress?.Invoke(this, Mathf.PingPong(progress / duration, 1));
                progress += Time.deltaTime;
                yield return null;
            }

            // Any end position with x below 0.1 cancels, so moving the object straight up to (0,
            // 1, 0) also counts as going left.
            var goingLeft = slave.transform.position.x < 0.1f;

            if (goingLeft)
            {
                Abort();
                yield break;
            }

            Complete?.Invoke(this, null);

            KillSlave();
        }

        private void KillSlave()
        {
            Object.Destroy(coroutineSlave.gameObject);
        }
    }
}
