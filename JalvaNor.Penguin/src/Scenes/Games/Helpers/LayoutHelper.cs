/*
 * Layout arithmetic for a world-space scene treated as 9 units high, with an 8-unit game area at
 * its bottom and widths from the main camera's aspect ratio. Scaling helpers compare a renderer's
 * world bounds with a target size. Position helpers map anchors and fractional offsets to world
 * coordinates. The CMZone extensions place a zone and set its Width or Height from fractions of
 * the game area. Offsets and margins are fractions of the game width or height, not world units.
 */
using System;
using JalvaNor.Penguin.Scenes.Games.Components;
using UnityEngine;

namespace JalvaNor.Penguin.Scenes.Games.Helpers
{
    public static class LayoutHelper
    {
        /// <summary>
        /// Default share of the target size an image fills when fitted; 0.8 leaves 20% of the
        /// limiting dimension unused.
        /// </summary>
        public const float ImageFitFactor = .8f;
        
        public static void FitImageInParentLetterBox(Renderer parent, Renderer child, float factor = ImageFitFactor)
        {
            // Scales the child uniformly so it fits inside the parent's bounds, then shrinks it by
            // factor; e.g. 0.8 makes the limiting dimension 80% of the parent's.
            child.transform.localScale =
                Vector3.one * GetImageFitSizeLetterBox(child, parent.bounds.size) * factor;
        }

        public static float GetImageFitSizeLetterBox(Renderer image, Vector2 size)
        {
            // Per-axis ratios of target to current size; times the current scale they give the
            // scale matching each axis, e.g. bounds 2 by 1 at scale 1 with target 4 by 4 give 2
            // and 4.
            var ox = size.x / image.bounds.size.x;
            var oy = size.y / image.bounds.size.y;
            // Letterbox takes the smaller ratio so the whole image fits, 2 in that example; only
            // the y scale is read, so scale is taken as uniform.
            return Mathf.Min(ox, oy) * image.transform.localScale.y;
        }
        
        public static float GetImageFitSizeEnvelope(Renderer image, Vector2 size)
        {
            var ox = size.x / image.bounds.size.x;
            var oy = size.y / image.bounds.size.y;
            // Envelope takes the larger ratio so the image covers the whole target, 4 in the same
            // example, overflowing on the other axis.
            return Mathf.Max(ox, oy) * image.transform.localScale.y;
        }
        
        public static Vector3 GetImageFitSize(this Renderer image, Vector2 size)
        {
            var ox = size.x / image.bounds.size.x;
            var oy = size.y / image.bounds.size.y;
            // Per-axis scale that would stretch the image to exactly the target size; z becomes
            // the current y scale.
            return new Vector3(ox, oy, 1) * image.transform.localScale.y;
        }

        /// <summary>
        /// Same letterbox ratio for plain sizes, e.g. fitting bounds 2 by 1 into 4 by 4 gives 2.
        /// </summary>
        public static float GetFitSizeLetterbox(Vector2 bounds, Vector2 size)
        {
            var ox = size.x / bounds.x;
            var oy = size.y / bounds.y;
            return Mathf.Min(ox, oy);
        }

        /// <summary>
        /// Heights in world units of the game area and the full screen; with the screen centered on
        /// the origin, the one-unit difference lies above the game area.
        /// </summary>
        private static readonly float gameHeight = 8;
        private static readonly float screenHeight = 9;
        
        public static float GetGameHeight()
        {
            return gameHeight;
        }
        
        public static float GetGameWidth()
        {
            // Width uses the full screen height, so the game area is as wide as the screen; e.g.
            // aspect 16/9 gives 16.
            return Camera.main.aspect * screenHeight;
        }

        public static Vector2 GetGameSize()
        {
            return new Vector2(Camera.main.aspect * screenHeight, gameHeight);
        }
        
        public static Vector2 GetScreenSize()
        {
            return new Vector2(Camera.main.aspect * screenHeight, screenHeight);
        }

        public static Vector2 GetBackgroundSize()
        {
            // One unit taller than the screen, with width scaled by the same aspect, e.g. about
            // 17.78 by 10 at 16/9.
            return new Vector2(Camera.main.aspect * (screenHeight+1), screenHeight+1);
        }

        public static Vector3 GetGameCenter()
        {
            // Gives (0, -0.5, 0): half a unit down puts the 8-unit game area at the bottom of a
            // 9-unit screen centered on the origin, spanning y -4.5 to 3.5.
            return Vector3.down * (screenHeight- gameHeight) / 2;
        }

        /// <summary>
        /// x and y are fractions of the game area from its bottom-left corner; e.g. at aspect 16/9,
        /// (0, 0) gives (-8, -4.5) and (0.5, 0.5) gives the center (0, -0.5).
        /// </summary>
        public static Vector3 GetRelativePosition(float x, float y = .5f)
        {
            return GetGameCenter() + (Vector3)(Vector2.Scale(GetGameSize(), new Vector3(x, y)) - GetGameSize() * .5f);
        }

