using easyar;
using System;
using JalvaNor.Penguin.Util;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.General.Scan
{
    /// <summary>
    /// The tracked object's GameObject name is used as its key.
    /// </summary>
    public class PenguinImageTargetController : ImageTargetController, IPenguinImageTarget
    {
        public event Action<IPenguinImageTarget> OnTargetFound;
        public event Action<IPenguinImageTarget> OnTargetLost;

        public string Key
        {
            // Renaming the GameObject changes the key.
            get { return name; }
        }
        
        /// <summary>
        ///     Attaches generic found and lost events.
        /// </summary>
        private void AttachEvents()
        {
            // Called only from CreateImageTarget. Instances made any other way never raise the
            // found and lost events.
            TargetFound += OnFound;
            TargetLost += OnLost;
        }

        /// <summary>
        ///     Called when the image has been found
        /// </summary>
        private void OnFound()
        {
            OnTargetFound?.Invoke(this);
            PLog.Info("Found target " + Key);
        }

        /// <summary>
        ///     Called when the image has been lost for this duration.
        /// </summary>
        private void OnLost()
        {
            OnTargetLost?.Invoke(this);
            PLog.Info("Lost target " + Key);
        }
        
        /// <summary>
        ///     Creates a new image tracker and sets all necessary components
        ///     to allow detection and general functionality.
        /// </summary>
        public static PenguinImageTargetController CreateImageTarget(string key, string path, Transform parent,
            ImageTrackerFrameFilter tracker)
        {
            var item = new GameObject(key);
            // The target keeps its world position under the parent.
            item.transform.SetParent(parent);

            var source = new ImageFileSourceData
            {
                PathType = global::easyar.PathType.Absolute,
                Path = path,
                Name = key
            };
            
            var imageTarget = item.AddComponent<PenguinImageTargetController>();
            // The tracker is set before the source.
            imageTarget.Tracker = tracker;
            imageTarget.Source = source;
            imageTarget.AttachEvents();

            return imageTarget;
        }
    }

}
