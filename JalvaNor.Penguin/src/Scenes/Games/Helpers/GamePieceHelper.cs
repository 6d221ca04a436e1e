/*
 * Builds game pieces as Unity GameObjects under a GameScene: tiles, image tiles, buttons,
 * draggable and flippable cards, drop targets, shadows, number, letter and word visuals, and check
 * or cross marks. Sprites, colors and fonts come from scene.Assets. Some builders stack on each
 * other (CreateButton calls CreateImageTile, which calls CreateTile). Others chain
 * GamePieceFactory calls and end with Complete to get the GameObject. Image children usually get
 * the tile's sorting order plus one. Most pieces also carry a SortingGroup, so the piece sorts as
 * one unit against other pieces.
 */
using System;
using JalvaNor.Penguin.Scenes.Games.Components;
using JalvaNor.Penguin.Scenes.Games.Components.Animations;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;

namespace JalvaNor.Penguin.Scenes.Games.Helpers
{
    public static class GamePieceHelper
    {
        /// <summary>
        /// Picks which font and material pair SetFont applies to a label.
        /// </summary>
        public enum Font
        {
            Label,
            BoldLabel,
            Number
        }

        /// <summary>
        /// Makes an empty named object parented to the scene at local position (0, -100, 0).
        /// Callers then move it or re-parent it. SetParent keeps world position by default, so
        /// objects made here and re-parented onto each other start at the same spot.
        /// </summary>
        public static GameObject GetGameObject(GameScene scene, string name)
        {
            var gameObject = new GameObject(name);
            gameObject.transform.SetParent(scene.transform);
            gameObject.transform.localPosition = Vector3.down * 100;
            return gameObject;
        }

        /// <summary>
        /// A square tile uses the sliced CardSquareSprite sized 2.2 by 2.2 with a BoxCollider2D of
        /// the same size. A round tile uses CardCircle with a CircleCollider2D whose radius is half
        /// the renderer's reported width. The renderer and its SortingGroup share sortingOrder, so
        /// children ordered inside the group stay above the tile.
        /// </summary>
        public static GameObject CreateTile(GameScene scene, string name, bool square = true, int sortingOrder = 1)
        {
            var gameObject = GetGameObject(scene, name);
            gameObject.transform.SetParent(scene.transform);
            var spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            spriteRenderer.sortingOrder = sortingOrder;
            if (square)
            {
                spriteRenderer.sprite = scene.Assets.CardSquareSprite;
                spriteRenderer.drawMode = SpriteDrawMode.Sliced;
                spriteRenderer.size = Vector3.one * 2.2f;
                var boxCollider = gameObject.AddComponent<BoxCollider2D>();
                boxCollider.size = spriteRenderer.size;
            }
            else
            {
                spriteRenderer.sprite = scene.Assets.CardCircle;
                var circleCollider = gameObject.AddComponent<CircleCollider2D>();
                circleCollider.radius = spriteRenderer.size.x / 2;
            }

            var sortingGroup = gameObject.AddComponent<SortingGroup>();
            sortingGroup.sortingOrder = sortingOrder;
            return gameObject;
        }

        /// <summary>
        /// Returns a plain tile when iconSprite is null. Otherwise it adds a "visual" child one
        /// sorting step above the tile, letterboxed to 80% of the tile's size.
        /// </summary>
        public static GameObject CreateImageTile(GameScene scene, string name, Sprite iconSprite, bool square = true, int sortingOrder = 1)
        {
            var gameObject = CreateTile(scene, name, square, sortingOrder);
            var tileRenderer = gameObject.GetComponent<SpriteRenderer>();
            if (iconSprite != null)
            {
                var imageObject = GetGameObject(scene, "visual");
                // The tile and its icon were both made at the scene's (0, -100) spot. Re-parenting
                // keeps world position, so the icon lands at the tile's local origin.
                imageObject.transform.SetParent(gameObject.transform);
                var imageRenderer = imageObject.AddComponent<SpriteRenderer>();
                imageRenderer.sortingOrder = tileRenderer.sortingOrder + 1;
                imageRenderer.sprite = iconSprite;
                LayoutHelper.FitImageInParentLetterBox(tileRenderer, imageRenderer, 0.8f);
            }

            return gameObject;
        }

