/*
 * Imports a mesh by running an external importer on the file and rebuilding its output as a
 * GameObject tree. LoadMesh starts the importer with the output name scene.bin and the mesh path.
 * On a zero exit code, LoadFile reads that protobuf file from the importer folder, deletes it and
 * builds the tree through CreateObjects. A .cvp file is first unpacked to an .fbx beside it, which
 * is imported in its place and deleted afterwards. Model names carry |-separated parts: the first
 * picks the texture file, and a second part of T picks the transparent shader.
 */
using DataLib;
using ProtoBuf;
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using UnityEngine;

public class MeshLoader : TNMonoBehaviour
{
    public Shader DefaultShader;
    public Shader TransparentShader;
    private string LookFor => "scene.bin";
    private string MeshFilePath;
    private string ExePath => Application.dataPath + "/aiImporter/Importer/AssimpImporterDemo.exe";
    private GameScene UnityScene = new GameScene();
    /// <summary>
    /// Root of the tree being built; CreateObjects attaches top-level nodes under it.
    /// </summary>
    private GameObject MainObject;

    public MeshLoader(Shader shader, Shader transparentShader)
    {
        DefaultShader = shader;
        TransparentShader = transparentShader;
    }

    public GameObject LoadMesh(string filePath)
    {
        GameMaster.ClearStatusText();

        DebugLogger.Log("Loading mesh " + filePath);
        MeshFilePath = filePath;
        bool isEncrypted = false;
        if (MeshFilePath.EndsWith(".cvp", StringComparison.OrdinalIgnoreCase))
        {
            // The unpacked copy sits in the source folder, so textures next to the .cvp are still
            // found through MeshFilePath.
            string newLocation = Path.Combine(Path.GetDirectoryName(filePath), DateTime.Now.ToString("yyyyDDmmMMHHfff") + ".fbx");
            FileEncryptor.Unpack(MeshFilePath, newLocation);
            MeshFilePath = newLocation;
            isEncrypted = true;
        }

        using Process process = new Process();
        // The importer is given the output file name first, then the quoted input path.
        ProcessStartInfo psi = new ProcessStartInfo()
        {
            FileName = ExePath,
            Arguments = LookFor + " \"" + MeshFilePath + "\"",
            CreateNoWindow = true,
            WorkingDirectory = Application.dataPath + "/aiImporter/Importer/",
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true
        };
        process.StartInfo = psi;
        try
        {
            process.Start();
            // Both pipes are read while the importer runs, so neither can fill up and stall it.
            Task<string> error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();

            if (process.ExitCode == 0)
            {
                return LoadFile();
            }

            // On a nonzero exit the status shows the failure, both streams are logged and null is
            // returned.
            GameMaster.SetStatusError("Mesh failed to import.");
            DebugLogger.Log("Process Output:");
            DebugLogger.Log(output);
            DebugLogger.Log("Process Error:");
            DebugLogger.Log(error.Result);
            return null;
        }
        finally
        {
            if (isEncrypted)
            {
                // The unpacked copy is deleted whether the import worked, failed or threw.
                File.Delete(MeshFilePath);
            }
        }
    }

    private GameObject LoadFile()
    {
        // This is the folder the importer ran in, so this is the file it was told to write.
        string path = Application.dataPath + "/aiImporter/Importer/" + LookFor;

        // load bin data
        using (FileStream file = File.OpenRead(path))
        {
            UnityScene = Serializer.Deserialize<GameScene>(file);
        }
        File.Delete(path);

        string name = Path.GetFileNameWithoutExtension(UnityScene.filepath);
        MainObject = new GameObject(name);
        CreateObjects(UnityScene.rootNode, null);
        GameMaster.SetStatusText("Mesh loaded successfully");
        return MainObject;
    }

    private void CreateObjects(Model model, Transform parentT)
    {
        GameObject modelObject = new GameObject(model.name);
        // A null parent marks a top-level node, which is attached to MainObject.
        modelObject.transform.parent = parentT == null ? MainObject.transform : parentT;
        MatrixUtils.SetTransformMatrix(modelObject.transform, (Matrix4x4)model.transformMatrix);

        foreach (Geometry geo in model.geometry)
        {
            GameObject mesh = new GameObject("Mesh")
            {
                transform =
                {
                    parent = modelObject.transform,
                    localPosition = Vector3.zero,
                    localScale = Vector3.one,
                    localRotation = Quaternion.identity
                }
            };

            MeshRenderer renderer = mesh.AddComponent<MeshRenderer>();
            MeshFilter filter = mesh.AddComponent<MeshFilter>();
            Mesh unityMesh = new Mesh();

            unityMesh.vertices = geo.vertices?.ConvertAll(item => (Vector3)item).ToArray();
            // uvCount 3 or 4 sets uv3, uv2 and uv; 2 sets uv2 and uv; 1 sets only uv; any other
            // count leaves every channel unset.
            switch (geo.uvCount)
            {//fall through intentional
                case 4:
                case 3:
                    unityMesh.uv3 = geo.uv3.ConvertAll(item => (Vector2)item).ToArray();
                    goto case 2;
                case 2:
                    unityMesh.uv2 = geo.uv2.ConvertAll(item => (Vector2)item).ToArray();
                    goto case 1;
                case 1:
                    unityMesh.uv = geo.uv.ConvertAll(item => (Vector2)item).ToArray();
                    break;
            }

            unityMesh.triangles = geo.triangles;
            unityMesh.normals = geo.normals?.ConvertAll(item => (Vector3)item).ToArray();

            filter.mesh = unityMesh;
            // The material is always created; a texture is added only when the image path names an
            // existing file.
            string imagePath = GetImagePath(model.name);
            renderer.material = GetMaterial(model.name);
            if (!String.IsNullOrEmpty(imagePath) && File.Exists(imagePath))
            {
                byte[] img = File.ReadAllBytes(imagePath);
                Texture2D paint = new Texture2D(2, 2);
                paint.LoadImage(img);
                renderer.material.mainTexture = paint;
            }
        }

        foreach (Model child in model.children)
        {
            CreateObjects(child, modelObject.transform);
        }
    }

    private string GetImagePath(string modelName)
    {
        string[] splitName = modelName.Split('|');
        // For paint|x the path is GameMaster.ImageFilePath; for Body|T it is Body.png in the mesh
        // file's folder.
        if (splitName[0].Equals("paint", StringComparison.OrdinalIgnoreCase))
        {
            return GameMaster.ImageFilePath;
        }
        return Path.Combine(Path.GetDirectoryName(MeshFilePath), splitName[0] + ".png");
    }

    private Material GetMaterial(string modelName)
    {
        string[] splitName = modelName.Split('|');
        // Glass|T or Glass|t gets the transparent shader; a name with no second part, or any other
        // second part, gets the default.
        if (splitName.Length > 1 && string.Equals(splitName[1], "T", StringComparison.OrdinalIgnoreCase))
        {
            return new Material(TransparentShader);
        }
        return new Material(DefaultShader);
    }
}
