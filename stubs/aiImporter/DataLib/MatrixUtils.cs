// Stand-in for the data library of the third-party Unity importer package: puts a node's matrix on its transform.
using UnityEngine;

public static class MatrixUtils
{
    public static void SetTransformMatrix(Transform transform, Matrix4x4 m)
    {
        transform.localPosition = new Vector3(m.m03, m.m13, m.m23);
        // Z and Y columns give the facing and the up direction.
        transform.localRotation = Quaternion.LookRotation(new Vector3(m.m02, m.m12, m.m22), new Vector3(m.m01, m.m11, m.m21));
        transform.localScale = new Vector3(new Vector3(m.m00, m.m10, m.m20).magnitude, new Vector3(m.m01, m.m11, m.m21).magnitude, new Vector3(m.m02, m.m12, m.m22).magnitude);
    }
}
