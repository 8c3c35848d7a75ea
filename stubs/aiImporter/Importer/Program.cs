// Stand-in for the importer program of the third-party Unity importer package: reads a model with Debian's assimp and writes it as a DataLib.GameScene.
using DataLib;
using ProtoBuf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;

string json = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
ProcessStartInfo psi = new ProcessStartInfo("assimp", ["export", args[1], json, "-fassjson", "-tri", "-gsn"])
{
    RedirectStandardOutput = true,
    RedirectStandardError = true
};
Process process = Process.Start(psi);
// Both pipes are drained at once so that neither can fill and stall assimp.
Task<string> error = process.StandardError.ReadToEndAsync();
string output = process.StandardOutput.ReadToEnd();
process.WaitForExit();
byte[] bytes = File.Exists(json) ? File.ReadAllBytes(json) : null;
File.Delete(json);
if (process.ExitCode != 0 || bytes == null)
{
    // assimp reports its errors on stdout among progress lines; the viewer needs only the reason.
    Console.Error.WriteLine(string.Join("\n", output.Split('\n').Where(l => l.StartsWith("ERROR")).Append(error.Result.Trim())).Trim());
    return 1;
}

JsonElement root = JsonDocument.Parse(bytes).RootElement;
List<Geometry> meshes = root.GetProperty("meshes").EnumerateArray().Select(ToGeometry).ToList();
GameScene scene = new GameScene { filepath = Path.GetFullPath(args[1]), rootNode = ToModel(root.GetProperty("rootnode")) };
using (FileStream file = File.Create(args[0]))
{
    Serializer.Serialize(file, scene);
}
return 0;

Model ToModel(JsonElement node)
{
    Model model = new Model
    {
        name = node.GetProperty("name").GetString(),
        transformMatrix = new Matrix { M = node.GetProperty("transformation").EnumerateArray().Select(f => f.GetSingle()).ToArray() }
    };
    if (node.TryGetProperty("meshes", out JsonElement indices))
    {
        model.geometry = indices.EnumerateArray().Select(i => meshes[i.GetInt32()]).ToList();
    }
    if (node.TryGetProperty("children", out JsonElement children))
    {
        model.children = children.EnumerateArray().Select(ToModel).ToList();
    }
    return model;
}

Geometry ToGeometry(JsonElement mesh)
{
    Geometry geometry = new Geometry
    {
        vertices = ToVec3s(mesh, "vertices"),
        normals = ToVec3s(mesh, "normals"),
        // Lines and points that -tri leaves alone have no place in a triangle list.
        triangles = mesh.GetProperty("faces").EnumerateArray().Where(f => f.GetArrayLength() == 3).SelectMany(f => f.EnumerateArray().Select(i => i.GetInt32())).ToArray()
    };
    if (mesh.TryGetProperty("texturecoords", out JsonElement channels))
    {
        List<Vec2>[] uvs = [geometry.uv, geometry.uv2, geometry.uv3];
        geometry.uvCount = channels.GetArrayLength();
        for (int c = 0; c < Math.Min(3, geometry.uvCount); c++)
        {
            // A channel holds 2 or 3 components per vertex; only u and v are kept.
            int size = mesh.GetProperty("numuvcomponents")[c].GetInt32();
            uvs[c].AddRange(channels[c].EnumerateArray().Chunk(size).Select(t => new Vec2 { X = t[0].GetSingle(), Y = t[1].GetSingle() }));
        }
    }
    return geometry;
}

List<Vec3> ToVec3s(JsonElement mesh, string name)
{
    return mesh.TryGetProperty(name, out JsonElement flat) ? flat.EnumerateArray().Chunk(3).Select(t => new Vec3 { X = t[0].GetSingle(), Y = t[1].GetSingle(), Z = t[2].GetSingle() }).ToList() : null;
}