        /// <summary>
        /// Get relative position based on horizontal / vertical anchor / offset
        /// </summary>
        /// <param name="horizontalAnchor"> Horizontal anchor</param>
        /// <param name="verticalAnchor"> Vertical anchor</param>
        /// <param name="horizontalOffset"> Relative Horizontal Offset</param>
        /// <param name="verticalOffset"> Relative Vertical Offset</param>
        /// <returns>World Space Position </returns>
        public static Vector3 GetRelativePosition(
            HorizontalAnchor horizontalAnchor, VerticalAnchor verticalAnchor,
            float horizontalOffset, float verticalOffset)
        {
            // Offsets are fractions of the game width or height measured from the chosen anchor.
            var position = GetGameCenter();
            var width = GetGameWidth();
            switch (horizontalAnchor)
            {
                // Left measures rightward from the left edge: offset 0.25 at width 16 gives x -8 +
                // 4 = -4.
                case HorizontalAnchor.Left:
                    position.x += -width / 2 + width * horizontalOffset;
                    break;
                // Right measures leftward from the right edge.
                case HorizontalAnchor.Right:
                    position.x += width / 2 - width * horizontalOffset;
                    break;
                // Center anchors measure from the game center, CenterLeft toward negative x and
                // CenterRight toward positive x.
                case HorizontalAnchor.CenterLeft:
                    position.x -= width * horizontalOffset;
                    break;
                case HorizontalAnchor.CenterRight:
                    position.x += width * horizontalOffset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(horizontalAnchor), horizontalAnchor, null);
            }
            
            switch (verticalAnchor)
            {
                // Top measures downward from the top edge: offset 0.25 gives y -0.5 + 4 - 2 = 1.5.
                case VerticalAnchor.Top:
                    position.y += gameHeight / 2 - gameHeight * verticalOffset;
                    break;
                case VerticalAnchor.Bottom:
                    position.y += -gameHeight / 2 + gameHeight * verticalOffset;
                    break;
                case VerticalAnchor.CenterTop:
                    position.y += -gameHeight * verticalOffset;
                    break;
                case VerticalAnchor.CenterBottom:
                    position.y += gameHeight * verticalOffset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(verticalAnchor), verticalAnchor, null);
            }

