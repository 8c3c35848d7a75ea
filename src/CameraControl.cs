using UnityEngine;

/// <summary>
/// Steers the camera it sits on. Fixed orbits around a pivot with a drag, pans with Shift and a
/// drag; Freeform moves with the arrow keys. The wheel zooms along the view in both.
/// </summary>
public class CameraControl : MonoBehaviour
{
    public bool IsActive = true;
    public CameraControlType CameraControlType;
    public float OrbitSpeed = 5f;
    public float PanSpeed = 0.2f;
    public float ZoomSpeed = 10f;
    public float MoveSpeed = 0.1f;

    // Meshes load at the origin, so that is where orbiting starts.
    private Vector3 Pivot = Vector3.zero;

    private void Update()
    {
        if (!IsActive)
        {
            return;
        }

        Transform t = gameObject.transform;
        t.position += t.forward * Input.GetAxis("Mouse ScrollWheel") * ZoomSpeed;

        if (CameraControlType == CameraControlType.Fixed)
        {
            if (Input.GetMouseButton(0))
            {
                float x = Input.GetAxis("Mouse X");
                float y = Input.GetAxis("Mouse Y");
                if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
                {
                    // The pivot moves with the camera, so later orbits circle the new centre.
                    Vector3 offset = (t.right * -x + t.up * -y) * PanSpeed;
                    t.position += offset;
                    Pivot += offset;
                }
                else
                {
                    t.RotateAround(Pivot, Vector3.up, x * OrbitSpeed);
                    t.RotateAround(Pivot, t.right, -y * OrbitSpeed);
                }
            }
        }
        else
        {
            Vector3 move = Vector3.zero;
            if (Input.GetKey(KeyCode.UpArrow)) move += t.forward;
            if (Input.GetKey(KeyCode.DownArrow)) move -= t.forward;
            if (Input.GetKey(KeyCode.RightArrow)) move += t.right;
            if (Input.GetKey(KeyCode.LeftArrow)) move -= t.right;
            t.position += move * MoveSpeed;
        }
    }
}
