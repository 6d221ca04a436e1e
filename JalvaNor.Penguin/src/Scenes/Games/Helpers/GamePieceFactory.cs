/*
 * Builds game pieces step by step: a factory wraps one GameObject, and extension methods chain on
 * it, each returning the same factory until Complete hands the object back. ContentFlags build up
 * on the factory through AddImage and AddOutline, and later steps read them to choose sprites,
 * sizes, shadows and collider shape. The order of calls matters, because AddShadow, AddOutline and
 * AddCollider read the SpriteRenderer that AddImage sets up. GamePieceConstants holds the shared
 * sorting orders (shadow 0 < card 10 < visual 20), layer names and tile sizes used here and by
 * DragHelper.
 */
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Visual;
using JalvaNor.Platypus.Util;
using System;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Helpers
{
    /// <summary>
    /// Sorting orders place a piece's parts from back to front: shadow at 0, card image at 10,
    /// overlaid visuals at 20 and above. The tile sizes are the side lengths, in world units, given
    /// to sliced square sprites.
    /// </summary>
    public static class GamePieceConstants
    {
        public static readonly Color ShadowColor = new Color(0, 0, 0, 0.3f);
        public const int ShadowOrder = 0;
        public const int CardOrder = 10;
        public const int VisualOrder = 20;
        public const string BackgroundLayer = "Back";
        public const string DefaultLayer = "Default";
        public const string FrontLayer = "Front";
        public const float TileSizeMedium = 2.2f;
        public const float TileSizeSmall = 1.6f;
        public const float TileSizeBig = 2.8f;
        public const float NumberTileAspect = 1.33f;
        public const float ShadowBorder = 0.22f;
    }
    
    /// <summary>
    /// Holds the object being built and the ContentFlags gathered so far. Its constructors are
    /// private, so it is created only through Create or CreateFromGameObject.
    /// </summary>
    public class GamePieceFactory
    {
        /// <summary>
        /// Starts with no flags set. It grows only through AddFlags and is never cleared, so an
        /// earlier AddImage or AddOutline affects every later step.
        /// </summary>
        private ContentFlags Flags { get; set; }

        internal GameScene Scene { get; }
        internal GameObject Item { get; }
        
        #region Public
        
        public static GamePieceFactory Create(GameScene scene, string name)
        {
            return new GamePieceFactory(scene, name);
        }

        public static GamePieceFactory CreateFromGameObject(GameScene scene, GameObject item)
        {
            return new GamePieceFactory(scene, item);
        }

        private GamePieceFactory(GameScene scene, string name)
        {
            Scene = scene;
            // The new object is made a child of the scene and placed at local (0, -100, 0).
            // Callers move it into place afterwards.
            Item = GetGameObject(scene, name);
        }
        
        private GamePieceFactory(GameScene scene, GameObject item)
        {
            Scene = scene;
            // Wraps an existing object with empty flags, so the flag-driven steps only see flags
            // added from here on.
            Item = item;
        }

        public GameObject Complete()
        {
            return Item;
        }
		
        public T GetComponent<T>() where T : Component
        {
            var component = Item.GetComponent<T>();
            // Get-or-add: Unity's bool operator on Component is false for a missing component, so
            // every read through this method also adds the component if it is absent. For example,
            // AddCollider on an object without an image gets a new, empty SpriteRenderer.
            return component ? component : Item.AddComponent<T>();
        }

        public bool HasComponent<T>() where T : Component
        {
            return Item.GetComponent<T>() != null;
        }

        public bool HasFlags(ContentFlags flags)
        {
            // True only when every bit in the argument is set, so asking about a combination of
            // flags needs all of them present.
            return (Flags & flags) == flags;
        }

        public void AddFlags(ContentFlags flags)
        {
            Flags |= flags;
        }
        
        #endregion
        
        #region Private
        
        private static GameObject GetGameObject(GameScene scene, string name)
        {
            var gamePiece = new GameObject(name);
            gamePiece.transform.SetParent(scene.transform);
            gamePiece.transform.localPosition = Vector3.down * 100;
            return gamePiece;
        }
        
        #endregion
    }

    public static class GamePieceFactoryBaseExtensions
    {
        public static GamePieceFactory Create(this GameScene scene, string name)
        {
            return GamePieceFactory.Create(scene, name);
        }

        public static GamePieceFactory AddImage(this GamePieceFactory gamePiece, Sprite sprite, int sortingOrder, Action<SpriteRenderer> editCallback = null)
        {
            var spriteRenderer = gamePiece.GetComponent<SpriteRenderer>();
            spriteRenderer.sortingOrder = sortingOrder;
            spriteRenderer.sprite = sprite;
            // Resets the local scale to one, so any earlier scaling of the object is dropped.
            gamePiece.Item.transform.localScale = Vector3.one;
            editCallback?.Invoke(spriteRenderer);
            return gamePiece;
        }
        
        /// <summary>
        /// Without a sorting order the image takes the card's order, between shadow and visual.
        /// </summary>
        public static GamePieceFactory AddImage(this GamePieceFactory gamePiece, ContentFlags flags, Action<SpriteRenderer> editCallback = null)
        {
            return gamePiece.AddImage(flags, GamePieceConstants.CardOrder, editCallback);
        }

        public static GamePieceFactory AddImage(this GamePieceFactory gamePiece, ContentFlags flags, int sortingOrder, Action<SpriteRenderer> editCallback = null)
        {
            // The flags are OR-ed into the ones already held, so a shape or size flag from an
            // earlier call still steers the choices below.
            gamePiece.AddFlags(flags);

            var spriteRenderer = gamePiece.GetComponent<SpriteRenderer>();
            spriteRenderer.sortingOrder = sortingOrder;

            // Square or Block wins over Round. Block picks the rectangle sprites and Outline picks
            // the outline versions. With neither Square, Block nor Round set, the sprite is left
            // as it was, and only the order and scale are applied.
            if (gamePiece.HasFlags(ContentFlags.Square) || gamePiece.HasFlags(ContentFlags.Block))
            {
                spriteRenderer.sprite = gamePiece.HasFlags(ContentFlags.Outline)
                    ? gamePiece.HasFlags(ContentFlags.Block) ? gamePiece.Scene.Assets.RectangularOutline : gamePiece.Scene.Assets.CardSquareOutline
                    : gamePiece.HasFlags(ContentFlags.Block) ? gamePiece.Scene.Assets.Rectangle : gamePiece.Scene.Assets.CardSquareSprite;
                spriteRenderer.drawMode = SpriteDrawMode.Sliced;

                // Big is checked first, so Big together with Small gives 2.8. With no size flag
                // the size is the medium 2.2.
                if (gamePiece.HasFlags(ContentFlags.Big))
                {
                    spriteRenderer.size = Vector2.one * GamePieceConstants.TileSizeBig;
                }
                else if (gamePiece.HasFlags(ContentFlags.Small))
                {
                    spriteRenderer.size = Vector2.one * GamePieceConstants.TileSizeSmall;
                }
                else
                {
                    spriteRenderer.size = Vector2.one * GamePieceConstants.TileSizeMedium;
                }
            }
            else if (gamePiece.HasFlags(ContentFlags.Round))
            {
                // For outlined round pieces only Fat matters. The size flags are ignored here.
                if (gamePiece.HasFlags(ContentFlags.Outline))
                {
                    spriteRenderer.sprite = gamePiece.HasFlags(ContentFlags.Fat)
                        ? gamePiece.Scene.Assets.CircleOutlineFat : gamePiece.Scene.Assets.CircleOutlineNarrow;
                }
                else if (gamePiece.HasFlags(ContentFlags.Big))
                {
                    spriteRenderer.sprite = gamePiece.Scene.Assets.CardCircleBig;
                }
                else if (gamePiece.HasFlags(ContentFlags.Small))
                {
                    spriteRenderer.sprite = gamePiece.Scene.Assets.CardCircleSmall;
                }
                else
                {
                    spriteRenderer.sprite = gamePiece.Scene.Assets.CardCircle;
                }
            }

            gamePiece.Item.transform.localScale = Vector3.one;
            editCallback?.Invoke(spriteRenderer);
            return gamePiece;
        }

        public static GamePieceFactory AddShadow(this GamePieceFactory gamePiece, Action<SpriteRenderer> editCallback = null)
        {
            var shadowObject = GamePieceHelper.GetGameObject(gamePiece.Scene, "shadow");
            shadowObject.transform.SetParent(gamePiece.Item.transform); ;
            shadowObject.transform.localPosition = Vector3.zero;

            var shadowRenderer = shadowObject.AddComponent<SpriteRenderer>();
            shadowRenderer.sortingOrder = GamePieceConstants.ShadowOrder;
            shadowRenderer.color = GamePieceConstants.ShadowColor;

            // The branch order means Outline wins over shape. In that case the shadow copies the
            // item's own sprite and draw mode, and its size only when the draw mode is not Simple,
            // since size applies only to sliced or tiled drawing.
            if (gamePiece.HasFlags(ContentFlags.Outline))
            {
                var outlinedRenderer = gamePiece.GetComponent<SpriteRenderer>();
                shadowRenderer.sprite = outlinedRenderer.sprite;
                shadowRenderer.drawMode = outlinedRenderer.drawMode;
                if (outlinedRenderer.drawMode != SpriteDrawMode.Simple)
                {
                    shadowRenderer.size = outlinedRenderer.size;
                }
            }
            else if (gamePiece.HasFlags(ContentFlags.Square))
            {
                shadowRenderer.sprite = gamePiece.Scene.Assets.CardSquareShadow;
                shadowRenderer.drawMode = SpriteDrawMode.Sliced;
                var itemRenderer = gamePiece.GetComponent<SpriteRenderer>();
                // The shadow is the item size plus 0.22 on each axis. A medium 2.2 tile gets a
                // 2.42 shadow.
                shadowRenderer.size = itemRenderer.size + Vector2.one * GamePieceConstants.ShadowBorder;
            }
            else if (gamePiece.HasFlags(ContentFlags.Round))
            {
                if (gamePiece.HasFlags(ContentFlags.Big))
                {
                    shadowRenderer.sprite = gamePiece.Scene.Assets.CardCircleBigShadow;
                }
                else if (gamePiece.HasFlags(ContentFlags.Small))
                {
                    shadowRenderer.sprite = gamePiece.Scene.Assets.CardCircleSmallShadow;
                }
                else
                {
                    shadowRenderer.sprite = gamePiece.Scene.Assets.CardCircleShadow;
                }
            }
            else
            {
                // With no shape flags the shadow is a plain tinted copy of the item's sprite.
                shadowRenderer.sprite = gamePiece.GetComponent<SpriteRenderer>().sprite;
            }

            if (gamePiece.HasFlags(ContentFlags.Outline))
            {
                // Outlined pieces get a shadow scaled up by 2%.
                shadowObject.transform.localScale *= 1.02f;
            }

            gamePiece.Item.AddComponent<CMShadowBehaviour>().AddShadow(shadowRenderer);
            editCallback?.Invoke(shadowRenderer);
            return gamePiece;
        }

        public static GamePieceFactory AddShadowMesh(this GamePieceFactory gamePiece, Action<MeshRenderer> editCallback = null)
        {
            //add additional rendering object (copy existing)
            var shadowObject = UnityEngine.Object.Instantiate(gamePiece.Item.GetComponentInChildren<MeshRenderer>().gameObject, gamePiece.Item.transform, true);
            var components = shadowObject.gameObject.GetComponents<Component>();

            //remove all data from it
            for (var i = 0; i < components.Length; i++)
            {
                if (components[i] is Transform || components[i] is MeshRenderer || components[i] is MeshFilter)
                {
                    continue;
                }
                // Only Transform, MeshRenderer and MeshFilter are kept on the copy. Unity's
                // Destroy takes effect at the end of the frame, not right away.
                UnityEngine.Object.Destroy(components[i]);
            }

            //set other stuff
            shadowObject.transform.SetSiblingIndex(0);
            // Moved after parenting, so the offset of (0.05, -0.05) is in world units.
            shadowObject.transform.position += (Vector3)new Vector2(0.05f, -0.05f);
            shadowObject.name = "shadow";

            var renderer = shadowObject.GetComponent<MeshRenderer>();
            renderer.sortingOrder = GamePieceConstants.ShadowOrder;
            // Reading .material gives this renderer its own material instance, so the tint does
            // not change the shared material of the original mesh.
            renderer.material.color = GamePieceConstants.ShadowColor;

            editCallback?.Invoke(renderer);
            return gamePiece;
        }
        
        public static GamePieceFactory AddOutline(this GamePieceFactory gamePiece, Action<SpriteRenderer> editCallback = null)
        {
            // The flag is set before anything else, so any AddShadow called after this takes its
            // Outline branch.
            gamePiece.AddFlags(ContentFlags.Outline);

            var outlineObject = GamePieceHelper.GetGameObject(gamePiece.Scene, "outline");
            outlineObject.transform.SetParent(gamePiece.Item.transform); ;
            outlineObject.transform.localPosition = Vector3.zero;

            var outlineRenderer = outlineObject.AddComponent<SpriteRenderer>();
            var itemRenderer = gamePiece.Item.GetComponent<SpriteRenderer>();
            // Reads the item's renderer directly, without adding one, so it sits one order above
            // the image, or at 11 when there is no image.
            outlineRenderer.sortingOrder = itemRenderer != null ? itemRenderer.sortingOrder + 1 : GamePieceConstants.CardOrder + 1;

            // Only Square and Round are handled here. A Block piece gets an outline renderer with
            // no sprite.
            if (gamePiece.HasFlags(ContentFlags.Square))
            {
                outlineRenderer.sprite = gamePiece.Scene.Assets.CardSquareOutline;
                outlineRenderer.drawMode = SpriteDrawMode.Sliced;

                if (gamePiece.HasFlags(ContentFlags.Big))
                {
                    outlineRenderer.size = Vector2.one * GamePieceConstants.TileSizeBig;
                }
                else if (gamePiece.HasFlags(ContentFlags.Small))
                {
                    outlineRenderer.size = Vector2.one * GamePieceConstants.TileSizeSmall;
                }
                else
                {
                    outlineRenderer.size = Vector2.one * GamePieceConstants.TileSizeMedium;
                }
                // Adds 0.02 to each side. A medium tile becomes 2.22.
                outlineRenderer.size += Vector2.one * 0.02f;
            }
            else if (gamePiece.HasFlags(ContentFlags.Round))
            {
                outlineRenderer.sprite = gamePiece.HasFlags(ContentFlags.Fat)
                    ? gamePiece.Scene.Assets.CircleOutlineFat
                    : gamePiece.Scene.Assets.CircleOutlineNarrow;

                // Going through the factory's GetComponent adds a SpriteRenderer to the item if
                // there is none.
                LayoutHelper.FitImageInParentLetterBox(gamePiece.GetComponent<SpriteRenderer>(), outlineRenderer, 1.01f);
            }

            editCallback?.Invoke(outlineRenderer);
            return gamePiece;
        }
		
        public static GamePieceFactory SetSortingOrder(this GamePieceFactory gamePiece, int sortingOrder)
        {
            // A SortingGroup is added if missing. DragHelper.StartDrag, StopDrag and
            // SortPieceToFront then change it on the object.
            gamePiece.GetComponent<UnityEngine.Rendering.SortingGroup>().sortingOrder = sortingOrder;
            return gamePiece;
        }

        /// <summary>
        /// Adds a child to this one, and sets the pivot parent correctly
        /// </summary>
        public static GamePieceFactory AddChild(this GamePieceFactory gamePiece, GameObject child)
        {
            // SetParent keeps the world transform, so the child's local scale and rotation are
            // recomputed against the parent. Only the position is then reset to the parent's
            // pivot.
            child.transform.SetParent(gamePiece.Item.transform);
            child.transform.localPosition = Vector3.zero;
            return gamePiece;
        }
        
        public static GamePieceFactory AddChild(this GamePieceFactory gamePiece, GamePieceFactory child)
        {
            child.Item.transform.SetParent(gamePiece.Item.transform);
            child.Item.transform.localPosition = Vector3.zero;
            return gamePiece;
        }

        /// <summary>
        /// adds a gameobject (including it's components and children) as a child
        /// performs LayoutHelper.FitImageInParentLetterBox
        /// </summary>
        public static GamePieceFactory FitChild(this GamePieceFactory gamePiece, GamePieceFactory child, float relativeSize)
        {
            return FitChild(gamePiece, child.Item, relativeSize);
        }

        /// <summary>
        /// adds a gameobject (including it's components and children) as a child
        /// performs LayoutHelper.FitImageInParentLetterBox
        /// </summary>
        public static GamePieceFactory FitChild(this GamePieceFactory gamePiece, GameObject child, float relativeSize)
        {
            gamePiece.AddChild(child);
            // Parents first and then resizes, so the fit uses the child's local frame under the
            // item.
            LayoutHelper.FitImageInParentLetterBox(gamePiece.GetComponent<SpriteRenderer>(), child.GetComponent<SpriteRenderer>(), relativeSize);
            return gamePiece;
        }
        
        /// <summary>
        /// performs LayoutHelper.SetRelativeSize
        /// </summary>
        public static GamePieceFactory SetRelativeSize(this GamePieceFactory gamePiece, float relativeSize)
        {
            LayoutHelper.SetRelativeSize(gamePiece.Item, relativeSize);
            return gamePiece;
        }
		
        public static GamePieceFactory AddComponent<T>(this GamePieceFactory gamePiece, Action<T> editCallback = null) where T : Component
        {
            var newComponent = gamePiece.Item.GetComponent<T>(true);
            editCallback?.Invoke(newComponent);
            return gamePiece;
        }
        
        public static GamePieceFactory MakeButton(this GamePieceFactory gamePiece, Action<CMInteractable> editCallback = null, bool useAudio = true)
        {
            // The collider is sized from the current sprite bounds, so the image must be added
            // first. The editCallback runs before the button behaviour's UseAudio is set.
            gamePiece.AddCollider();
            var interactBehaviour = gamePiece.Item.GetComponent<CMInteractable>(true);
            editCallback?.Invoke(interactBehaviour);
            gamePiece.Item.GetComponent<CMButtonBehaviour>(true).UseAudio = useAudio; //force button behaviour (to be able to override sound)
            return gamePiece;
        }
		
        public static GamePieceFactory MakeDragItem(this GamePieceFactory gamePiece)
        {
            // Like MakeButton, this relies on the image already being present when the collider is
            // sized.
            gamePiece.AddCollider();
            gamePiece.Item.GetComponent<CMInteractable>(true);
            gamePiece.Item.GetComponent<CMDraggable>(true);
            gamePiece.Item.GetComponent<CMDragBehaviour>(true);
            return gamePiece;
        }

        // set the correct collider based on flags
        public static GamePieceFactory AddCollider(this GamePieceFactory gamePiece)
        {
            // Round gets a circle whose radius is half the renderer bounds' width: a bounds width
            // of 2.2 gives 1.1. Every other piece, Square or Block, gets a box the size of the
            // bounds. Through the factory's GetComponent, a second call reuses the existing
            // collider.
            if (gamePiece.HasFlags(ContentFlags.Round))
            {
                gamePiece.GetComponent<CircleCollider2D>().radius
                    = gamePiece.GetComponent<SpriteRenderer>().bounds.size.x / 2f;
            }
            else
            {
                gamePiece.GetComponent<BoxCollider2D>().size
                    = gamePiece.GetComponent<SpriteRenderer>().bounds.size;
            }
            
            return gamePiece;
        }

        public static GamePieceFactory AddAudioButton(this GamePieceFactory gamePiece, AudioClip audioClip, Action<GameObject> editCallback = null)
        {
            var audioButton = GamePieceHelper.CreateAudioButton(gamePiece.Scene, ContentFlags.Small, 0.18f);
            audioButton.transform.parent = gamePiece.Item.transform;
            // The button is scaled to fit inside 28% of the item's renderer bounds. The item must
            // have a Renderer.
            audioButton.transform.localScale = Vector3.one * LayoutHelper.GetImageFitSizeLetterBox(audioButton.GetComponent<SpriteRenderer>(), gamePiece.Item.GetComponent<Renderer>().bounds.size * 0.28f);
            // Anchored at the item's bottom-right with 0.15 offsets, then moved 0.1 along -z,
            // which is toward a camera looking down +z.
            audioButton.transform.position = LayoutHelper.GetRelativePosition(gamePiece.Item, HorizontalAnchor.Right, VerticalAnchor.Bottom, 0.15f, 0.15f) + Vector3.back * 0.1f;
            editCallback?.Invoke(audioButton);
            return gamePiece;
        }
    }
}
