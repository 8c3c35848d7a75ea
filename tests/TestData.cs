using System;
using System.Diagnostics;
using System.IO;
using StbImageWriteSharp;
using Xunit;

// The scene is the engine's one global scene, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Files the tests make for themselves: a folder, a model through assimp, images, and the log.
public static class TestData
{
    public static string Folder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "viewer-tests", Path.GetRandomFileName());
        Directory.CreateDirectory(folder);
        return folder;
    }

    // Two objects: a painted body and a transparent glass, as an ASCII FBX.
    public static string Model(string folder, string name = "car")
    {
        string obj = Path.Combine(folder, name + ".obj");
        File.WriteAllText(obj, "o paint|body\nv 0 0 0\nv 2 0 0\nv 2 1 0\nv 0 1 0\nvt 0 0\nvt 1 0\nvt 1 1\nvt 0 1\n" +
            "f 1/1 2/2 3/3 4/4\no glass|T\nv 0 0 3\nv 2 0 3\nv 0 1 3\nf 5 6 7\n");
        string fbx = Path.Combine(folder, name + ".fbx");
        Process.Start("assimp", new[] { "export", obj, fbx, "-ffbxa" }).WaitForExit();
        File.Delete(obj);
        return fbx;
    }

    public static string Image(string path, int width, int height)
    {
        byte[] pixels = new byte[width * height * 4];
        Array.Fill(pixels, (byte)200);
        using (FileStream file = File.Create(path))
        {
            if (path.EndsWith(".bmp"))
            {
                new ImageWriter().WriteBmp(pixels, width, height, ColorComponents.RedGreenBlueAlpha, file);
            }
            else
            {
                new ImageWriter().WritePng(pixels, width, height, ColorComponents.RedGreenBlueAlpha, file);
            }
        }
        return path;
    }

    // The player's log, for the length of a test.
    public static StringWriter CaptureLog()
    {
        StringWriter log = new StringWriter();
        Console.SetError(log);
        return log;
    }
}