            return position;
        }

        /// <summary>
        /// Get relative position based on horizontal / vertical anchor / offset
        /// </summary>
        /// <param name="parent"> Parent game object</param>
        /// <param name="horizontalAnchor"> Horizontal anchor</param>
        /// <param name="verticalAnchor"> Vertical anchor</param>
        /// <param name="horizontalOffset"> Relative Horizontal Offset</param>
        /// <param name="verticalOffset"> Relative Vertical Offset</param>
        /// <returns>World Space Position </returns>
        public static Vector3 GetRelativePosition(GameObject parent,
            HorizontalAnchor horizontalAnchor, VerticalAnchor verticalAnchor,
            float horizontalOffset, float verticalOffset)
        {
            // Same anchor arithmetic, relative to the parent's position and the world bounds of
            // the SpriteRenderer the parent must carry.
            var position = parent.transform.position;
            var width = parent.GetComponent<SpriteRenderer>().bounds.size.x;
            switch (horizontalAnchor)
            {
                case HorizontalAnchor.Left:
                    position.x += -width / 2 + width * horizontalOffset;
                    break;
                case HorizontalAnchor.Right:
                    position.x += width / 2 - width * horizontalOffset;
                    break;
                case HorizontalAnchor.CenterLeft:
                    position.x += width * horizontalOffset;
                    break;
                case HorizontalAnchor.CenterRight:
                    position.x += -width * horizontalOffset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(horizontalAnchor), horizontalAnchor, null);
            }
            
            var height = parent.GetComponent<SpriteRenderer>().bounds.size.y;
            switch (verticalAnchor)
            {
                case VerticalAnchor.Top:
                    // Top offset 0.25 on a parent 4 units high at y 0 gives y 2 - 1 = 1.
                    position.y += height / 2 - height * verticalOffset;
                    break;
                case VerticalAnchor.Bottom:
                    position.y += -height / 2 +  height * verticalOffset;
                    break;
                case VerticalAnchor.CenterTop:
                    position.y += -height * verticalOffset;
                    break;
                case VerticalAnchor.CenterBottom:
                    position.y += height * verticalOffset;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(verticalAnchor), verticalAnchor, null);
            }

            return position;
        }
        
        public static Vector3 GetRelativeSize(float relativeSize)
        {
            // Uniform vector of relativeSize times the game height, e.g. 0.5 gives (4, 4, 4).
            return Vector3.one * GetGameHeight() * relativeSize;
        }
        
        public static void SetRelativeSize(GameObject item, float size)
        {
            // Square fraction: the sprite fits inside a box of size times the game width by size
            // times the game height.
            SetRelativeSize(item, size, size);
        }
        public static void SetRelativeSize(this GameObject item, float width, float height)
        {
            var sprite = item.GetComponent<SpriteRenderer>();
            // Objects without a SpriteRenderer are left unchanged.
            if (sprite == null)
            {
                return;
            }
             
            // Scales uniformly so the sprite letterboxes into fractions of the game area; e.g. at
            // 16 by 8, fractions 0.5 and 0.5 give an 8 by 4 box.
            item.transform.localScale = 
                Vector3.one * GetImageFitSizeLetterBox(sprite, 
                    Vector3.Scale(GetGameSize(), 
                        new Vector3(width, height, 0)));
        }
        
        public static CMZone AddZone(this GameObject go)
        {
            // Adds a CMZone and returns it so the Set calls below can be chained.
            return go.AddComponent<CMZone>();
        }

        public static CMZone SetFullWidth(this CMZone zone)
        {
            return zone.SetFullWidth(0);
        }
        
        public static CMZone SetFullWidth(this CMZone zone, float margin)
        {
            return zone.SetFullWidth(margin, margin);
        }
        
        public static CMZone SetFullWidth(this CMZone zone, float leftMargin, float rightMargin)
        {
            var position = zone.transform.position;
            var width = GetGameWidth();
            // Margins are fractions of the game width, and the center shifts by half their
            // difference; e.g. width 16, left 0.1, right 0 give x 0.8 and width 14.4, spanning
            // -6.4 to 8.
            position.x =  GetGameCenter().x + (leftMargin - rightMargin) * width / 2;
            zone.transform.position = position;
            zone.Width = width - (leftMargin + rightMargin) * width;
            return zone;
        }

        public static CMZone SetRelativeWidth(this CMZone zone, HorizontalAnchor horizontalAnchor,
            float relativeWidth, float relativeMargin = 0)
        {
            var position = zone.transform.position;
            var width = GetGameWidth();
            switch (horizontalAnchor)
            {
                case HorizontalAnchor.Left:
                    // Left puts the zone's left edge margin times width in from the game's left
                    // edge; e.g. width 16, relativeWidth 0.25, margin 0 give x -6, spanning -8 to
                    // -4.
                    position.x = GetGameCenter().x - width / 2 + width * relativeWidth / 2 + width * relativeMargin;
                    break;
                case HorizontalAnchor.Right:
                    // Right mirrors Left from the right edge.
                    position.x =GetGameCenter().x + width / 2 - width * relativeWidth / 2 - width * relativeMargin;
                    break;
                case HorizontalAnchor.CenterLeft:
                    // Center anchors offset the zone's center from the game center by half its
                    // width plus the margin, with the sign each case applies.
                    position.x = GetGameCenter().x + width * relativeWidth / 2 + width * relativeMargin;
                    break;
                case HorizontalAnchor.CenterRight:
                    position.x = GetGameCenter().x - width * relativeWidth / 2 - width * relativeMargin;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(horizontalAnchor), horizontalAnchor, null);
            }

            // Only x is changed; y and z keep their values.
            zone.transform.position = position;
            zone.Width = width * relativeWidth;
            return zone;
        }
        
        public static CMZone SetFullHeight(this CMZone zone)
        {
            return zone.SetFullHeight(0);
        }

        public static CMZone SetFullHeight(this CMZone zone, float margin)
        {
            return zone.SetFullHeight(margin, margin);
        }

        public static CMZone SetFullHeight(this CMZone zone, float topMargin, float bottomMargin)
        {
            // Margins are fractions of the game height; e.g. top 0.25, bottom 0 give height 6 and
            // y -0.5 - 1 = -1.5, spanning -4.5 to 1.5.
            zone.Height = (gameHeight - (topMargin + bottomMargin) * gameHeight);
            var position = zone.transform.position;
            position.y = GetGameCenter().y - (topMargin - bottomMargin) * gameHeight / 2;
            zone.transform.position = position;
            return zone;
        }
        
        public static CMZone SetRelativeHeight(this CMZone zone, VerticalAnchor verticalAnchor,
            float relativeHeight, float relativeMargin = 0)
        {
            var position = zone.transform.position;
            switch (verticalAnchor)
            {
                case VerticalAnchor.Top:
                    // Top puts the zone's top edge margin times height below the game top at 3.5;
                    // e.g. relativeHeight 0.25 gives y -0.5 + 4 - 1 = 2.5, spanning 1.5 to 3.5.
                    position.y = GetGameCenter().y + gameHeight / 2 - gameHeight * relativeHeight / 2 - gameHeight * relativeMargin;
                    break;
                case VerticalAnchor.Bottom:
                    position.y = GetGameCenter().y - gameHeight / 2 + gameHeight * relativeHeight / 2 + gameHeight * relativeMargin;
                    break;
                case VerticalAnchor.CenterTop:
                    position.y = GetGameCenter().y - gameHeight * relativeHeight / 2 - gameHeight * relativeMargin;
                    break;
                case VerticalAnchor.CenterBottom:
                    position.y = GetGameCenter().y + gameHeight * relativeHeight / 2 + gameHeight * relativeMargin;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(verticalAnchor), verticalAnchor, null);
            }
            
            // Only y is changed; x and z keep their values.
            zone.transform.position = position;
            zone.Height = gameHeight * relativeHeight;
            return zone;
        }
    }
}