        /// <summary>
        /// Returns the added CMInteractable component rather than the GameObject; callers reach the
        /// object through the component.
        /// </summary>
        public static CMInteractable CreateButton(GameScene scene, string name, Sprite iconSprite, bool square = true, int sortingOrder = 1)
        {
            var button = CreateImageTile(scene, name, iconSprite, square, sortingOrder);

            var interactable = button.AddComponent<CMInteractable>();
            return interactable;
        }

        /// <summary>
        /// Always square. The visual child sits one sorting step above the tile and is fitted to
        /// 80% of it. The tile gets CMInteractable and CMDraggable so it can be picked up and
        /// dragged.
        /// </summary>
        public static GameObject CreateDragTile(GameScene scene, string name, Sprite visualSprite, int sortingOrder = 2)
        {
            var tile = CreateTile(scene, name, true, sortingOrder);
            var tileRenderer = tile.GetComponent<SpriteRenderer>();

            var imageObject = GetGameObject(scene, "visual");
            imageObject.transform.SetParent(tile.transform);
            var imageRenderer = imageObject.AddComponent<SpriteRenderer>();
            imageRenderer.sortingOrder = tileRenderer.sortingOrder + 1;
            imageRenderer.sprite = visualSprite;

            tileRenderer.drawMode = SpriteDrawMode.Sliced;
            tileRenderer.size = Vector3.one * 2.2f;

            LayoutHelper.FitImageInParentLetterBox(tileRenderer, imageRenderer, 0.8f);

            var boxCollider = tile.AddComponent<BoxCollider2D>();
            boxCollider.size = tileRenderer.size;
            tile.AddComponent<CMInteractable>();
            tile.AddComponent<CMDraggable>();

            return tile;
        }

        /// <summary>
        /// Builds a two-sided card under an invisible root. The root keeps its collider and sorting
        /// group but is colored clear. It holds a "front" tile with the image and a "back" tile
        /// tinted CardIconColor, carrying a back icon and an outline. CMSwapCard receives both
        /// sides plus a SwapFlipAnimation so it can switch between them. CMData is added for
        /// callers to attach game data.
        /// </summary>
        public static GameObject CreateFlipTile(GameScene scene, string name, Sprite visualSprite, int sortingOrder = 2)
        {
            var gameObject = CreateTile(scene, name, true, sortingOrder);
            var renderer = gameObject.GetComponent<SpriteRenderer>();
            renderer.color = Color.clear;

            var front = CreateTile(scene, "front");
            front.transform.SetParent(gameObject.transform);

            // Made with new GameObject rather than GetGameObject, so setting localPosition to zero
            // places it at the front tile's centre directly.
            var visualGroup = new GameObject("child");
            visualGroup.transform.SetParent(front.transform);
            visualGroup.transform.localPosition = Vector3.zero;
            var visual = visualGroup.AddComponent<SpriteRenderer>();
            visual.sprite = visualSprite;
            // Order 2 puts the image above the front tile's default order 1 inside the front's
            // SortingGroup.
            visual.sortingOrder = 2;
            // Fits against the root's renderer. Root and front are both 2.2 by 2.2 sliced squares,
            // so this matches fitting to the front itself.
            LayoutHelper.FitImageInParentLetterBox(renderer, visual, 0.8f);

            var back = CreateTile(scene, "back");
            back.transform.SetParent(gameObject.transform);
            var backRenderer = back.GetComponent<SpriteRenderer>();
            backRenderer.color = scene.Assets.CardIconColor.Value;

            var backIconGroup = new GameObject("icon");
            backIconGroup.transform.SetParent(back.transform);
            backIconGroup.transform.localPosition = Vector3.zero;
            var backIcon = backIconGroup.AddComponent<SpriteRenderer>();
            backIcon.sprite = scene.Assets.CardBackIcon;
            backIcon.sortingOrder = 2;
            // The back icon fills 45% of the back, against 80% for the front image.
            LayoutHelper.FitImageInParentLetterBox(backRenderer, backIcon, 0.45f);

            var backOutlineGroup = new GameObject("outline");
            backOutlineGroup.transform.SetParent(back.transform);
            backOutlineGroup.transform.localPosition = Vector3.zero;
            var backOutline = backOutlineGroup.AddComponent<SpriteRenderer>();
            backOutline.sprite = scene.Assets.CardSquareOutline;
            backOutline.sortingOrder = 2;
            backOutline.drawMode = SpriteDrawMode.Sliced;
            // Sliced to the back's 2.2 by 2.2 size so the outline traces the card's edge.
            backOutline.size = backRenderer.size;

            var swapCard = gameObject.AddComponent<CMSwapCard>();
            swapCard.Animation = new SwapFlipAnimation();
            swapCard.BackVisual = back;
            swapCard.FrontVisual = front;

            gameObject.AddComponent<CMInteractable>();
            gameObject.AddComponent<CMData>();

            return gameObject;
        }

