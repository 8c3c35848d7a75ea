// Stand-in for the data library of the third-party Unity importer package: the scene the importer program writes.
using ProtoBuf;
using System.Collections.Generic;

namespace DataLib
{
    [ProtoContract]
    public class GameScene
    {
        [ProtoMember(1)] public string filepath;
        [ProtoMember(2)] public Model rootNode;
    }

    // The lists the viewer walks without a null check start empty, as protobuf-net skips empty lists.
    [ProtoContract]
    public class Model
    {
        [ProtoMember(1)] public string name;
        [ProtoMember(2)] public Matrix transformMatrix;
        [ProtoMember(3)] public List<Geometry> geometry = new List<Geometry>();
        [ProtoMember(4)] public List<Model> children = new List<Model>();
    }

    [ProtoContract]
    public class Geometry
    {
        [ProtoMember(1)] public List<Vec3> vertices;
        [ProtoMember(2)] public List<Vec3> normals;
        [ProtoMember(3)] public int uvCount;
        [ProtoMember(4)] public List<Vec2> uv = new List<Vec2>();
        [ProtoMember(5)] public List<Vec2> uv2 = new List<Vec2>();
        [ProtoMember(6)] public List<Vec2> uv3 = new List<Vec2>();
        [ProtoMember(7, IsPacked = true)] public int[] triangles;
    }

    [ProtoContract]
    public class Vec3
    {
        [ProtoMember(1)] public float X;
        [ProtoMember(2)] public float Y;
        [ProtoMember(3)] public float Z;

        public static explicit operator UnityEngine.Vector3(Vec3 v) => new UnityEngine.Vector3(v.X, v.Y, v.Z);
    }

    [ProtoContract]
    public class Vec2
    {
        [ProtoMember(1)] public float X;
        [ProtoMember(2)] public float Y;

        public static explicit operator UnityEngine.Vector2(Vec2 v) => new UnityEngine.Vector2(v.X, v.Y);
    }

    // Row-major, as the importer gets it; no initialiser, as protobuf-net would append to it.
    [ProtoContract]
    public class Matrix
    {
        [ProtoMember(1)] public float[] M;

        public static explicit operator UnityEngine.Matrix4x4(Matrix m) => new UnityEngine.Matrix4x4
        {
            m00 = m.M[0], m01 = m.M[1], m02 = m.M[2], m03 = m.M[3],
            m10 = m.M[4], m11 = m.M[5], m12 = m.M[6], m13 = m.M[7],
            m20 = m.M[8], m21 = m.M[9], m22 = m.M[10], m23 = m.M[11],
            m30 = m.M[12], m31 = m.M[13], m32 = m.M[14], m33 = m.M[15]
        };
    }
}
