/*
 * Resizes textures on the GPU. _gpu_scale draws the source into a new RenderTexture of the target
 * size and leaves it as the active render target. scale or scaled then reads those pixels back
 * into a texture, and _release_target frees the RenderTexture. These steps must run as a pair in
 * this order, because the read and the release both depend on the active target.
 */
using UnityEngine;

public class TextureScaler {

    public static void scale(Texture2D tex, int width, int height, FilterMode mode = FilterMode.Trilinear) {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(tex, width, height, mode);

        //Update new texture
        tex.Reinitialize(width, height);
        tex.ReadPixels(texR, 0, 0, true);
        _release_target();
        tex.Apply(true);        
    }

    /// <summary>
    /// Unlike scale, this leaves src's pixels intact and returns a new ARGB32 texture with mipmaps,
    /// though src's filterMode is still changed.
    /// </summary>
    public static Texture2D scaled(Texture2D src, int width, int height, FilterMode mode = FilterMode.Trilinear) {
        Rect texR = new Rect(0, 0, width, height);
        _gpu_scale(src, width, height, mode);

        //Get rendered data back to a new texture
        Texture2D result = new Texture2D(width, height, TextureFormat.ARGB32, true);
        result.Reinitialize(width, height);
        result.ReadPixels(texR, 0, 0, true);
        _release_target();
        result.Apply(true);
        return result;
    }

    static void _gpu_scale(Texture2D src, int width, int height, FilterMode fmode) {
        //We need the source texture in VRAM because we render with it
        src.filterMode = fmode;
        src.Apply(true);

        //Using RTT for best quality and performance
        var rt = new RenderTexture(width, height, 32);
        Graphics.SetRenderTarget(rt);

        // A 0-to-1 pixel matrix with y flipped lets the unit rect drawn below fill the whole
        // render target.
        GL.LoadPixelMatrix(0, 1, 1, 0);

        GL.Clear(true, true, new Color(0, 0, 0, 0));

        Graphics.DrawTexture(new Rect(0, 0, 1, 1), src);
    }

    static void _release_target() {
        RenderTexture rt = RenderTexture.active;
        RenderTexture.active = null;
        rt.Release();
        Object.DestroyImmediate(rt);
    }
}