        /// <summary>
        /// Builds an outline-only slot with a BoxCollider2D sized to the outline renderer, plus a
        /// CMDropTarget that returns for callers to configure.
        /// </summary>
        public static CMDropTarget CreateDropTarget(GameScene scene, string name, int sortingOrder = 0)
        {
            var dropGroup = GetGameObject(scene, name);
            dropGroup.transform.SetParent(scene.transform);
            var renderer = dropGroup.AddComponent<SpriteRenderer>();
            renderer.sprite = scene.Assets.CardSquareOutline;
            renderer.sortingOrder = 0;
            var boxCollider = dropGroup.AddComponent<BoxCollider2D>();
            boxCollider.size = renderer.size;

            var dropTarget = dropGroup.AddComponent<CMDropTarget>();
            return dropTarget;
        }

        /// <summary>
        /// The container's own renderer is disabled. It only supplies a size for fitting the shadow
        /// image and for the collider. A translucent white spot and a dark copy of the given sprite
        /// sit inside it. The ShadowObject holding both renderers is stored in CMData under
        /// ShadowObjectKey, so later code can look it up and run its fade animations.
        /// </summary>
        public static GameObject CreateShadow(GameScene scene, string name, Sprite sprite, int sortingOrder = 1)
        {
            var shadowContainer = GetGameObject(scene, name);

            var container = shadowContainer.AddComponent<SpriteRenderer>();
            container.sprite = scene.Assets.CardCircle;
            container.enabled = false;
            shadowContainer.AddComponent<SortingGroup>().sortingOrder = sortingOrder;

            var spotObject = GetGameObject(scene, "spot");
            spotObject.transform.SetParent(shadowContainer.transform);
            var spotSprite = spotObject.AddComponent<SpriteRenderer>();
            spotSprite.sprite = scene.Assets.CardCircle;
            spotSprite.color = ShadowObject.SpotColor;

            var imageObject = GetGameObject(scene, "shadow-image");
            imageObject.transform.SetParent(shadowContainer.transform);
            var imageRenderer = imageObject.AddComponent<SpriteRenderer>();
            imageRenderer.sprite = sprite;
            // The container renderer's sortingOrder is never set, so it stays at the default 0.
            // The shadow image therefore gets order 1, above the spot at 0. The SortingGroup
            // carries the caller's sortingOrder.
            imageRenderer.sortingOrder = container.sortingOrder + 1;
            imageRenderer.color = ShadowObject.ShadowColor;
            // The shadow image fills 60% of the circle.
            LayoutHelper.FitImageInParentLetterBox(container, imageRenderer, 0.6f);

            var boxCollider = shadowContainer.AddComponent<BoxCollider2D>();
            boxCollider.size = container.size;

            var shadowObject = new ShadowObject
            {
                ShadowRenderer = imageRenderer,
                SpotRenderer = spotSprite
            };
            var cmData = shadowContainer.AddComponent<CMData>();
            cmData.SetData(ShadowObject.ShadowObjectKey, shadowObject);

            return shadowContainer;
        }

