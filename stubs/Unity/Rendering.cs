// Stand-in for the Unity engine: meshes, materials, textures and a plain renderer that only
// clears (no rasteriser). Images are decoded and encoded with StbImageSharp and StbImageWriteSharp.
using System;
using System.IO;
using System.Linq;
using StbImageSharp;
using StbImageWriteSharp;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector3[] vertices;
        public Vector3[] normals;
        public Vector2[] uv;
        public Vector2[] uv2;
        public Vector2[] uv3;
        public int[] triangles;
    }

    public class MeshFilter : Component
    {
        public Mesh mesh;
    }

    public class MeshRenderer : Component
    {
        public bool enabled = true;
        public Material material;
        public Rendering.ShadowCastingMode shadowCastingMode = Rendering.ShadowCastingMode.On;

        // The world-space box around the object's mesh.
        public Bounds bounds
        {
            get
            {
                Vector3[] vertices = gameObject.GetComponent<MeshFilter>()?.mesh?.vertices ?? Array.Empty<Vector3>();
                Bounds box = new Bounds(transform.TransformPoint(vertices.FirstOrDefault()), Vector3.zero);
                foreach (Vector3 vertex in vertices)
                {
                    box.Encapsulate(transform.TransformPoint(vertex));
                }
                return box;
            }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Any name gives a new shader carrying that name; Unity returns null for a shader it can't
        /// find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        public Shader shader;
        public Texture mainTexture;

        public Material(Shader shader)
        {
            this.shader = shader;
        }
    }

    public enum TextureFormat
    {
        ARGB32,
        RGBA32,
    }

    public enum RenderTextureFormat
    {
        ARGB32,
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        internal Color[] pixels;

        protected void Resize(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            Resize(width, height);
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>
        /// Coordinates index the array directly here, so an x past the width reads the next row and
        /// others throw; Unity clamps or repeats them by the wrap mode.
        /// </summary>
        public Color GetPixel(int x, int y) => pixels[y * width + x];

        public void SetPixel(int x, int y, Color color)
        {
            pixels[y * width + x] = color;
        }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture from = RenderTexture.active;
            for (int y = 0; y < source.height; y++)
            {
                for (int x = 0; x < source.width; x++)
                {
                    SetPixel(destX + x, destY + y, from.pixels[((int)source.y + y) * from.width + (int)source.x + x]);
                }
            }
        }

        public void Apply()
        {
        }

        // As the engine's, this reads PNG and JPEG only and returns false for anything else.
        public bool LoadImage(byte[] data)
        {
            bool png = data.Length > 3 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G';
            bool jpeg = data.Length > 1 && data[0] == 0xFF && data[1] == 0xD8;
            if (!png && !jpeg)
            {
                return false;
            }
            ImageResult image = ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            Resize(image.Width, image.Height);
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = new Color(image.Data[i * 4] / 255f, image.Data[i * 4 + 1] / 255f, image.Data[i * 4 + 2] / 255f, image.Data[i * 4 + 3] / 255f);
            }
            return true;
        }

        public byte[] EncodeToPNG()
        {
            byte[] data = pixels.SelectMany(c => new[] { c.r, c.g, c.b, c.a }).Select(v => (byte)Math.Round(Math.Clamp(v, 0, 1) * 255)).ToArray();
            using MemoryStream stream = new MemoryStream();
            new ImageWriter().WritePng(data, width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;

        /// <summary>
        /// Depth and format are ignored, and each call makes a new texture rather than reusing one
        /// from a pool as Unity does.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            RenderTexture texture = new RenderTexture();
            texture.Resize(width, height);
            return texture;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
        }
    }

    public enum CameraClearFlags
    {
        Skybox,
        SolidColor,
        Depth,
        Nothing,
    }

    public class Camera : Behaviour
    {
        public RenderTexture targetTexture;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0);

        public static Camera main => FindObjectsOfType<Camera>().FirstOrDefault();

        // Draws no geometry: a render only clears the target.
        public void Render()
        {
            if (targetTexture != null && clearFlags == CameraClearFlags.SolidColor)
            {
                Array.Fill(targetTexture.pixels, backgroundColor);
            }
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 320 by 180 here, where Unity reports the window's size.
        /// </summary>
        public static int width => 320;
        public static int height => 180;
    }

    public static class ScreenCapture
    {
        // The screen holds what the main camera clears to, opaque.
        public static void CaptureScreenshot(string filename)
        {
            Texture2D screen = new Texture2D(Screen.width, Screen.height);
            Color color = Camera.main.backgroundColor;
            color.a = 1;
            Array.Fill(screen.pixels, color);
            File.WriteAllBytes(filename, screen.EncodeToPNG());
        }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode
    {
        Off,
        On,
        TwoSided,
        ShadowsOnly,
    }
}
