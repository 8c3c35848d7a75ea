// Stand-in for the Unity engine's post-processing package: a profile that holds effect settings
// and their parameters. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
        /// <summary>
        /// Here enabled starts with overrideState false; the package's effects start with enabled
        /// overridden (overrideState true, value false).
        /// </summary>
        public ParameterOverride<bool> enabled = new ParameterOverride<bool>();
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            outSetting = GetSetting<T>();
            return outSetting != null;
        }

        public T GetSetting<T>() where T : PostProcessEffectSettings
        {
            return settings.OfType<T>().FirstOrDefault();
        }

        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            if (settings.Any(s => s.GetType() == effect.GetType()))
            {
                throw new InvalidOperationException("An effect can't be added twice in the same profile");
            }
            settings.Add(effect);
            return effect;
        }

        public void RemoveSettings<T>() where T : PostProcessEffectSettings
        {
            settings.RemoveAll(s => s is T);
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile = ScriptableObject.CreateInstance<PostProcessProfile>();
    }

    public enum KernelSize
    {
        Small,
        Medium,
        Large,
        VeryLarge,
    }

    public class AmbientOcclusion : PostProcessEffectSettings
    {
        public ParameterOverride<float> intensity = new ParameterOverride<float>();
        public ParameterOverride<float> thicknessModifier = new ParameterOverride<float>();
    }

    public class Bloom : PostProcessEffectSettings
    {
        /// <summary>
        /// All parameters in this stub start at zero, false or the first enum member, where the
        /// package gives many their own defaults, such as a Bloom threshold of 1 and a Vignette
        /// center of (0.5, 0.5).
        /// </summary>
        public ParameterOverride<float> intensity = new ParameterOverride<float>();
        public ParameterOverride<float> threshold = new ParameterOverride<float>();
        public ParameterOverride<float> softKnee = new ParameterOverride<float>();
        public ParameterOverride<float> clamp = new ParameterOverride<float>();
        public ParameterOverride<float> diffusion = new ParameterOverride<float>();
        public ParameterOverride<float> anamorphicRatio = new ParameterOverride<float>();
    }

    public class ChromaticAberration : PostProcessEffectSettings
    {
        public ParameterOverride<float> intensity = new ParameterOverride<float>();
    }

    public class DepthOfField : PostProcessEffectSettings
    {
        public ParameterOverride<float> focusDistance = new ParameterOverride<float>();
        public ParameterOverride<float> aperture = new ParameterOverride<float>();
        public ParameterOverride<float> focalLength = new ParameterOverride<float>();
        public ParameterOverride<KernelSize> kernelSize = new ParameterOverride<KernelSize>();
    }

    public class Grain : PostProcessEffectSettings
    {
        public ParameterOverride<bool> colored = new ParameterOverride<bool>();
        public ParameterOverride<float> intensity = new ParameterOverride<float>();
        public ParameterOverride<float> size = new ParameterOverride<float>();
        public ParameterOverride<float> lumContrib = new ParameterOverride<float>();
    }

    public class LensDistortion : PostProcessEffectSettings
    {
        public ParameterOverride<float> intensity = new ParameterOverride<float>();
        public ParameterOverride<float> intensityX = new ParameterOverride<float>();
        public ParameterOverride<float> intensityY = new ParameterOverride<float>();
        public ParameterOverride<float> centerX = new ParameterOverride<float>();
        public ParameterOverride<float> centerY = new ParameterOverride<float>();
        public ParameterOverride<float> scale = new ParameterOverride<float>();
    }

    public class Vignette : PostProcessEffectSettings
    {
        public ParameterOverride<Vector2> center = new ParameterOverride<Vector2>();
        public ParameterOverride<float> intensity = new ParameterOverride<float>();
        public ParameterOverride<float> smoothness = new ParameterOverride<float>();
        public ParameterOverride<float> roundness = new ParameterOverride<float>();
    }
}