        /// <summary>
        /// The root is a hidden sliced square one order below sortingOrder, used only as a layout
        /// box. NumberImages lays out maxValue dots in two rows and colors the first value of them
        /// as active. The color parameter is used only by Digits.
        /// </summary>
        public static GameObject CreateNumberVisual(GameScene scene, NumberPresentation numberPresentation, string name, int value, int maxValue, Color color, int sortingOrder = 2, bool useStoryColors = false)
        {
            var go = GamePieceFactory.Create(scene, name)
                .AddImage(ContentFlags.Square | ContentFlags.Sliced | ContentFlags.Big, sortingOrder - 1, renderer =>
                {
                    renderer.color = Color.clear;
                    renderer.enabled = false;
                })
                .Complete();

            go.transform.SetParent(scene.transform);
            var renderer = go.GetComponent<SpriteRenderer>();
            var sortingGroup = go.AddComponent<SortingGroup>();
            sortingGroup.sortingOrder = sortingOrder;

            switch (numberPresentation)
            {
                case NumberPresentation.NumberImages:
                {
                    // Rounds maxValue up to an even count so the dots fill two full rows. For
                    // example, maxValue 5 gives 6 shown slots and 3 columns.
                    var maxValueShown = maxValue % 2 == 0 ? maxValue : maxValue + 1;
                    var columns = maxValueShown / 2;
                    // Each column is 0.8 wide (1.6 / 2). For 3 columns the box is 2.4 by 1.6,
                    // giving columnWidth 0.8 and rowHeight 0.8.
                    var xSize = 1.6f * columns / 2;

                    renderer.size = new Vector2(xSize, 1.6f);

                    var columnWidth = renderer.size.x / columns;
                    var rowHeight = renderer.size.y / 2;
                    for (var i = 0; i < maxValue; i++)
                    {
                        var numberImage = GamePieceFactory.Create(scene, $"number_{i + 1}")
                            .AddImage(scene.Assets.CardCircleSmall, sortingOrder, image =>
                            {
                                // Each dot is scaled to 70% of its 0.8 by 0.8 cell, leaving a gap
                                // between dots.
                                image.transform.localScale = LayoutHelper.GetImageFitSize(image, new Vector2(columnWidth, rowHeight)) * 0.7f;
                                image.color = i < value
                                    ? useStoryColors
                                        ? scene.Assets.StoryNumberRepresentationColor
                                        : scene.Assets.NumberRepresentationColor
                                    : useStoryColors
                                        ? scene.Assets.StoryNumberRepresentationColorInactive
                                        : scene.Assets.NumberRepresentationColorInactive;
                            });

                        // Only active dots get a shadow, and only with the standard colors;
                        // story-colored dots never get one.
                        if (i < value && !useStoryColors)
                        {
                            numberImage.AddShadow();
                        }

                        var dot = numberImage.Complete();

                        dot.transform.SetParent(go.transform);
                        // Dots fill column by column: i / 2 gives the column and i % 2 the row,
                        // measured from the box's top-left. With a 2.4 by 1.6 box, i = 0 lands at
                        // (-0.8, 0.4) and i = 3 at (0, -0.4).
                        dot.transform.localPosition = new Vector3((columnWidth * (i / 2 + 0.5f)) - (renderer.size.x * 0.5f), (-rowHeight * ((i % 2) + 0.5f)) + (renderer.size.y * 0.5f), 0);
                    }

                    break;
                }
                case NumberPresentation.Digits:
                {
                    // Shows the value as text in the number font and the given color, centred in
                    // the root.
                    GamePieceFactory.Create(scene, "number")
                        .AddComponent<TextMeshPro>(label =>
                        {
                            if (label.transform is RectTransform labelRectTransform)
                            {
                                // TextMeshPro uses a RectTransform; a 2.45 square text area is
                                // slightly larger than the 2.2 tiles.
                                labelRectTransform.sizeDelta = Vector2.one * 2.45f;
                            }
                            label.alignment = TextAlignmentOptions.Center;
                            label.font = scene.Assets.NumberFont;
                            label.fontMaterial = scene.Assets.NumberFontMaterial;
                            label.fontSize = scene.Assets.FontSize;
                            label.alignment = TextAlignmentOptions.CenterGeoAligned;
                            label.text = value.ToString();
                            label.color = color;
                            label.sortingOrder = sortingOrder;
                        })
                        .Complete()
                        .transform.SetParent(go.transform);
                    break;
                }
                default:
                    // Any NumberPresentation other than the two handled values throws.
                    throw new ArgumentOutOfRangeException(nameof(numberPresentation), numberPresentation, null);
            }

            return go;
        }

        /// <summary>
        /// A hidden 2.2 sliced square one order below sortingOrder gives the letter a tile-sized
        /// bounds. The TextMeshPro child shows the single character in the chosen font at the
        /// scene's font size.
        /// </summary>
        public static GameObject CreateLetterVisual(this GameScene scene, string name, char value, Color color, int sortingOrder = 2, Font font = Font.Label)
        {
            var container = GetGameObject(scene, name);
            container.transform.SetParent(scene.transform);
            var renderer = container.AddComponent<SpriteRenderer>();
            renderer.sprite = scene.Assets.CardSquareSprite;
            renderer.sortingOrder = sortingOrder - 1;
            renderer.color = Color.clear;
            renderer.enabled = false;
            renderer.drawMode = SpriteDrawMode.Sliced;
            renderer.size = Vector3.one * 2.2f;
            var sortingGroup = container.AddComponent<SortingGroup>();
            sortingGroup.sortingOrder = sortingOrder;

            var character = GetGameObject(scene, "character");
            // Both objects start at the same world spot, so re-parenting keeps the character at
            // the container's origin.
            character.transform.SetParent(container.transform);
            var label = character.AddComponent<TextMeshPro>();
            if (label.transform is RectTransform labelRectTransform)
            {
                labelRectTransform.sizeDelta = Vector2.one * 2.45f;
            }
            label.alignment = TextAlignmentOptions.Center;
            label.SetFont(scene, font);
            label.fontSize = scene.Assets.FontSize;
            label.alignment = TextAlignmentOptions.CenterGeoAligned;
            label.text = value.ToString();
            label.color = color;
            label.sortingOrder = sortingOrder;

            return container;
        }

