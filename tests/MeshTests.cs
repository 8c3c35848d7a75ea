/*
 * Loads models by clicking the mesh browser button, choosing a path and accepting, then checks the
 * object tree built for them, their materials and textures, the camera placement and the status
 * text. The last two tests call FileEncryptor directly: packing writes a .cvp into a folder below
 * the source, unpacking restores the bytes, and data of odd length is refused before anything is
 * written.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class MeshTests
{
    public static GameObject Load(Host host, string path)
    {
        host.Execute("click LoadFileBrowserForMesh");
        host.Execute("choose " + path);
        host.Execute("click AcceptFileBrowser");
        // MeshObject is read after the accept command; the failing-import test calls this only for
        // the commands it runs.
        return host.GameMaster.MeshObject;
    }

    // The tree below a node, with each mesh's vertex and triangle index counts.
    private static string Tree(Transform node)
    {
        Mesh mesh = node.gameObject.GetComponent<MeshFilter>()?.mesh;
        // For example, Mesh[4/6] is a mesh of 4 vertices and 6 triangle indices, that is, two
        // triangles.
        string counts = mesh == null ? string.Empty : "[" + mesh.vertices.Length + "/" + mesh.triangles.Length + "]";
        return node.name + counts + "(" + string.Join(",", node.Cast<Transform>().Select(Tree)) + ")";
    }

    public static MeshRenderer Renderer(string node)
    {
        // Takes the first Transform in the scene with that name and returns the renderer on its
        // first child, since in these trees the mesh sits on a child node named Mesh.
        Transform found = UnityEngine.Object.FindObjectsOfType<Transform>().First(t => t.name == node);
        return found.Cast<Transform>().First().gameObject.GetComponent<MeshRenderer>();
    }

    [Fact]
    public void FbxLoadsAsATreeWithShadersTexturesAndCamera()
    {
        string folder = TestData.Folder();
        string fbx = TestData.Model(folder);
        TestData.Image(Path.Combine(folder, "glass.png"), 2, 3);
        Host host = new Host();
        GameObject root = Load(host, fbx);
        // paint|body and glass|T each hold one child that carries the mesh, below RootNode and the
        // root named car.
        Assert.Equal("car(RootNode(paint|body(Mesh[4/6]()),glass|T(Mesh[3/3]())))", Tree(root.transform));
        Assert.Equal("Custom/NoCulling", Renderer("paint|body").material.shader.name);
        Assert.Equal("Custom/NoCullingTransparent", Renderer("glass|T").material.shader.name);
        // The height of 3 is the last size given to TestData.Image for glass.png, so the glass
        // material took that file as its texture, while paint has none.
        Assert.Equal(3, Renderer("glass|T").material.mainTexture.height);
        Assert.Null(Renderer("paint|body").material.mainTexture);
        Transform camera = host.GameMaster.CameraControl.transform;
        // The camera is placed at (2, 1.5, 6) and faces the world origin.
        Assert.Equal("(2.00, 1.50, 6.00)", camera.position.ToString());
        Assert.Equal((Vector3.zero - camera.position).normalized.ToString(), camera.forward.ToString());
        Assert.Equal("Status: Mesh loaded successfully\nOpen: MenuCanvas\n", host.Show(string.Empty));
    }

    [Fact]
    public void PackedMeshLoadsLikeItsFbxAndLeavesNoUnpackedFile()
    {
        string fbx = TestData.Model(TestData.Folder());
        // Only data of even length can be packed; the ASCII FBX takes a trailing line.
        if (new FileInfo(fbx).Length % 2 == 1)
        {
            File.AppendAllText(fbx, "\n");
        }
        string cvp = FileEncryptor.Pack(fbx);
        Host host = new Host();
        GameObject root = Load(host, cvp);
        // EndsWith leaves the root's name out of the check, unlike the FBX test, which checks the
        // whole tree.
        Assert.EndsWith("(RootNode(paint|body(Mesh[4/6]()),glass|T(Mesh[3/3]())))", Tree(root.transform));
        Assert.Equal("Mesh loaded successfully", host.GameMaster.StatusText.text);
        // Afterwards the folder of the .cvp holds only that file, so no unpacked copy stays beside
        // it.
        Assert.Equal(new[] { cvp }, Directory.GetFiles(Path.GetDirectoryName(cvp)));
    }

    [Fact]
    public void FileThatIsNotAModelFailsToImport()
    {
        string junk = Path.Combine(TestData.Folder(), "junk.fbx");
        File.WriteAllText(junk, "not a model");
        Host host = new Host();
        StringWriter log = TestData.CaptureLog();
        Load(host, junk);
        Assert.Equal("Mesh failed to import.", host.GameMaster.StatusText.text);
        // The importer writes assimp's ERROR lines to its error output, and the log captured here
        // must contain one.
        Assert.Contains("ERROR", log.ToString());
    }

    [Fact]
    public void PackThenUnpackGivesTheBytesBack()
    {
        string folder = TestData.Folder();
        byte[] original = new byte[1000];
        // The fixed seed gives the same 1000 bytes on every run, and 1000 is an even length that
        // can be packed.
        new Random(7).NextBytes(original);
        File.WriteAllBytes(Path.Combine(folder, "car.fbx"), original);
        string cvp = FileEncryptor.Pack(Path.Combine(folder, "car.fbx"));
        Assert.Equal("car.cvp", Path.GetFileName(cvp));
        // The packed file lands in a folder one level below the source's folder.
        Assert.Equal(folder, Directory.GetParent(Path.GetDirectoryName(cvp)).FullName);
        Assert.NotEqual(original, File.ReadAllBytes(cvp));
        FileEncryptor.Unpack(cvp, Path.Combine(folder, "back.fbx"));
        Assert.Equal(original, File.ReadAllBytes(Path.Combine(folder, "back.fbx")));
    }

    [Fact]
    public void OddLengthFileCannotBePackedAndWritesNothing()
    {
        string folder = TestData.Folder();
        File.WriteAllBytes(Path.Combine(folder, "odd.fbx"), new byte[999]);
        Assert.Throws<OddByteArrayLengthException>(() => FileEncryptor.Pack(Path.Combine(folder, "odd.fbx")));
        // The folder still holds only odd.fbx: no .cvp and no subfolder were created.
        Assert.Single(Directory.GetFileSystemEntries(folder));
    }
}
