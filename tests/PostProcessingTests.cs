/*
 * Drives the post-processing controls through Host commands and checks three things: the effect
 * settings on the volume profile, the tint of each effect's panel, and the value labels. Bloom and
 * depth of field are switched on and off. A scene preset is then saved to JSON under ScenePresets
 * and loaded back into a new Host.
 */
using System.IO;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Xunit;

public class PostProcessingTests
{
    /// <summary>
    /// Panel tint while an effect is on: black at alpha 0.4; the off tint below differs only in
    /// alpha 0.2.
    /// </summary>
    private static readonly Color EnabledColor = new Color(0, 0, 0, 0.4f);
    private static readonly Color DisabledColor = new Color(0, 0, 0, 0.2f);

    [Fact]
    public void EffectTogglesIntoTheProfileAndSlidersFollow()
    {
        Host host = new Host();
        PostProcessingMaster master = host.PostProcessingMaster;
        // An effect's slider refuses input until its toggle is on, which is why intensity still
        // reads 1 once Bloom is enabled.
        Assert.Equal("BloomIntensitySlider is disabled\n", host.Execute("set BloomIntensitySlider 2"));
        host.Execute("set BloomSoftKneeSlider 0.456");
        host.Execute("set BloomToggle true");
        // After the toggle, Bloom is present in the profile and active.
        Bloom bloom = master.Volume.profile.GetSetting<Bloom>();
        Assert.True(bloom.active);
        Assert.Equal(1, bloom.intensity.value);
        Assert.Equal(EnabledColor, master.BloomPanel.color);

        host.Execute("set BloomIntensitySlider 2.345");
        // 2.345 is stored as 2.35, rounded to two decimals, and the label shows the same rounded
        // value.
        Assert.Equal(2.35f, bloom.intensity.value);
        // The override flag is set, so the profile's value is the one that applies.
        Assert.True(bloom.intensity.overrideState);
        Assert.Equal("BloomIntensityValue: 2.35\n", host.Show("BloomIntensityValue"));

        // Turning Bloom off clears both the setting's active flag and its enabled parameter and
        // restores the dim tint.
        host.Execute("set BloomToggle false");
        Assert.False(bloom.active);
        Assert.False(bloom.enabled.value);
        Assert.Equal(DisabledColor, master.BloomPanel.color);
        // After one on and off cycle the profile holds exactly one setting entry.
        Assert.Single(master.Volume.profile.settings);
    }

    [Fact]
    public void DepthOfFieldMapsBlurSizeAndColoursItsPanel()
    {
        Host host = new Host();
        PostProcessingMaster master = host.PostProcessingMaster;
        // Before the effect is switched on, the label shows the raw slider number "1".
        Assert.Equal("1", master.DOFMaxBlurSizeValue.text);
        host.Execute("set DepthOfFieldToggle true");
        DepthOfField dof = master.Volume.profile.GetSetting<DepthOfField>();
        // A slider value of 1 maps to KernelSize.Medium; the label shows the enum name, spaced as
        // "Very Large" for VeryLarge.
        Assert.Equal(KernelSize.Medium, dof.kernelSize.value);
        Assert.Equal("Medium", master.DOFMaxBlurSizeValue.text);
        Assert.Equal(EnabledColor, master.DepthOfFieldPanel.color);
        // A slider value of 3 maps to KernelSize.VeryLarge, so the slider value is taken as the
        // enum's index.
        host.Execute("set DOFMaxBlurSizeSlider 3");
        Assert.Equal(KernelSize.VeryLarge, dof.kernelSize.value);
        Assert.Equal("Very Large", master.DOFMaxBlurSizeValue.text);
        host.Execute("set DepthOfFieldToggle false");
        Assert.Equal(DisabledColor, master.DepthOfFieldPanel.color);
    }

    [Fact]
    public void PresetSavesTheSceneAndLoadsItBack()
    {
        Host host = new Host();
        // A random name keeps this preset from colliding with other files in the shared
        // ScenePresets folder.
        string name = Path.GetRandomFileName();
        host.Execute("set BloomToggle true");
        host.Execute("set BloomIntensitySlider 3");
        host.Execute("set FloorToggle false");
        host.Execute("set LightingSlider 20");
        // The drag moves the camera, so the saved position and rotation differ from the start.
        host.Execute("drag 18 0");
        Transform camera = host.GameMaster.CameraControl.transform;
        Vector3 position = camera.position;
        Quaternion rotation = camera.rotation;
        int saved = Directory.GetFiles("ScenePresets").Length;
        host.Execute("click LoadPresetCanvas");
        // Saving with no preset name writes no file; the count stays the same.
        host.Execute("click SaveScenePreset");
        Assert.Equal(saved, Directory.GetFiles("ScenePresets").Length);
        host.Execute("set ScenePresetName " + name);
        host.Execute("click SaveScenePreset");
        string json = File.ReadAllText(Path.Combine("ScenePresets", name + ".json"));
        // The JSON is compact, with keys in a fixed order: floor and light first, then one object
        // per effect with Enabled first.
        Assert.Contains("\"FloorVisible\":false,\"LightRotation\":20,", json);
        Assert.Contains("\"Bloom\":{\"Enabled\":true,\"Intensity\":3,", json);
        Assert.Contains("\"Vignette\":{\"Enabled\":false,", json);
        // The camera's x is formatted with the invariant culture to match the JSON number format.
        Assert.Contains("\"CameraPosition\":{\"x\":" + position.x.ToString(System.Globalization.CultureInfo.InvariantCulture), json);

        // A new Host turns Vignette on first, so the load must switch it off to match the preset.
        host = new Host();
        host.Execute("set VignetteToggle true");
        host.Execute("click LoadFileBrowserForPreset");
        host.Execute("choose " + name + ".json");
        host.Execute("click AcceptFileBrowser");
        PostProcessingMaster master = host.PostProcessingMaster;
        Assert.True(master.BloomToggle.isOn);
        Assert.Equal(3, master.Volume.profile.GetSetting<Bloom>().intensity.value);
        Assert.False(master.VignetteToggle.isOn);
        Assert.False(master.Volume.profile.GetSetting<Vignette>().active);
        Assert.False(host.GameMaster.FloorObject.GetComponent<MeshRenderer>().enabled);
        Assert.Equal(20, host.GameMaster.LightingSlider.value);
        // Camera position and rotation must come back exactly equal, not merely close.
        Assert.Equal(position, host.GameMaster.CameraControl.transform.position);
        Assert.Equal(rotation, host.GameMaster.CameraControl.transform.rotation);
    }
}