        /// <summary>
        /// Sets both the font asset and its material from scene.Assets, keeping them as a matched
        /// pair. Any other enum value throws.
        /// </summary>
        private static void SetFont(this TextMeshPro label, GameScene scene, Font font)
        {
            switch (font)
            {
                case Font.Label:
                    label.font = scene.Assets.LabelFont;
                    label.fontMaterial = scene.Assets.LabelFontMaterial;
                    break;
                case Font.BoldLabel:
                    label.font = scene.Assets.BoldLabelFont;
                    label.fontMaterial = scene.Assets.BoldLabelFontMaterial;
                    break;
                case Font.Number:
                    label.font = scene.Assets.NumberFont;
                    label.fontMaterial = scene.Assets.NumberFontMaterial;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(font), font, null);
            }
        }

        /// <summary>
        /// The text area is 2.45 wide, and its height follows the parent's aspect ratio. A 4 by 2
        /// parent gives a ratio of 2, so the height is 1.225. Auto-sizing keeps the font between 2
        /// and 4. onLabelCreated runs last, so a caller can override any of these defaults.
        /// </summary>
        public static GameObject CreateWordVisual(GameScene scene, SpriteRenderer parent, string name, string value, int sortingOrder = 2,
            Action<TextMeshPro> onLabelCreated = null)
        {
            var word = GetGameObject(scene, "word");
            word.transform.SetParent(parent.transform);
            var label = word.AddComponent<TextMeshPro>();
            if (label.transform is RectTransform labelRectTransform)
            {
                labelRectTransform.sizeDelta = new Vector2(2.45f, 2.45f / (parent.size.x / parent.size.y));
            }
            label.alignment = TextAlignmentOptions.Center;
            label.font = scene.Assets.LabelFont;
            label.fontMaterial = scene.Assets.LabelFontMaterial;
            label.alignment = TextAlignmentOptions.CenterGeoAligned;
            label.text = value.ToString();
            label.color = Color.black;
            label.sortingOrder = sortingOrder;
            label.enableAutoSizing = true;
            label.fontSizeMin = 2;
            label.fontSizeMax = 4;
            onLabelCreated?.Invoke(label);
            return word;
        }

        /// <summary>
        /// The collider covers the screen size, so a drop anywhere can be caught. Setting world
        /// position to (0, 0, 1) replaces the -100 offset from GetGameObject.
        /// </summary>
        public static CMDropTarget CreateCatchAllDropTarget(this GameScene scene)
        {
            var gameObject = GetGameObject(scene, "catchZone");
            gameObject.transform.SetParent(scene.transform);
            gameObject.transform.position = Vector3.forward;
            var boxCollider = gameObject.AddComponent<BoxCollider2D>();
            boxCollider.size = LayoutHelper.GetScreenSize();
            return gameObject.AddComponent<CMDropTarget>();
        }

