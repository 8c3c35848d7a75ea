/*
 * Lets the user turn post-processing effects (ambient occlusion, bloom, chromatic aberration,
 * depth of field, grain, lens distortion and vignette) on and off, tune them on the shared
 * PostProcessVolume profile, and save or load those settings with the camera pose as JSON preset
 * files. Start wires every toggle and slider to a handler, and each slider stays disabled until
 * its effect's toggle is used. The toggle handler adds the effect to the profile or flips its
 * enabled state, and each slider handler then edits one parameter. Every change goes through
 * ReplaceSettings, which swaps the effect entry in the profile. Loading a preset drives the same
 * toggles and sliders, so their handlers apply the values.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Rendering.PostProcessing;

public class PostProcessingMaster : TNMonoBehaviour
{
    /// <summary>
    /// Translucent black tints for each effect's panel: alpha 0.2 when the effect is off and 0.4
    /// when it is on. GetPanelColor chooses between them.
    /// </summary>
    Color DisabledColor = new Color(0, 0, 0, 0.2f);
    Color EnabledColor = new Color(0, 0, 0, 0.4f);
    /// <summary>
    /// The volume whose profile every handler reads and rewrites. All effect changes go through its
    /// profile, so it must be assigned before any toggle or slider handler runs.
    /// </summary>
    public PostProcessVolume Volume;

    /// <summary>
    /// Cache for the CameraObject property. It stays null until the first read.
    /// </summary>
    private GameObject _cameraObject;
    /// <summary>
    /// Looks up the object named "Main Camera" on first use and reuses it afterwards. Unity's ==
    /// treats a destroyed object as null, so a destroyed camera causes a fresh lookup.
    /// GameObject.Find only returns active objects, so this can still be null. SavePresetFile reads
    /// it to record the camera pose.
    /// </summary>
    public GameObject CameraObject
    {
        get
        {
            if (_cameraObject == null)
            {
                _cameraObject = GameObject.Find("Main Camera");
            }

            return _cameraObject;
        }
    }

    /// <summary>
    /// Each effect has its own group of fields: a panel Image tinted by GetPanelColor, an on/off
    /// Toggle, and pairs of Slider plus TMP_Text, where the text shows the slider value rounded to
    /// two decimals.
    /// </summary>
    public Image AmbientOcclusionPanel;
    public Toggle AmbientOcclusionToggle;
    public Slider AmbientOcclusionIntensitySlider;
    public TMPro.TMP_Text AmbientOcclusionIntensityValue;
    public Slider AmbientOcclusionThicknessSlider;
    public TMPro.TMP_Text AmbientOcclusionThicknessValue;

    public Image BloomPanel;
    public Toggle BloomToggle;
    public Slider BloomIntensitySlider;
    public TMPro.TMP_Text BloomIntensityValue;
    public Slider BloomThresholdSlider;
    public TMPro.TMP_Text BloomThresholdValue;
    public Slider BloomSoftKneeSlider;
    public TMPro.TMP_Text BloomSoftKneeValue;
    public Slider BloomClampSlider;
    public TMPro.TMP_Text BloomClampValue;
    public Slider BloomDiffusionSlider;
    public TMPro.TMP_Text BloomDiffusionValue;
    public Slider BloomAnamorphicRatioSlider;
    public TMPro.TMP_Text BloomAnamorphicRatioValue;

    public Image ChromaticAberrationPanel;
    public Toggle ChromaticAberrationToggle;
    public Slider ChromAbIntensitySlider;
    public TMPro.TMP_Text ChromAbIntensityValue;

    public Image DepthOfFieldPanel;
    public Toggle DepthOfFieldToggle;
    public Slider DOFFocusDistanceSlider;
    public TMPro.TMP_Text DOFFocusDistanceValue;
    public Slider DOFApertureSlider;
    public TMPro.TMP_Text DOFApertureValue;
    public Slider DOFFocalLengthSlider;
    public TMPro.TMP_Text DOFFocalLengthValue;
    public Slider DOFMaxBlurSizeSlider;
    public TMPro.TMP_Text DOFMaxBlurSizeValue;

    public Image GrainPanel;
    public Toggle GrainToggle;
    public Toggle GrainColoredToggle;
    public Slider GrainIntensitySlider;
    public TMPro.TMP_Text GrainIntensityValue;
    public Slider GrainSizeSlider;
    public TMPro.TMP_Text GrainSizeValue;
    public Slider GrainLuminanceContributionSlider;
    public TMPro.TMP_Text GrainLuminanceContributionValue;

    public Image LensDistortionPanel;
    public Toggle LensDistortionToggle;
    public Slider LensDistortionIntensitySlider;
    public TMPro.TMP_Text LensDistortionIntensityValue;
    public Slider LensDistortionXMultiplierSlider;
    public TMPro.TMP_Text LensDistortionXMultiplierValue;
    public Slider LensDistortionYMultiplierSlider;
    public TMPro.TMP_Text LensDistortionYMultiplierValue;
    public Slider LensDistortionCenterXSlider;
    public TMPro.TMP_Text LensDistortionCenterXValue;
    public Slider LensDistortionCenterYSlider;
    public TMPro.TMP_Text LensDistortionCenterYValue;
    public Slider LensDistortionScaleSlider;
    public TMPro.TMP_Text LensDistortionScaleValue;

    public Image VignettePanel;
    public Toggle VignetteToggle;
    public Slider VignetteCenterXSlider;
    public TMPro.TMP_Text VignetteCenterXValue;
    public Slider VignetteCenterYSlider;
    public TMPro.TMP_Text VignetteCenterYValue;
    public Slider VignetteIntensitySlider;
    public TMPro.TMP_Text VignetteIntensityValue;
    public Slider VignetteSmoothnessSlider;
    public TMPro.TMP_Text VignetteSmoothnessValue;
    public Slider VignetteRoundnessSlider;
    public TMPro.TMP_Text VignetteRoundnessValue;

    /// <summary>
    /// Unity calls this once before the first frame. Each Initialize call registers the listeners
    /// for one effect, and the effects do not depend on each other, so their order does not matter.
    /// </summary>
    void Start()
    {
        InitializeAmbientOcclusion();
        InitializeBloom();
        InitializeChromaticAberration();
        InitializeDepthOfField();
        InitializeGrain();
        InitializeLensDistortion();
        InitializeVignette();
    }

    /// <summary>
    /// Registers the ambient occlusion toggle and slider handlers and prepares their UI. Each block
    /// runs only when its control is assigned. The listener lambdas ignore the value Unity passes
    /// in, and the handlers read the slider or toggle again.
    /// </summary>
    private void InitializeAmbientOcclusion()
    {
        if (AmbientOcclusionToggle != null)
        {
            AmbientOcclusionToggle.onValueChanged.AddListener(a => ToggleAmbientOcclusion());
        }

        if (AmbientOcclusionIntensitySlider != null)
        {
            // The slider starts disabled so it can't be moved before ToggleAmbientOcclusion has
            // put an AmbientOcclusion entry in the profile. The change handler fetches that entry
            // and depends on it being there.
            AmbientOcclusionIntensitySlider.enabled = false;
            AmbientOcclusionIntensitySlider.onValueChanged.AddListener(a => OnAmbientOcclusionIntensityChange());
            // Seeds the label with the slider's starting value rounded to two decimals, so 0.456
            // shows as 0.46.
            AmbientOcclusionIntensityValue.text = Math.Round(AmbientOcclusionIntensitySlider.value, 2).ToString();
        }

        if (AmbientOcclusionThicknessSlider != null)
        {
            AmbientOcclusionThicknessSlider.enabled = false;
            AmbientOcclusionThicknessSlider.onValueChanged.AddListener(a => OnAmbientOcclusionThicknessChange());
            AmbientOcclusionThicknessValue.text = Math.Round(AmbientOcclusionThicknessSlider.value, 2).ToString();
        }
    }

    /// <summary>
    /// Runs whenever the ambient occlusion toggle changes. If the profile already holds the effect,
    /// only its enabled and active flags and the UI follow the toggle, and the parameter values
    /// stay as they are. Otherwise a new effect is created and switched on whatever the toggle
    /// state is.
    /// </summary>
    private void ToggleAmbientOcclusion()
    {
        AmbientOcclusion ao;
        
        if (this.Volume.profile.TryGetSettings(out ao))
        {
            // Both the serialized enabled parameter and the settings object's active flag are set,
            // so the effect's on/off state depends on the toggle alone.
            ao.enabled.value = AmbientOcclusionToggle.isOn;
            ao.active = AmbientOcclusionToggle.isOn;
            
            // The sliders and the panel tint follow the effect's active state, so the sliders can
            // only be dragged while the effect is on.
            AmbientOcclusionIntensitySlider.enabled = ao.active;
            AmbientOcclusionThicknessSlider.enabled = ao.active;
            AmbientOcclusionPanel.color = GetPanelColor(ao.active);
            // Re-adds the same instance through ReplaceSettings. This keeps exactly one
            // AmbientOcclusion entry in the profile.
            ReplaceSettings(ao);
        }
        else
        {
            // First use: no AmbientOcclusion entry exists yet. A fresh instance is built, seeded
            // from the sliders' current rounded values and added to the profile.
            ao = ScriptableObject.CreateInstance<AmbientOcclusion>();
            ao.enabled.value = true;
            ao.active = true;
            
            AmbientOcclusionIntensitySlider.enabled = true;
            // overrideState must be true, or the volume ignores the value set on the next line and
            // uses the effect's default.
            ao.intensity.overrideState = true;
            ao.intensity.value = (float)Math.Round(AmbientOcclusionIntensitySlider.value, 2);

            AmbientOcclusionThicknessSlider.enabled = true;
            ao.thicknessModifier.overrideState = true;
            ao.thicknessModifier.value = (float)Math.Round(AmbientOcclusionThicknessSlider.value, 2);

            AmbientOcclusionPanel.color = GetPanelColor(true);
            ReplaceSettings(ao);
        }
    }

    /// <summary>
    /// Copies the intensity slider, rounded to two decimals, into the profile's AmbientOcclusion
    /// entry and refreshes the label. It relies on that entry already existing, which
    /// ToggleAmbientOcclusion guarantees before it enables this slider.
    /// </summary>
    private void OnAmbientOcclusionIntensityChange()
    {
        // GetSetting returns the instance stored in the profile, so the assignments below change
        // the live effect directly. ReplaceSettings then removes it and adds it back.
        var ao = this.Volume.profile.GetSetting<AmbientOcclusion>();
        ao.intensity.overrideState = true;
        ao.intensity.value = (float)Math.Round(AmbientOcclusionIntensitySlider.value, 2);
        ReplaceSettings(ao);
        
        // The label gets the same rounded number that was applied. For example, a slider at 1.237
        // gives intensity 1.24 and the text "1.24".
        AmbientOcclusionIntensityValue.text = Math.Round(AmbientOcclusionIntensitySlider.value, 2).ToString();
    }

    /// <summary>
    /// Same as the intensity handler, but for the thickness modifier, and it shares that handler's
    /// need for the effect to exist already.
    /// </summary>
    private void OnAmbientOcclusionThicknessChange()
    {
        var ao = this.Volume.profile.GetSetting<AmbientOcclusion>();
        ao.thicknessModifier.overrideState = true;
        ao.thicknessModifier.value = (float)Math.Round(AmbientOcclusionThicknessSlider.value, 2);
        ReplaceSettings(ao);
        AmbientOcclusionThicknessValue.text = Math.Round(AmbientOcclusionThicknessSlider.value, 2).ToString();
    }

    /// <summary>
    /// Wires the bloom toggle and its six sliders. Each slider is disabled until ToggleBloom
    /// enables it, has its label seeded, and forwards changes to a handler that edits one bloom
    /// parameter.
    /// </summary>
    private void InitializeBloom()
    {
        if (BloomToggle != null)
        {
            BloomToggle.onValueChanged.AddListener(a => ToggleBloom());
        }
        
        if (BloomIntensitySlider != null)
        {
            BloomIntensitySlider.enabled = false;
            BloomIntensityValue.text = Math.Round(BloomIntensitySlider.value, 2).ToString();
            BloomIntensitySlider.onValueChanged.AddListener(a => OnBloomIntensityChange());
        }
        
        if (BloomThresholdSlider != null)
        {
            BloomThresholdSlider.enabled = false;
            BloomThresholdValue.text = Math.Round(BloomThresholdSlider.value, 2).ToString();
            BloomThresholdSlider.onValueChanged.AddListener(a => OnBloomThresholdChange());
        }
        
        if (BloomSoftKneeSlider != null)
        {
            BloomSoftKneeSlider.enabled = false;
            BloomSoftKneeValue.text = Math.Round(BloomSoftKneeSlider.value, 2).ToString();
            BloomSoftKneeSlider.onValueChanged.AddListener(a => OnBloomSoftKneeChange());
        }
        
        if (BloomClampSlider != null)
        {
            BloomClampSlider.enabled = false;
            BloomClampValue.text = BloomClampSlider.value.ToString();
            BloomClampSlider.onValueChanged.AddListener(a => OnBloomClampChange());
        }
        
        if (BloomDiffusionSlider != null)
        {
            BloomDiffusionSlider.enabled = false;
            BloomDiffusionValue.text = Math.Round(BloomDiffusionSlider.value, 2).ToString();
            BloomDiffusionSlider.onValueChanged.AddListener(a => OnBloomDiffusionChange());
        }
        
        if (BloomAnamorphicRatioSlider != null)
        {
            BloomAnamorphicRatioSlider.enabled = false;
            BloomAnamorphicRatioValue.text = Math.Round(BloomAnamorphicRatioSlider.value, 2).ToString();
            BloomAnamorphicRatioSlider.onValueChanged.AddListener(a => OnBloomAnamorphicRatioChange());
        }
    }
    
    /// <summary>
    /// Bloom version of the toggle flow. An existing Bloom entry only has its on/off state, its six
    /// sliders and its panel tint switched to follow the toggle. Without an entry, a new one is
    /// created and every overridden parameter is seeded from its slider.
    /// </summary>
    private void ToggleBloom()
    {
        Bloom bloom;
        
        if (this.Volume.profile.TryGetSettings(out bloom))
        {
            bloom.enabled.value = BloomToggle.isOn;
            bloom.active = BloomToggle.isOn;

            BloomIntensitySlider.enabled = bloom.active;
            BloomThresholdSlider.enabled = bloom.active;
            BloomSoftKneeSlider.enabled = bloom.active;
            BloomClampSlider.enabled = bloom.active;
            BloomDiffusionSlider.enabled = bloom.active;
            BloomAnamorphicRatioSlider.enabled = bloom.active;
            BloomPanel.color = GetPanelColor(bloom.active);
            
            ReplaceSettings(bloom);
        }
        else
        {
            // Intensity, threshold, soft knee, clamp, diffusion and anamorphic ratio are each
            // marked overridden and given the slider value rounded to two decimals, so the new
            // effect matches what the sliders show.
            bloom = ScriptableObject.CreateInstance<Bloom>();
            bloom.enabled.value = true;
            bloom.active = true;
            
            BloomIntensitySlider.enabled = true;
            bloom.intensity.overrideState = true;
            bloom.intensity.value = (float)Math.Round(BloomIntensitySlider.value, 2);
            BloomThresholdSlider.enabled = true;
            bloom.threshold.overrideState = true;
            bloom.threshold.value = (float)Math.Round(BloomThresholdSlider.value, 2);
            BloomSoftKneeSlider.enabled = true;
            bloom.softKnee.overrideState = true;
            bloom.softKnee.value = (float)Math.Round(BloomSoftKneeSlider.value, 2);
            BloomClampSlider.enabled = true;
            bloom.clamp.overrideState = true;
            bloom.clamp.value = (float)Math.Round(BloomClampSlider.value, 2);
            BloomDiffusionSlider.enabled = true;
            bloom.diffusion.overrideState = true;
            bloom.diffusion.value = (float)Math.Round(BloomDiffusionSlider.value, 2);
            BloomAnamorphicRatioSlider.enabled = true;
            bloom.anamorphicRatio.overrideState = true;
            bloom.anamorphicRatio.value = (float)Math.Round(BloomAnamorphicRatioSlider.value, 2);
            
            BloomPanel.color = GetPanelColor(true);
            ReplaceSettings(bloom);
        }
    }
    
    /// <summary>
    /// Each bloom handler below follows the same steps: fetch the profile's Bloom entry, override
    /// one parameter with the rounded slider value, swap the entry back in through ReplaceSettings,
    /// then update that slider's label. All of them need the Bloom entry that ToggleBloom creates.
    /// </summary>
    private void OnBloomIntensityChange()
    {
        var bloom = this.Volume.profile.GetSetting<Bloom>();
        bloom.intensity.overrideState = true;
        bloom.intensity.value = (float)Math.Round(BloomIntensitySlider.value, 2);
        ReplaceSettings(bloom);
        BloomIntensityValue.text = Math.Round(BloomIntensitySlider.value, 2).ToString();
    }
    
    private void OnBloomThresholdChange()
    {
        var bloom = this.Volume.profile.GetSetting<Bloom>();
        bloom.threshold.overrideState = true;
        bloom.threshold.value = (float)Math.Round(BloomThresholdSlider.value, 2);
        ReplaceSettings(bloom);
        BloomThresholdValue.text = Math.Round(BloomThresholdSlider.value, 2).ToString();
    }
    
    private void OnBloomSoftKneeChange()
    {
        var bloom = this.Volume.profile.GetSetting<Bloom>();
        bloom.softKnee.overrideState = true;
        bloom.softKnee.value = (float)Math.Round(BloomSoftKneeSlider.value, 2);
        ReplaceSettings(bloom);
        BloomSoftKneeValue.text = Math.Round(BloomSoftKneeSlider.value, 2).ToString();
    }
    
    private void OnBloomClampChange()
    {
        var bloom = this.Volume.profile.GetSetting<Bloom>();
        bloom.clamp.overrideState = true;
        bloom.clamp.value = (float)Math.Round(BloomClampSlider.value, 2);
        ReplaceSettings(bloom);
        BloomClampValue.text = Math.Round(BloomClampSlider.value, 2).ToString();
    }
    
    private void OnBloomDiffusionChange()
    {
        var bloom = this.Volume.profile.GetSetting<Bloom>();
        bloom.diffusion.overrideState = true;
        bloom.diffusion.value = (float)Math.Round(BloomDiffusionSlider.value, 2);
        ReplaceSettings(bloom);
        BloomDiffusionValue.text = Math.Round(BloomDiffusionSlider.value, 2).ToString();
    }
    
    private void OnBloomAnamorphicRatioChange()
    {
        var bloom = this.Volume.profile.GetSetting<Bloom>();
        bloom.anamorphicRatio.overrideState = true;
        bloom.anamorphicRatio.value = (float)Math.Round(BloomAnamorphicRatioSlider.value, 2);
        ReplaceSettings(bloom);
        BloomAnamorphicRatioValue.text = Math.Round(BloomAnamorphicRatioSlider.value, 2).ToString();
    }
    
    /// <summary>
    /// Sets up the single chromatic aberration intensity slider the same way as the other effects:
    /// disabled, wired to its handler, and labelled with the rounded starting value.
    /// </summary>
    private void InitializeChromaticAberration()
    {
        if (ChromaticAberrationToggle != null)
        {
            ChromaticAberrationToggle.onValueChanged.AddListener(a => ToggleChromaticAberration());
        }

        if (ChromAbIntensitySlider != null)
        {
            ChromAbIntensitySlider.enabled = false;
            ChromAbIntensitySlider.onValueChanged.AddListener(a => OnChromaticAberrationIntensityChange());
            ChromAbIntensityValue.text = Math.Round(ChromAbIntensitySlider.value, 2).ToString();
        }
    }

    /// <summary>
    /// Toggle flow for chromatic aberration. With an existing entry it switches on/off state,
    /// slider and tint. Otherwise it creates the effect switched on, with intensity taken from the
    /// slider.
    /// </summary>
    private void ToggleChromaticAberration()
    {
        ChromaticAberration chromaticAberration;
        
        if (this.Volume.profile.TryGetSettings(out chromaticAberration))
        {
            chromaticAberration.enabled.value = ChromaticAberrationToggle.isOn;
            chromaticAberration.active = ChromaticAberrationToggle.isOn;
            
            ChromAbIntensitySlider.enabled = chromaticAberration.active;
            ChromaticAberrationPanel.color = GetPanelColor(chromaticAberration.active);
            ReplaceSettings(chromaticAberration);
        }
        else
        {
            chromaticAberration = ScriptableObject.CreateInstance<ChromaticAberration>();
            chromaticAberration.enabled.value = true;
            chromaticAberration.active = true;
            
            ChromAbIntensitySlider.enabled = true;
            chromaticAberration.intensity.overrideState = true;
            chromaticAberration.intensity.value = (float)Math.Round(ChromAbIntensitySlider.value, 2);
            
            ChromaticAberrationPanel.color = GetPanelColor(true);
            ReplaceSettings(chromaticAberration);
        }
    }

    /// <summary>
    /// Pushes the rounded intensity into the existing ChromaticAberration entry and mirrors it on
    /// the label.
    /// </summary>
    private void OnChromaticAberrationIntensityChange()
    {
        var ChromAb = this.Volume.profile.GetSetting<ChromaticAberration>();
        ChromAb.intensity.overrideState = true;
        ChromAb.intensity.value = (float)Math.Round(ChromAbIntensitySlider.value, 2);
        ReplaceSettings(ChromAb);
        ChromAbIntensityValue.text = Math.Round(ChromAbIntensitySlider.value, 2).ToString();
    }
    
    /// <summary>
    /// Wires the depth-of-field toggle and its four sliders. The max blur size slider selects a
    /// kernel size by index and does not set a continuous value, so its label is seeded here with a
    /// number and only turns into a size name once OnDofMaxBlurSizeChange runs.
    /// </summary>
    private void InitializeDepthOfField()
    {
        if (DepthOfFieldToggle != null)
        {
            DepthOfFieldToggle.onValueChanged.AddListener(a => ToggleDepthOfField());
        }
        
        if (DOFFocusDistanceSlider != null)
        {
            DOFFocusDistanceSlider.enabled = false;
            DOFFocusDistanceSlider.onValueChanged.AddListener(a => OnDofFocusDistanceChange());
            DOFFocusDistanceValue.text = Math.Round(DOFFocusDistanceSlider.value, 2).ToString();
        }
        
        if (DOFApertureSlider != null)
        {
            DOFApertureSlider.enabled = false;
            DOFApertureSlider.onValueChanged.AddListener(a => OnDofApertureChange());
            DOFApertureValue.text = Math.Round(DOFApertureSlider.value, 2).ToString();
        }
        
        if (DOFFocalLengthSlider != null)
        {
            DOFFocalLengthSlider.enabled = false;
            DOFFocalLengthSlider.onValueChanged.AddListener(a => OnDofFocalLengthChange());
            DOFFocalLengthValue.text = Math.Round(DOFFocalLengthSlider.value, 2).ToString();
        }
        
        if (DOFMaxBlurSizeSlider != null)
        {
            DOFMaxBlurSizeSlider.enabled = false;
            DOFMaxBlurSizeSlider.onValueChanged.AddListener(a => OnDofMaxBlurSizeChange());
            DOFMaxBlurSizeValue.text = Math.Round(DOFMaxBlurSizeSlider.value, 2).ToString();
        }
    }
    
    /// <summary>
    /// Same pattern as ToggleAmbientOcclusion for depth of field.
    /// </summary>
    private void ToggleDepthOfField()
    {
        DepthOfField dof;
        // An existing DepthOfField entry keeps its parameters and only follows the toggle. The
        // else branch builds a new entry.
        if (this.Volume.profile.TryGetSettings(out dof))
        {
            dof.enabled.value = DepthOfFieldToggle.isOn;
            dof.active = DepthOfFieldToggle.isOn;

            DOFFocusDistanceSlider.enabled = dof.active;
            DOFApertureSlider.enabled = dof.active;
            DOFFocalLengthSlider.enabled = dof.active;
            DOFMaxBlurSizeSlider.enabled = dof.active;
            DepthOfFieldPanel.color = GetPanelColor(dof.active);
            ReplaceSettings(dof);
        }
        else
        {
            dof = ScriptableObject.CreateInstance<DepthOfField>();
            dof.enabled.value = true;
            dof.active = true;
            
            DOFFocusDistanceSlider.enabled = true;
            dof.focusDistance.overrideState = true;
            dof.focusDistance.value = (float)Math.Round(DOFFocusDistanceSlider.value, 2);
            
            DOFApertureSlider.enabled = true;
            dof.aperture.overrideState = true;
            dof.aperture.value = (float)Math.Round(DOFApertureSlider.value, 2);
            
            DOFFocalLengthSlider.enabled = true;
            dof.focalLength.overrideState = true;
            dof.focalLength.value = (float)Math.Round(DOFFocalLengthSlider.value, 2);
            
            DOFMaxBlurSizeSlider.enabled = true;
            // kernelSize is marked overridden here, but its value is left for
            // OnDofMaxBlurSizeChange to pick from the slider index.
            dof.kernelSize.overrideState = true;
            
            DepthOfFieldPanel.color = GetPanelColor(true);
            ReplaceSettings(dof);
            
            // This must come after ReplaceSettings: the handler gets the effect from the profile
            // with GetSetting, so it can only find the new instance once that instance has been
            // added. The handler also sets the blur size label to its size name.
            OnDofMaxBlurSizeChange();
        }
    }
    
    private void OnDofFocusDistanceChange()
    {
        var dof = this.Volume.profile.GetSetting<DepthOfField>();
        dof.focusDistance.overrideState = true;
        dof.focusDistance.value = (float)Math.Round(DOFFocusDistanceSlider.value, 2);
        ReplaceSettings(dof);
        DOFFocusDistanceValue.text = Math.Round(DOFFocusDistanceSlider.value, 2).ToString();
    }

    private void OnDofApertureChange()
    {
        var dof = this.Volume.profile.GetSetting<DepthOfField>();
        dof.aperture.overrideState = true;
        dof.aperture.value = (float)Math.Round(DOFApertureSlider.value, 2);
        ReplaceSettings(dof);
        DOFApertureValue.text = Math.Round(DOFApertureSlider.value, 2).ToString();
    }

    private void OnDofFocalLengthChange()
    {
        var dof = this.Volume.profile.GetSetting<DepthOfField>();
        dof.focalLength.overrideState = true;
        dof.focalLength.value = (float)Math.Round(DOFFocalLengthSlider.value, 2);
        ReplaceSettings(dof);
        DOFFocalLengthValue.text = Math.Round(DOFFocalLengthSlider.value, 2).ToString();
    }

    /// <summary>
    /// Turns the max blur size slider position into a KernelSize and a readable label, then writes
    /// the effect back to the profile.
    /// </summary>
    private void OnDofMaxBlurSizeChange()
    {
        var dof = this.Volume.profile.GetSetting<DepthOfField>();

        dof.kernelSize.overrideState = true;
        // The float slider value is truncated toward zero, so 2.7 becomes 2 and selects Large.
        // Only 0 to 3 match a case. Any other index leaves the kernel size and the label as they
        // were, while kernelSize stays overridden and the entry is still replaced.
        switch ((int)DOFMaxBlurSizeSlider.value)
        {
            case 0:
                dof.kernelSize.value = KernelSize.Small;
                DOFMaxBlurSizeValue.text = "Small";
                break;
            case 1:
                dof.kernelSize.value = KernelSize.Medium;
                DOFMaxBlurSizeValue.text = "Medium";
                break;
            case 2:
                dof.kernelSize.value = KernelSize.Large;
                DOFMaxBlurSizeValue.text = "Large";
                break;
            case 3:
                dof.kernelSize.value = KernelSize.VeryLarge;
                DOFMaxBlurSizeValue.text = "Very Large";
                break;
        }

        ReplaceSettings(dof);
    }

    /// <summary>
    /// Wires the grain toggles and sliders. Unlike the other effects, grain also has a second
    /// Toggle for colored grain, which is disabled along with the sliders until ToggleGrain turns
    /// the effect on.
    /// </summary>
    private void InitializeGrain()
    {
        if (GrainToggle != null)
        {
            GrainToggle.onValueChanged.AddListener(a => ToggleGrain());
        }
        
        if (GrainColoredToggle != null)
        {
            GrainColoredToggle.enabled = false;
            GrainColoredToggle.onValueChanged.AddListener(a => OnGrainColoredChange());
        }
        
        if (GrainIntensitySlider != null)
        {
            GrainIntensitySlider.enabled = false;
            GrainIntensitySlider.onValueChanged.AddListener(a => OnGrainIntensityChange());
            GrainIntensityValue.text = Math.Round(GrainIntensitySlider.value, 2).ToString();
        }
        
        if (GrainSizeSlider != null)
        {
            GrainSizeSlider.enabled = false;
            GrainSizeSlider.onValueChanged.AddListener(a => OnGrainSizeChange());
            GrainSizeValue.text = Math.Round(GrainSizeSlider.value, 2).ToString();
        }
        
        if (GrainLuminanceContributionSlider != null)
        {
            GrainLuminanceContributionSlider.enabled = false;
            GrainLuminanceContributionSlider.onValueChanged.AddListener(a => OnGrainLumninanceChange());
            GrainLuminanceContributionValue.text = Math.Round(GrainLuminanceContributionSlider.value, 2).ToString();
        }
    }

    /// <summary>
    /// Toggle flow for grain. It enables or disables the colored toggle and the three sliders
    /// together. On first use it seeds colored, intensity, size and luminance contribution from the
    /// current control values.
    /// </summary>
    private void ToggleGrain()
    {
        Grain grain;

        if (this.Volume.profile.TryGetSettings(out grain))
        {
            grain.enabled.value = GrainToggle.isOn;
            grain.active = GrainToggle.isOn;

            GrainColoredToggle.enabled = grain.active;
            GrainIntensitySlider.enabled = grain.active;
            GrainSizeSlider.enabled = grain.active;
            GrainLuminanceContributionSlider.enabled = grain.active;
            GrainPanel.color = GetPanelColor(grain.active);
            ReplaceSettings(grain);
        }
        else
        {
            grain = ScriptableObject.CreateInstance<Grain>();
            grain.enabled.value = true;
            grain.active = true;
            
            GrainColoredToggle.enabled = true;
            grain.colored.overrideState = true;
            // Colored grain is a bool, so it is copied from the toggle directly with no rounding.
            grain.colored.value = GrainColoredToggle.isOn;
            
            GrainIntensitySlider.enabled = true;
            grain.intensity.overrideState = true;
            grain.intensity.value = (float)Math.Round(GrainIntensitySlider.value, 2);
            
            GrainSizeSlider.enabled = true;
            grain.size.overrideState = true;
            grain.size.value = (float)Math.Round(GrainSizeSlider.value, 2);
            
            GrainLuminanceContributionSlider.enabled = true;
            grain.lumContrib.overrideState = true;
            grain.lumContrib.value = (float)Math.Round(GrainLuminanceContributionSlider.value, 2);
            
            GrainPanel.color = GetPanelColor(true);
            ReplaceSettings(grain);
        }
    }
    
    /// <summary>
    /// Mirrors the colored-grain toggle into the existing Grain entry. There is no label to update
    /// for this control.
    /// </summary>
    private void OnGrainColoredChange()
    {
        var grain = this.Volume.profile.GetSetting<Grain>();
        grain.colored.overrideState = true;
        grain.colored.value = GrainColoredToggle.isOn;
        ReplaceSettings(grain);
    }

    /// <summary>
    /// Grain intensity, size and luminance contribution handlers each override one Grain parameter
    /// with the two-decimal slider value, replace the entry and refresh their label.
    /// </summary>
    private void OnGrainIntensityChange()
    {
        var grain = this.Volume.profile.GetSetting<Grain>();
        grain.intensity.overrideState = true;
        grain.intensity.value = (float)Math.Round(GrainIntensitySlider.value, 2);
        ReplaceSettings(grain);
        GrainIntensityValue.text = Math.Round(GrainIntensitySlider.value, 2).ToString();
    }
    
    private void OnGrainSizeChange()
    {
        var grain = this.Volume.profile.GetSetting<Grain>();
        grain.size.overrideState = true;
        grain.size.value = (float)Math.Round(GrainSizeSlider.value, 2);
        ReplaceSettings(grain);
        GrainSizeValue.text = Math.Round(GrainSizeSlider.value, 2).ToString();
    }
    
    private void OnGrainLumninanceChange()
    {
        var grain = this.Volume.profile.GetSetting<Grain>();
        grain.lumContrib.overrideState = true;
        grain.lumContrib.value = (float)Math.Round(GrainLuminanceContributionSlider.value, 2);
        ReplaceSettings(grain);
        GrainLuminanceContributionValue.text = Math.Round(GrainLuminanceContributionSlider.value, 2).ToString();
    }

    /// <summary>
    /// Wires the lens distortion toggle and its six sliders. Each slider starts disabled, with a
    /// two-decimal label and a handler that edits one LensDistortion parameter.
    /// </summary>
    private void InitializeLensDistortion()
    {
        if (LensDistortionToggle != null)
        {
            LensDistortionToggle.onValueChanged.AddListener(a => ToggleLensDistortion());
        }

        if (LensDistortionIntensitySlider != null)
        {
            LensDistortionIntensitySlider.enabled = false;
            LensDistortionIntensitySlider.onValueChanged.AddListener(a => OnLensDistortionIntensityChange());
            LensDistortionIntensityValue.text = Math.Round(LensDistortionIntensitySlider.value, 2).ToString();
        }
        
        if (LensDistortionXMultiplierSlider != null)
        {
            LensDistortionXMultiplierSlider.enabled = false;
            LensDistortionXMultiplierSlider.onValueChanged.AddListener(a => OnLensDistortionXMultiplierChange());
            LensDistortionXMultiplierValue.text = Math.Round(LensDistortionXMultiplierSlider.value, 2).ToString();
        }
        
        if (LensDistortionYMultiplierSlider != null)
        {
            LensDistortionYMultiplierSlider.enabled = false;
            LensDistortionYMultiplierSlider.onValueChanged.AddListener(a => OnLensDistortionYMultiplierChange());
            LensDistortionYMultiplierValue.text = Math.Round(LensDistortionYMultiplierSlider.value, 2).ToString();
        }
        
        if (LensDistortionCenterXSlider != null)
        {
            LensDistortionCenterXSlider.enabled = false;
            LensDistortionCenterXSlider.onValueChanged.AddListener(a => OnLensDistortionCenterXChange());
            LensDistortionCenterXValue.text = Math.Round(LensDistortionCenterXSlider.value, 2).ToString();
        }
        
        if (LensDistortionCenterYSlider != null)
        {
            LensDistortionCenterYSlider.enabled = false;
            LensDistortionCenterYSlider.onValueChanged.AddListener(a => OnLensDistortionCenterYChange());
            LensDistortionCenterYValue.text = Math.Round(LensDistortionCenterYSlider.value, 2).ToString();
        }
        
        if (LensDistortionScaleSlider != null)
        {
            LensDistortionScaleSlider.enabled = false;
            LensDistortionScaleSlider.onValueChanged.AddListener(a => OnLensDistortionScaleChange());
            LensDistortionScaleValue.text = Math.Round(LensDistortionScaleSlider.value, 2).ToString();
        }
    }

    /// <summary>
    /// Toggle flow for lens distortion. With an existing entry the six sliders and the tint follow
    /// the toggle. On first use a new entry is seeded from all six sliders.
    /// </summary>
    private void ToggleLensDistortion()
    {
        LensDistortion lens;
        
        if (this.Volume.profile.TryGetSettings(out lens))
        {
            lens.enabled.value = LensDistortionToggle.isOn;
            lens.active = LensDistortionToggle.isOn;

            LensDistortionIntensitySlider.enabled = lens.active;
            LensDistortionXMultiplierSlider.enabled = lens.active;
            LensDistortionYMultiplierSlider.enabled = lens.active;
            LensDistortionCenterXSlider.enabled = lens.active;
            LensDistortionCenterYSlider.enabled = lens.active;
            LensDistortionScaleSlider.enabled = lens.active;
            LensDistortionPanel.color = GetPanelColor(lens.active);
            ReplaceSettings(lens);
        }
        else
        {
            lens = ScriptableObject.CreateInstance<LensDistortion>();
            lens.enabled.value = true;
            lens.active = true;
            
            LensDistortionIntensitySlider.enabled = true;
            lens.intensity.overrideState = true;
            lens.intensity.value = (float)Math.Round(LensDistortionIntensitySlider.value, 2);
            
            LensDistortionXMultiplierSlider.enabled = true;
            // The X and Y multiplier sliders feed the effect's intensityX and intensityY
            // parameters.
            lens.intensityX.overrideState = true;
            lens.intensityX.value = (float)Math.Round(LensDistortionXMultiplierSlider.value, 2);
            
            LensDistortionYMultiplierSlider.enabled = true;
            lens.intensityY.overrideState = true;
            lens.intensityY.value = (float)Math.Round(LensDistortionYMultiplierSlider.value, 2);
            
            LensDistortionCenterXSlider.enabled = true;
            lens.centerX.overrideState = true;
            lens.centerX.value = (float)Math.Round(LensDistortionCenterXSlider.value, 2);
            
            LensDistortionCenterYSlider.enabled = true;
            lens.centerY.overrideState = true;
            lens.centerY.value = (float)Math.Round(LensDistortionCenterYSlider.value, 2);
            
            LensDistortionScaleSlider.enabled = true;
            lens.scale.overrideState = true;
            lens.scale.value = (float)Math.Round(LensDistortionScaleSlider.value, 2);
            
            LensDistortionPanel.color = GetPanelColor(true);
            ReplaceSettings(lens);
        }
    }

    /// <summary>
    /// Each lens distortion handler below overrides one parameter of the existing LensDistortion
    /// entry with its rounded slider value, swaps the entry back in and updates the matching label.
    /// </summary>
    private void OnLensDistortionIntensityChange()
    {
        var lens = this.Volume.profile.GetSetting<LensDistortion>();
        lens.intensity.overrideState = true;
        lens.intensity.value = (float)Math.Round(LensDistortionIntensitySlider.value, 2);
        ReplaceSettings(lens);
        LensDistortionIntensityValue.text = Math.Round(LensDistortionIntensitySlider.value, 2).ToString();
    }

    private void OnLensDistortionXMultiplierChange()
    {
        var lens = this.Volume.profile.GetSetting<LensDistortion>();
        lens.intensityX.overrideState = true;
        lens.intensityX.value = (float)Math.Round(LensDistortionXMultiplierSlider.value, 2);
        ReplaceSettings(lens);
        LensDistortionXMultiplierValue.text = Math.Round(LensDistortionXMultiplierSlider.value, 2).ToString();
    }

    private void OnLensDistortionYMultiplierChange()
    {
        var lens = this.Volume.profile.GetSetting<LensDistortion>();
        lens.intensityY.overrideState = true;
        lens.intensityY.value = (float)Math.Round(LensDistortionYMultiplierSlider.value, 2);
        ReplaceSettings(lens);
        LensDistortionYMultiplierValue.text = Math.Round(LensDistortionYMultiplierSlider.value, 2).ToString();
    }

    private void OnLensDistortionCenterXChange()
    {
        var lens = this.Volume.profile.GetSetting<LensDistortion>();
        lens.centerX.overrideState = true;
        lens.centerX.value = (float)Math.Round(LensDistortionCenterXSlider.value, 2);
        ReplaceSettings(lens);
        LensDistortionCenterXValue.text = Math.Round(LensDistortionCenterXSlider.value, 2).ToString();
    }

    private void OnLensDistortionCenterYChange()
    {
        var lens = this.Volume.profile.GetSetting<LensDistortion>();
        lens.centerY.overrideState = true;
        lens.centerY.value = (float)Math.Round(LensDistortionCenterYSlider.value, 2);
        ReplaceSettings(lens);
        LensDistortionCenterYValue.text = Math.Round(LensDistortionCenterYSlider.value, 2).ToString();
    }

    private void OnLensDistortionScaleChange()
    {
        var lens = this.Volume.profile.GetSetting<LensDistortion>();
        lens.scale.overrideState = true;
        lens.scale.value = (float)Math.Round(LensDistortionScaleSlider.value, 2);
        ReplaceSettings(lens);
        LensDistortionScaleValue.text = Math.Round(LensDistortionScaleSlider.value, 2).ToString();
    }

    /// <summary>
    /// Wires the vignette toggle and its five sliders. The two center sliders both feed the single
    /// Vector2 center parameter.
    /// </summary>
    private void InitializeVignette()
    {
        if (VignetteToggle != null)
        {
            VignetteToggle.onValueChanged.AddListener(a => ToggleVignette());
        }
        
        if (VignetteCenterXSlider != null)
        {
            VignetteCenterXSlider.enabled = false;
            VignetteCenterXSlider.onValueChanged.AddListener(a => OnVignetteCenterXChange());
            VignetteCenterXValue.text = Math.Round(VignetteCenterXSlider.value, 2).ToString();
        }
        
        if (VignetteCenterYSlider != null)
        {
            VignetteCenterYSlider.enabled = false;
            VignetteCenterYSlider.onValueChanged.AddListener(a => OnVignetteCenterYChange());
            VignetteCenterYValue.text = Math.Round(VignetteCenterYSlider.value, 2).ToString();
        }
        
        if (VignetteIntensitySlider != null)
        {
            VignetteIntensitySlider.enabled = false;
            VignetteIntensitySlider.onValueChanged.AddListener(a => OnVignetteIntensityChange());
            VignetteIntensityValue.text = Math.Round(VignetteIntensitySlider.value, 2).ToString();
        }
        
        if (VignetteSmoothnessSlider != null)
        {
            VignetteSmoothnessSlider.enabled = false;
            VignetteSmoothnessSlider.onValueChanged.AddListener(a => OnVignetteSmoothnessChange());
            VignetteSmoothnessValue.text = Math.Round(VignetteSmoothnessSlider.value, 2).ToString();
        }
        
        if (VignetteRoundnessSlider != null)
        {
            VignetteRoundnessSlider.enabled = false;
            VignetteRoundnessSlider.onValueChanged.AddListener(a => OnVignetteRoundnessChange());
            VignetteRoundnessValue.text = Math.Round(VignetteRoundnessSlider.value, 2).ToString();
        }

    }

    /// <summary>
    /// Toggle flow for vignette. With an existing entry the five sliders and the tint follow the
    /// toggle. On first use it builds the effect with center, intensity, smoothness and roundness
    /// taken from the sliders.
    /// </summary>
    private void ToggleVignette()
    {
        Vignette vignette;
        if (this.Volume.profile.TryGetSettings(out vignette))
        {
            vignette.enabled.value = VignetteToggle.isOn;
            vignette.active = VignetteToggle.isOn;

            VignetteCenterXSlider.enabled = vignette.active;
            VignetteCenterYSlider.enabled = vignette.active;
            VignetteIntensitySlider.enabled = vignette.active;
            VignetteSmoothnessSlider.enabled = vignette.active;
            VignetteRoundnessSlider.enabled = vignette.active;
            VignettePanel.color = GetPanelColor(vignette.active);
            ReplaceSettings(vignette);
        }
        else
        {
            vignette = ScriptableObject.CreateInstance<Vignette>();
            vignette.enabled.value = true;
            vignette.active = true;
            
            // The center X slider is enabled here, but its value is written together with Y a few
            // lines below, because the effect stores the center as one Vector2.
            VignetteCenterXSlider.enabled = true;
            
            VignetteCenterYSlider.enabled = true;
            vignette.center.overrideState = true;
            // Both coordinates are rounded on their own. For example, sliders at 0.504 and 0.496
            // give a center of (0.5, 0.5).
            vignette.center.value = new Vector2((float)Math.Round(VignetteCenterXSlider.value, 2), (float)Math.Round(VignetteCenterYSlider.value, 2));
            
            VignetteIntensitySlider.enabled = true;
            vignette.intensity.overrideState = true;
            vignette.intensity.value = (float)Math.Round(VignetteIntensitySlider.value, 2);
            
            VignetteSmoothnessSlider.enabled = true;
            vignette.smoothness.overrideState = true;
            vignette.smoothness.value = (float)Math.Round(VignetteSmoothnessSlider.value, 2);
            
            VignetteRoundnessSlider.enabled = true;
            vignette.roundness.overrideState = true;
            vignette.roundness.value = (float)Math.Round(VignetteRoundnessSlider.value, 2);
            
            VignettePanel.color = GetPanelColor(true);

            ReplaceSettings(vignette);
        }
    }

    /// <summary>
    /// Updates only the x component of the vignette center and leaves y unchanged, then swaps the
    /// entry back in and updates the label.
    /// </summary>
    private void OnVignetteCenterXChange()
    {
        var vignette = this.Volume.profile.GetSetting<Vignette>();
        vignette.center.overrideState = true;
        // value is a field of the override parameter, so assigning .x changes the stored Vector2
        // in place.
        vignette.center.value.x = (float)Math.Round(VignetteCenterXSlider.value, 2);
        ReplaceSettings(vignette);
        VignetteCenterXValue.text = Math.Round(VignetteCenterXSlider.value, 2).ToString();
    }
    
    /// <summary>
    /// Mirror of the X handler: writes only the y component of the center.
    /// </summary>
    private void OnVignetteCenterYChange()
    {
        var vignette = this.Volume.profile.GetSetting<Vignette>();
        vignette.center.overrideState = true;
        vignette.center.value.y = (float)Math.Round(VignetteCenterYSlider.value, 2);
        ReplaceSettings(vignette);
        VignetteCenterYValue.text = Math.Round(VignetteCenterYSlider.value, 2).ToString();
    }

    /// <summary>
    /// Intensity, smoothness and roundness handlers override one Vignette parameter each with the
    /// rounded slider value and refresh their labels.
    /// </summary>
    private void OnVignetteIntensityChange()
    {
        var vignette = this.Volume.profile.GetSetting<Vignette>();
        vignette.intensity.overrideState = true;
        vignette.intensity.value = (float)Math.Round(VignetteIntensitySlider.value, 2);
        ReplaceSettings(vignette);
        VignetteIntensityValue.text = Math.Round(VignetteIntensitySlider.value, 2).ToString();
    }

    private void OnVignetteSmoothnessChange()
    {
        var vignette = this.Volume.profile.GetSetting<Vignette>();
        vignette.smoothness.overrideState = true;
        vignette.smoothness.value = (float)Math.Round(VignetteSmoothnessSlider.value, 2);
        ReplaceSettings(vignette);
        VignetteSmoothnessValue.text = Math.Round(VignetteSmoothnessSlider.value, 2).ToString();
    }

    private void OnVignetteRoundnessChange()
    {
        var vignette = this.Volume.profile.GetSetting<Vignette>();
        vignette.roundness.overrideState = true;
        vignette.roundness.value = (float)Math.Round(VignetteRoundnessSlider.value, 2);
        ReplaceSettings(vignette);
        VignetteRoundnessValue.text = Math.Round(VignetteRoundnessSlider.value, 2).ToString();
    }
    
    /// <summary>
    /// Writes the current scene setup to a JSON file in ./ScenePresets. It stores the floor and
    /// light values passed in, the camera pose, and a block for each effect whose toggle is on. It
    /// reads the UI controls, not the profile, and stores raw slider values without the two-decimal
    /// rounding applied to the effects.
    /// </summary>
    public void SavePresetFile(string fileName, bool floorVisible, float lightRotation)
    {
        // Effect blocks are only created for toggled-on effects. For an effect that is off, its
        // preset field is not assigned here.
        ScenePreset sp = new ScenePreset();

        sp.FloorVisible = floorVisible;
        sp.LightRotation = lightRotation;

        sp.CameraTransform = new CameraTransformPreset();
        // Reads the camera through the cached CameraObject property, so a camera that can't be
        // found would stop the save at this point.
        sp.CameraTransform.CameraPosition = CameraObject.transform.position;
        sp.CameraTransform.CameraRotation = CameraObject.transform.rotation;

        // Each effect block below has the same shape: Enabled is set to true, and every slider or
        // toggle value is copied into the matching preset field.
        if (AmbientOcclusionToggle.isOn)
        {
            sp.AmbientOcclusion = new AmbientOcclusionPreset();
            sp.AmbientOcclusion.Enabled = true;
            sp.AmbientOcclusion.Intensity = AmbientOcclusionIntensitySlider.value;
            sp.AmbientOcclusion.Thickness = AmbientOcclusionThicknessSlider.value;
        }
        
        if (BloomToggle.isOn)
        {
            sp.Bloom = new BloomPreset();
            sp.Bloom.Enabled = true;
            sp.Bloom.Intensity = BloomIntensitySlider.value;
            sp.Bloom.Threshold = BloomThresholdSlider.value;
            sp.Bloom.SoftKnee = BloomSoftKneeSlider.value;
            sp.Bloom.Clamp = BloomClampSlider.value;
            sp.Bloom.Diffusion = BloomDiffusionSlider.value;
            sp.Bloom.AnamorphicRatio = BloomAnamorphicRatioSlider.value;
        }

        if (ChromaticAberrationToggle.isOn)
        {
            sp.ChromaticAberration = new ChromaticAberrationPreset();
            sp.ChromaticAberration.Enabled = true;
            sp.ChromaticAberration.Intensity = ChromAbIntensitySlider.value;
        }
        
        if (DepthOfFieldToggle.isOn)
        {
            sp.DepthOfField = new DepthOfFieldPreset();
            sp.DepthOfField.Enabled = true;
            sp.DepthOfField.FocusDistance = DOFFocusDistanceSlider.value;
            sp.DepthOfField.Aperture = DOFApertureSlider.value;
            sp.DepthOfField.FocalLength = DOFFocalLengthSlider.value;
            // The blur size index is stored as an int. A slider at 2.7 is saved as 2, the same
            // truncation OnDofMaxBlurSizeChange uses.
            sp.DepthOfField.MaxBlurSize = (int)DOFMaxBlurSizeSlider.value;
        }

        if (GrainToggle.isOn)
        {
            sp.Grain = new GrainPreset();
            sp.Grain.Enabled = true;
            sp.Grain.ColoredGrain = GrainColoredToggle.isOn;
            sp.Grain.Intensity = GrainIntensitySlider.value;
            sp.Grain.Size = GrainSizeSlider.value;
            sp.Grain.LuminanceContribution = GrainLuminanceContributionSlider.value;
        }

        if (LensDistortionToggle.isOn)
        {
            sp.LensDistortion = new LensDistortionPreset();
            sp.LensDistortion.Enabled = true;
            sp.LensDistortion.Intensity = LensDistortionIntensitySlider.value;
            sp.LensDistortion.XMultiplier = LensDistortionXMultiplierSlider.value;
            sp.LensDistortion.YMultiplier = LensDistortionYMultiplierSlider.value;
            sp.LensDistortion.CenterX = LensDistortionCenterXSlider.value;
            sp.LensDistortion.CenterY = LensDistortionCenterYSlider.value;
            sp.LensDistortion.Scale = LensDistortionScaleSlider.value;
        }

        if (VignetteToggle.isOn)
        {
            sp.Vignette = new VignettePreset();
            sp.Vignette.Enabled = true;
            sp.Vignette.CenterX = VignetteCenterXSlider.value;
            sp.Vignette.CenterY = VignetteCenterYSlider.value;
            sp.Vignette.Intensity = VignetteIntensitySlider.value;
            sp.Vignette.Smoothness = VignetteSmoothnessSlider.value;
            sp.Vignette.Roundness = VignetteRoundnessSlider.value;
        }

        // JsonUtility serializes the public and serializable fields of ScenePreset and its nested
        // preset objects.
        string json = JsonUtility.ToJson(sp);

        // Adds the extension only if it is missing, ignoring case. "night" becomes "night.json",
        // and "day.JSON" is kept as it is.
        if (!fileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
        {
            fileName = fileName + ".json";
        }
        
        // The path is relative to the process working directory. File.WriteAllText overwrites any
        // existing file with that name.
        File.WriteAllText(Path.Combine("./ScenePresets", fileName), json);
    }

    /// <summary>
    /// Reads a preset JSON file and applies it by driving the UI, not the profile. Setting
    /// Toggle.isOn or Slider.value to a different value fires their onValueChanged listeners, so
    /// the handlers registered in Start add or update the effects.
    /// </summary>
    public void LoadPresetFile(string filePath)
    {
        string json = File.ReadAllText(filePath);
        // File.ReadAllText throws if the path doesn't exist, and nothing here catches it.
        ScenePreset sp = JsonUtility.FromJson<ScenePreset>(json);

        // Applies the light rotation and floor visibility through GameMaster's slider and toggle,
        // so any listeners on those controls run as well.
        GameMaster.LightingSlider.value = sp.LightRotation;
        GameMaster.FloorToggle.isOn = sp.FloorVisible;

        // The camera pose is only applied when the preset has a camera block.
        if (sp.CameraTransform != null)
        {
            // Looks the camera up by name again here and doesn't use the cached CameraObject
            // property.
            GameObject camera = GameObject.Find("Main Camera");

            camera.transform.position = sp.CameraTransform.CameraPosition;

            camera.transform.rotation = sp.CameraTransform.CameraRotation;
        }

        // Each effect is first switched off. If it was on, this fires the toggle handler, which
        // disables the effect and its sliders, so effects missing from the preset end up off.
        AmbientOcclusionToggle.isOn = false;
        if (sp.AmbientOcclusion.Enabled)
        {
            // Turning the toggle back on fires the toggle handler. It either re-enables the
            // existing entry or creates a new one from the sliders' current values, before the
            // preset values below are applied.
            AmbientOcclusionToggle.isOn = true;
            AmbientOcclusionIntensitySlider.enabled = true;
            // The handler only fires if the new value differs from the slider's current one. A
            // value that is already equal causes no call, and the profile keeps whatever that
            // parameter already held.
            AmbientOcclusionIntensitySlider.value = sp.AmbientOcclusion.Intensity;
            AmbientOcclusionThicknessSlider.enabled = true;
            AmbientOcclusionThicknessSlider.value = sp.AmbientOcclusion.Thickness;
        }

        BloomToggle.isOn = false;
        if (sp.Bloom.Enabled)
        {
            BloomToggle.isOn = true;
            BloomIntensitySlider.enabled = true;
            BloomIntensitySlider.value = sp.Bloom.Intensity;
            BloomThresholdSlider.enabled = true;
            BloomThresholdSlider.value = sp.Bloom.Threshold;
            BloomSoftKneeSlider.enabled = true;
            BloomSoftKneeSlider.value = sp.Bloom.SoftKnee;
            BloomClampSlider.enabled = true;
            BloomClampSlider.value = sp.Bloom.Clamp;
            BloomDiffusionSlider.enabled = true;
            BloomDiffusionSlider.value = sp.Bloom.Diffusion;
            BloomAnamorphicRatioSlider.enabled = true;
            BloomAnamorphicRatioSlider.value = sp.Bloom.AnamorphicRatio;
        }

        ChromaticAberrationToggle.isOn = false;
        if (sp.ChromaticAberration.Enabled)
        {
            ChromaticAberrationToggle.isOn = true;
            ChromAbIntensitySlider.enabled = true;
            ChromAbIntensitySlider.value = sp.ChromaticAberration.Intensity;
        }

        DepthOfFieldToggle.isOn = false;
        if (sp.DepthOfField.Enabled)
        {
            DepthOfFieldToggle.isOn = true;
            DOFFocusDistanceSlider.enabled = true;
            DOFFocusDistanceSlider.value = sp.DepthOfField.FocusDistance;
            DOFApertureSlider.enabled = true;
            DOFApertureSlider.value = sp.DepthOfField.Aperture;
            DOFFocalLengthSlider.enabled = true;
            DOFFocalLengthSlider.value = sp.DepthOfField.FocalLength;
            DOFMaxBlurSizeSlider.enabled = true;
            // The saved int index sets the blur slider, and if that changes its value
            // OnDofMaxBlurSizeChange maps it back to a kernel size and label.
            DOFMaxBlurSizeSlider.value = sp.DepthOfField.MaxBlurSize;
        }

        GrainToggle.isOn = false;
        if (sp.Grain.Enabled)
        {
            GrainToggle.isOn = true;
            GrainColoredToggle.enabled = true;
            // Setting isOn fires OnGrainColoredChange only when the saved flag differs from the
            // toggle's current state.
            GrainColoredToggle.isOn = sp.Grain.ColoredGrain;
            GrainIntensitySlider.enabled = true;
            GrainIntensitySlider.value = sp.Grain.Intensity;
            GrainSizeSlider.enabled = true;
            GrainSizeSlider.value = sp.Grain.Size;
            GrainLuminanceContributionSlider.enabled = true;
            GrainLuminanceContributionSlider.value = sp.Grain.LuminanceContribution;
        }

        LensDistortionToggle.isOn = false;
        if (sp.LensDistortion.Enabled)
        {
            LensDistortionToggle.isOn = true;
            LensDistortionIntensitySlider.enabled = true;
            LensDistortionIntensitySlider.value = sp.LensDistortion.Intensity;
            LensDistortionXMultiplierSlider.enabled = true;
            LensDistortionXMultiplierSlider.value = sp.LensDistortion.XMultiplier;
            LensDistortionYMultiplierSlider.enabled = true;
            LensDistortionYMultiplierSlider.value = sp.LensDistortion.YMultiplier;
            LensDistortionCenterXSlider.enabled = true;
            LensDistortionCenterXSlider.value = sp.LensDistortion.CenterX;
            LensDistortionCenterYSlider.enabled = true;
            LensDistortionCenterYSlider.value = sp.LensDistortion.CenterY;
            LensDistortionScaleSlider.enabled = true;
            LensDistortionScaleSlider.value = sp.LensDistortion.Scale;
        }

        VignetteToggle.isOn = false;
        if (sp.Vignette.Enabled)
        {
            VignetteToggle.isOn = true;
            VignetteCenterXSlider.enabled = true;
            VignetteCenterXSlider.value = sp.Vignette.CenterX;
            VignetteCenterYSlider.enabled = true;
            VignetteCenterYSlider.value = sp.Vignette.CenterY;
            VignetteIntensitySlider.enabled = true;
            VignetteIntensitySlider.value = sp.Vignette.Intensity;
            VignetteSmoothnessSlider.enabled = true;
            VignetteSmoothnessSlider.value = sp.Vignette.Smoothness;
            VignetteRoundnessSlider.enabled = true;
            VignetteRoundnessSlider.value = sp.Vignette.Roundness;
        }
    }

    /// <summary>
    /// Puts the given settings object into the profile as the only entry of type T. Any existing
    /// entry of that type is removed first, then the given instance is added. Every toggle and
    /// slider handler ends with this call, even when settings is the instance just fetched from the
    /// profile.
    /// </summary>
    private void ReplaceSettings<T>(T settings) where T : PostProcessEffectSettings
    {
        T currentSetting;
        // The check means removal only happens when an entry of type T exists, so the first call
        // for a newly created effect goes straight to AddSettings.
        if (this.Volume.profile.TryGetSettings(out currentSetting))
        {
            this.Volume.profile.RemoveSettings<T>();
        }

        // After this call the profile holds exactly one T, the instance passed in. Later
        // GetSetting<T> calls return that same object.
        this.Volume.profile.AddSettings(settings);
    }
    
    /// <summary>
    /// Maps an effect's on/off state to its panel tint: true gives EnabledColor (alpha 0.4) and
    /// false gives DisabledColor (alpha 0.2).
    /// </summary>
    private Color GetPanelColor(bool enabled)
    {
        if (enabled)
        {
            return EnabledColor;
        }
        else
        {
            return DisabledColor;
        }
    }
}
