/*
 * Serializable data classes that hold one scene setup: floor visibility, light rotation, camera
 * pose and settings for seven post-processing effects. ScenePreset groups one instance of each
 * nested class, and each effect class pairs an Enabled flag with its own numeric parameters, so a
 * whole setup can be stored or restored as one object.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;

[Serializable]
public class ScenePreset
{
    public bool FloorVisible;
    public float LightRotation;
    /// <summary>
    /// Nested presets are class references, so a ScenePreset built with new leaves them null until
    /// they are assigned.
    /// </summary>
    public CameraTransformPreset CameraTransform;
    public AmbientOcclusionPreset AmbientOcclusion;
    public BloomPreset Bloom;
    public ChromaticAberrationPreset ChromaticAberration;
    public DepthOfFieldPreset DepthOfField;
    public GrainPreset Grain;
    public LensDistortionPreset LensDistortion;
    public VignettePreset Vignette;
}

[Serializable]
public class CameraTransformPreset
{
    public Vector3 CameraPosition;
    /// <summary>
    /// The camera rotation is kept as a quaternion rather than as Euler angles.
    /// </summary>
    public Quaternion CameraRotation;
}

[Serializable]
public class AmbientOcclusionPreset
{
    public bool Enabled;
    public float Intensity;
    public float Thickness;
}

[Serializable]
public class BloomPreset
{
    public bool Enabled;
    public float Intensity;
    public float Threshold;
    public float SoftKnee;
    public float Clamp;
    public float Diffusion;
    public float AnamorphicRatio;
}

[Serializable]
public class ChromaticAberrationPreset
{
    public bool Enabled;
    public float Intensity;
}

[Serializable]
public class DepthOfFieldPreset
{
    public bool Enabled;
    public float FocusDistance;
    public float Aperture;
    public float FocalLength;
    /// <summary>
    /// This is the only integer among the effect settings.
    /// </summary>
    public int MaxBlurSize;
}

[Serializable]
public class GrainPreset
{
    public bool Enabled;
    public bool ColoredGrain;
    public float Intensity;
    public float Size;
    public float LuminanceContribution;
}

[Serializable]
public class LensDistortionPreset
{
    public bool Enabled;
    public float Intensity;
    public float XMultiplier;
    public float YMultiplier;
    public float CenterX;
    public float CenterY;
    public float Scale;
}

[Serializable]
public class VignettePreset
{
    public bool Enabled;
    public float CenterX;
    public float CenterY;
    public float Intensity;
    public float Smoothness;
    public float Roundness;
}