        /// <summary>
        /// Builds a round button in the number color, with a collider and shadow, and a white "?"
        /// on top.
        /// </summary>
        public static GameObject CreateValidationButton(GameScene scene, Action<CMInteractable> editInteractable)
        {
            SpriteRenderer buttonRenderer = null;
            var validationButton = GamePieceFactory.Create(scene, "validate button")
                .AddImage(ContentFlags.Round | ContentFlags.Medium, 10, renderer =>
                {
                    renderer.color = scene.Assets.NumberRepresentationColor;
                    buttonRenderer = renderer;
                })
                .AddCollider()
                .AddShadow();
            // buttonRenderer is only assigned inside the AddImage callback; the label is added
            // only if that callback has run by this point.
            if (buttonRenderer != null)
            {
                GamePieceFactory.Create(scene, "questionMark")
                    .AddComponent<TextMeshPro>(text =>
                    {
                        text.text = "?";
                        text.color = Color.white;
                        text.font = scene.Assets.NumberFont;
                        text.fontMaterial = scene.Assets.NumberFontMaterial;
                        text.enableAutoSizing = true;
                        text.fontSizeMin = 1f;
                        text.alignment = TextAlignmentOptions.CenterGeoAligned;
                        // The label keeps its world position when attached to the button image,
                        // and is given a 0.75 square text area with auto-sizing.
                        text.transform.SetParent(buttonRenderer.transform, true);
                        ((RectTransform)text.transform).sizeDelta = Vector2.one * 0.75f;
                        text.raycastTarget = false;
                        // Order 11 puts the "?" above the button image at order 10.
                        text.gameObject.AddComponent<SortingGroup>().sortingOrder = 11;
                    })
                    .Complete();
            }

            // The interactable is added after Complete, and editInteractable then lets the caller
            // wire up clicks.
            var buttonGameObject = validationButton.Complete();
            var cmInteractable = buttonGameObject.AddComponent<CMInteractable>();
            editInteractable?.Invoke(cmInteractable);
            return buttonGameObject;
        }

        /// <summary>
        /// The outer round image at order 10 forms a rim. With the default rimSize 0.18, the inner
        /// disk in CheckColor is fitted to 82% of it. The audio icon is fitted to 60%, and the big
        /// icon is used when sizeFlags includes Big. The whole button then gets a shadow, is made
        /// clickable and is set to sorting order 21.
        /// </summary>
        public static GameObject CreateAudioButton(GameScene scene, ContentFlags sizeFlags, float rimSize = 0.18f)
        {
            var button = GamePieceFactory.Create(scene, "audio")
                .AddImage(sizeFlags | ContentFlags.Round, 10)
                .FitChild(
                    GamePieceFactory.Create(scene, "inner")
                        .AddImage(sizeFlags | ContentFlags.Round, 11, renderer => { renderer.color = scene.Assets.CheckColor; })
                        .Complete(),
                    1 - rimSize)
                .FitChild(GamePieceFactory.Create(scene, "visual")
                    .AddImage((sizeFlags & ContentFlags.Big) == ContentFlags.Big ? scene.Assets.IconAudioBig : scene.Assets.IconAudio,
                        20)
                    .Complete(), 0.6f)
                .AddShadow()
                .MakeButton()
                .SetSortingOrder(21)
                .Complete();
            return button;
        }

        /// <summary>
        /// Adds a CheckColor check icon centred on the parent.
        /// </summary>
        public static GameObject AddCheckToParent(this GameScene scene, GameObject parent, Action<GameObject> onCreateComplete = null)
        {
            return AddIconToParent(scene, parent, scene.Assets.IconCheck, scene.Assets.CheckColor, onCreateComplete);
        }

        /// <summary>
        /// Adds a CrossColor cross icon centred on the parent.
        /// </summary>
        public static GameObject AddCrossToParent(this GameScene scene, GameObject parent, Action<GameObject> onCreateComplete = null)
        {
            return AddIconToParent(scene, parent, scene.Assets.IconCross, scene.Assets.CrossColor, onCreateComplete);
        }

        /// <summary>
        /// The icon sits at order 25 and is centred and letterboxed to 45% of the parent's
        /// Renderer, so the parent must have one. onCreateComplete runs only after the icon is
        /// placed.
        /// </summary>
        private static GameObject AddIconToParent(GameScene scene, GameObject parent, Sprite sprite, Color color, Action<GameObject> onCreateComplete)
        {
            SpriteRenderer spriteRenderer = null;
            var checkMark = GamePieceFactory.Create(scene, "check")
                .AddImage(sprite, 25, renderer =>
                {
                    spriteRenderer = renderer;
                    renderer.color = color;
                }).Complete();

            checkMark.transform.SetParent(parent.transform);
            checkMark.transform.localPosition = Vector3.zero;
            LayoutHelper.FitImageInParentLetterBox(parent.GetComponent<Renderer>(), spriteRenderer, 0.45f);

            onCreateComplete?.Invoke(checkMark);
            return checkMark;
        }

        /// <summary>
        /// Only "number_images" gives NumberImages; "digits", null and any other string give
        /// Digits.
        /// </summary>
        public static NumberPresentation ParseNumberPresentation(string s)
        {
            switch (s)
            {
                case "number_images":
                    return NumberPresentation.NumberImages;
                case "digits":
                default:
                    return NumberPresentation.Digits;
            }
        }
    }
}
