using System.IO;
using UnityEngine;

public static class ScreenshotCapturer
{
    // This works quite well, but does NOT work on ray tracing.
    // Even if the camera clear flags are set to Color, it always
    // seems to be drawing over the background for some reason.
    // This means that it works for the rasterization renderers,
    // but does not work for the ray-tracing renderer.
    public static void CaptureTransparentScreenshot(int width, int height, string screengrabfile_path)
    {
        var cam = Camera.main;
        // Camera and active render texture state are saved here and restored after the PNG is
        // written.
        var og_targetTexture = cam.targetTexture;
        var og_clearFlags = cam.clearFlags;
        var og_bgcolor = cam.backgroundColor;
        var og_active = RenderTexture.active;

        Texture2D texBlack = new Texture2D(width, height, TextureFormat.ARGB32, false);
        Texture2D texWhite = new Texture2D(width, height, TextureFormat.ARGB32, false);
        Texture2D texTransparent = new Texture2D(width, height, TextureFormat.ARGB32, false);
        var renderTextureTemporary = RenderTexture.GetTemporary(width, height, 24, RenderTextureFormat.ARGB32);
        // Must use 24-bit depth buffer to be able to fill background.
        var grab = new Rect(0, 0, width, height);
        RenderTexture.active = renderTextureTemporary;
        cam.targetTexture = renderTextureTemporary;
        // A solid colour clear makes the background exactly black in one render and exactly white
        // in the other.
        cam.clearFlags = CameraClearFlags.SolidColor;

        cam.backgroundColor = Color.black;
        cam.Render();
        texBlack.ReadPixels(grab, 0, 0);
        texBlack.Apply();

        cam.backgroundColor = Color.white;
        cam.Render();
        texWhite.ReadPixels(grab, 0, 0);
        texWhite.Apply();

        for (int y = 0; y < texTransparent.height; ++y)
        {
            for (int x = 0; x < texTransparent.width; ++x)
            {
                // Calculate alpha from the difference of black/white pixel value.
                float alpha = texWhite.GetPixel(x, y).r - texBlack.GetPixel(x, y).r;
                // Opaque pixels read the same on black and white, giving alpha 1; bare background
                // differs by 1, giving 0. Only red is compared. Example: black 0.2, white 0.6
                // gives alpha 0.6.
                alpha = 1 - alpha;

                // With alpha and black pixel value can calculate original pixel value
                Color originColor;
                // Dividing the black render by alpha undoes the blend against black, so 0.3 over
                // alpha 0.6 gives 0.5; zero alpha avoids division.
                if (alpha == 0) originColor = Color.clear;
                else originColor = texBlack.GetPixel(x, y) / alpha;
                originColor.a = alpha;

                texTransparent.SetPixel(x, y, originColor);
            }
        }

        var pngData = texTransparent.EncodeToPNG();
        File.WriteAllBytes(screengrabfile_path, pngData);
        cam.clearFlags = og_clearFlags;
        cam.backgroundColor = og_bgcolor;
        cam.targetTexture = og_targetTexture;
        RenderTexture.active = og_active;
        RenderTexture.ReleaseTemporary(renderTextureTemporary);
        Object.Destroy(texBlack);
        Object.Destroy(texWhite);
        Object.Destroy(texTransparent);
    }
}
