/*
 * Represents one theatre object in a picker list. It shows the object's thumbnail and, on click,
 * spawns a movable, recordable copy on the TheatreStage. Setting Data refreshes the preview. A
 * click builds the stage object at the pointer's world position, animates it jumping to the world
 * origin while growing from 0.3 scale, plays the configured spawn sound and reports the choice to
 * analytics. Which gesture hands the spawned object to the TheatreMovableManipulator depends on
 * the platform.
 */
using System;
using System.IO;
using System.Collections.Generic;
using JalvaNor.Penguin.Audio;
using JalvaNor.Penguin.Util;
using JalvaNor.Penguin.App;
using JalvaNor.Penguin.Source.Managers;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.Rendering;
using static JalvaNor.Platypus.Util.Vector3Extensions;
using static JalvaNor.Platypus.Util.RectTransformExtensions;
using static JalvaNor.Platypus.Util.TransformExtensions;
using static JalvaNor.Platypus.Util.GenericExtensions;
using static JalvaNor.Platypus.Util.ImageExtensions;

namespace JalvaNor.Penguin.Scenes.Corners.TheatreCorner
{
    public class DraggableObjectUIItem : MonoBehaviour,
        IPointerClickHandler,
        IPointerEnterHandler,
        IPointerExitHandler
    {
        [SerializeField] private RawImage preview;

        private TheatreObject data;
        [SerializeField, AudioString] private string spawnAudio;

        public System.Action<DraggableObjectUIItem, PointerEventData> OnBeginDragEvent;
        public System.Action<DraggableObjectUIItem, PointerEventData> OnDragEvent;
        public System.Action<DraggableObjectUIItem, PointerEventData> OnEndDragEvent;

        public string ObjectType { get; set; }

        private TheatreMovableManipulator movableManipulator;

        void Awake()
        {
            // Looked up once here; the selection handlers that CreateRecordable attaches use this
            // reference.
            movableManipulator = FindObjectOfType<TheatreMovableManipulator>();
        }

        public void UpdateData()
        {
            if(data != null)
            {
                preview.texture = data.Thumbnail;

                AspectRatioFitter aspectRatioFitter = preview.GetComponent<AspectRatioFitter>();
                if (aspectRatioFitter != null)
                {
                    // Keeps the preview fitter at the thumbnail's width-to-height ratio, so a
                    // 400x200 thumbnail gives 2.
                    aspectRatioFitter.aspectRatio = data.Thumbnail.AspectRatio();
                }
            }
            else
            {
                preview.texture = null;
            }
        }

        void IPointerClickHandler.OnPointerClick(PointerEventData eventData)
        {
            // The stage is searched on every click; without a stage nothing spawns, and only an
            // error is logged.
            TheatreStage theatreStage = FindObjectOfType<TheatreStage>();
            if(theatreStage != null)
            {
                var recordable = CreateRecordable(eventData, theatreStage);

                Sequence s = DOTween.Sequence();
                // The two tweens are joined so they run together for half a second: one jump of
                // height 2 to the world origin, and a scale that starts at 0.3 and eases up to the
                // current scale because of From().
                s.Join(recordable.transform.DOJump(Vector3.zero, 2f, 1, .5f).SetEase(Ease.Linear));
                s.Join(recordable.transform.DOScale(Vector3.one * 0.3f, .5f).SetEase(Ease.InSine).From());

                AudioManager.Instance.PlayAudio(Sounds.Instance.GetAudio(spawnAudio));

                var eventKey = "theatre_select_object";
                // Bundle meta values use null-conditional access, so a missing bundle or meta
                // sends nulls instead of throwing. The name is the object's file name without its
                // directory or extension.
                Dictionary<string, object> parameters = new Dictionary<string, object>
                {
                    ["title"] = AppController.Instance.CurrentBundle?.Meta?.Title,
                    ["update_key"] = AppController.Instance.CurrentBundle?.Meta?.UpdateKey,
                    ["abstract_key"] = AppController.Instance.CurrentBundle?.Meta?.AbstractKey,
                    ["product_key"] = AppController.Instance.CurrentBundle?.Meta?.Key,
                    ["version"] = AppController.Instance.CurrentBundle?.Meta?.Version?.ToString(),
                    ["type"] = ObjectType,
                    ["name"] = Path.GetFileNameWithoutExtension(data.ObjectPath),
                };
                PenguinAnalytics.Custom(eventKey, parameters);

            }
            else
            {
                PLog.Error("[DraggableObjectUIItem] Couldn't find the theatre stage");
            }
        }

        GameObject CreateRecordable(PointerEventData eventData, TheatreStage theatreStage)
        {
            // A new GUID gives each spawned object a distinct name under the stage's recordables.
            var go = new GameObject(Guid.NewGuid().ToString());
            go.transform.SetParent(theatreStage.Recordables);
            go.transform.localScale = Vector3.one;
            go.layer = theatreStage.Recordables.gameObject.layer;
            // The pointer's screen position is converted to world space and flattened onto z = 0.
            go.transform.position = Camera.main.ScreenToWorldPoint(eventData.position).Set(z: 0);

            var sprite = new GameObject("sprite");
            sprite.transform.SetParent(go.transform);
            sprite.transform.ResetTransform();
            sprite.layer = go.layer;
            var spriteRenderer = sprite.GetComponent<SpriteRenderer>(true);
            // The pivot is the texture centre, and 153.6 pixels make one world unit, so a
            // 1536-pixel-wide texture spans 10 units.
            spriteRenderer.sprite = Sprite.Create(data.Object,
                new Rect(0, 0, data.Object.width, data.Object.height),
                Vector2.one / 2f,
                153.6f);
            var polygonCollider2D = sprite.GetComponent<PolygonCollider2D>(true);

            var moveable = go.GetComponent<TheatreMoveable>(true);
            moveable.SpriteRenderer = spriteRenderer;

            // In the editor and in desktop and WebGL players a single click selects the object for
            // manipulation; on any other platform a double click is needed.
            if (Application.isEditor || Application.platform == RuntimePlatform.OSXPlayer || Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WebGLPlayer)
            {
                moveable.OnClick += (movable) =>
                {
                    movableManipulator.Movable = movable;
                };
            }
            else
            {
                moveable.OnDoubleClick += (movable) =>
                {
                    movableManipulator.Movable = movable;
                };
            }

            var recordable = go.GetComponent<TheatreRecordable>(true);
            recordable.Data = data;

            return go;
        }

        void IPointerEnterHandler.OnPointerEnter(PointerEventData eventData)
        {
        }

        void IPointerExitHandler.OnPointerExit(PointerEventData eventData)
        {
        }

        public TheatreObject Data
        {
            get
            {
                return data;
            }
            set
            {
                // Setting the data refreshes the thumbnail at once; null clears it.
                data = value;
                UpdateData();
            }
        }

        public GameObject DraggingPreview
        {
            get;
        }
    }
}
