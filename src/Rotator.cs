/*
 * Spins its game object each frame by fixed per-axis angles while IsActive is set.
 */
using UnityEngine;

public class Rotator : TNMonoBehaviour {
    public bool IsActive = true;
    public float XRotation;
    public float YRotation;
    public float ZRotation;
    // Update is called once per frame
    void Update () {
        if (IsActive)
        {
            // Angles are added every frame rather than scaled by time, so the spin speed follows
            // the frame rate.
            gameObject.transform.Rotate(XRotation, YRotation, ZRotation);
        }
	}
}
