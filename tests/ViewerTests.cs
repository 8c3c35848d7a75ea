/*
 * Covers the viewer's general behaviour on a Host: startup and a failing start, the menu key, the
 * status line colours, the quit confirmation, the floor and light controls, screenshots and the
 * Rotator. The last test runs the built "Example" player as a separate process, feeding commands
 * on stdin and reading its stdout.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using StbImageSharp;
using UnityEngine;
using Xunit;

public class ViewerTests
{
    [Fact]
    public void StartShowsTheMenuAndReportsReady()
    {
        // The preset folder is removed first so the assertion below proves that startup creates
        // it.
        string presets = Path.Combine(AppContext.BaseDirectory, "ScenePresets");
        if (Directory.Exists(presets))
        {
            Directory.Delete(presets, true);
        }
        Host host = new Host();
        // An empty Show returns the status line and each open canvas, one per line.
        Assert.Equal("Status: CarViewer+ initialized\nOpen: MenuCanvas\n", host.Show(string.Empty));
        Assert.Equal("v1.2.1", host.GameMaster.VersionNumberText.text);
        Assert.True(Directory.Exists(presets));
        // No object named btn_PackFile exists in the scene after startup.
        Assert.Null(GameObject.Find("btn_PackFile"));
    }

    [Fact]
    public void StartThatFailsSaysSoAndLogsWhy()
    {
        Host host = new Host();
        // The log is captured before Start runs again, so the logged exception text can be
        // checked.
        StringWriter log = TestData.CaptureLog();
        host.GameMaster.VersionNumberText = null;
        // With VersionNumberText nulled, the private Start is invoked by reflection; it hits a
        // NullReferenceException, shows the failure in red and logs the exception message.
        typeof(GameMaster).GetMethod("Start", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(host.GameMaster, null);
        Assert.Equal("CarViewer+ failed to initialize. Check logs", host.GameMaster.StatusText.text);
        Assert.Equal(Color.red, host.GameMaster.StatusText.color);
        Assert.Contains("Object reference not set", log.ToString());
    }

    [Fact]
    public void MTogglesTheMenu()
    {
        Host host = new Host();
        host.Execute("key M");
        Assert.False(host.GameMaster.MenuCanvas.enabled);
        host.Execute("key M");
        Assert.True(host.GameMaster.MenuCanvas.enabled);
    }

    [Fact]
    public void StatusLineShowsErrorsInRedAndLogsThem()
    {
        Host host = new Host();
        StringWriter log = TestData.CaptureLog();
        // An error turns the status red and is logged with an "Error: " prefix; clearing empties
        // the text and resets the colour to white.
        host.GameMaster.SetStatusError("Broken");
        Assert.Equal(Color.red, host.GameMaster.StatusText.color);
        Assert.Contains("Error: Broken", log.ToString());
        host.GameMaster.ClearStatusText();
        Assert.Equal(string.Empty, host.GameMaster.StatusText.text);
        Assert.Equal(Color.white, host.GameMaster.StatusText.color);
    }

    [Fact]
    public void QuitAsksFirstAndCancelCloses()
    {
        Host host = new Host();
        host.Execute("click OpenCloseConfirm");
        Assert.True(host.GameMaster.CloseConfirmCanvas.enabled);
        host.Execute("click CancelQuit");
        Assert.False(host.GameMaster.CloseConfirmCanvas.enabled);
        // Cancel hides the dialog without quitting; only Quit after the confirm dialog sets
        // HasQuit.
        Assert.False(host.HasQuit);
        host.Execute("click OpenCloseConfirm");
        host.Execute("click Quit");
        Assert.True(host.HasQuit);
    }

    [Fact]
    public void FloorToggleHidesFloorAndShadowsAndSliderPitchesLight()
    {
        Host host = new Host();
        MeshRenderer floor = host.GameMaster.FloorObject.GetComponent<MeshRenderer>();
        // Hiding the floor also turns off its shadow casting, and showing it turns shadow casting
        // back on.
        host.Execute("set FloorToggle false");
        Assert.False(floor.enabled);
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.Off, floor.shadowCastingMode);
        host.Execute("set FloorToggle true");
        Assert.True(floor.enabled);
        Assert.Equal(UnityEngine.Rendering.ShadowCastingMode.On, floor.shadowCastingMode);
        host.Execute("set LightingSlider 30");
        // A slider value of 30 pitches the light down 30 degrees: forward.y = -sin 30° = -0.5,
        // checked to 4 places.
        Assert.Equal(-0.5f, host.GameMaster.Light.transform.forward.y, 4);
    }

    [Fact]
    public void PrintWritesOpaqueOrTransparentScreenshots()
    {
        Host host = new Host();
        // Data[3] is the first pixel's alpha; with the floor visible the shot is opaque at 255.
        Assert.Equal(255, Screenshot(host, "key Print").Data[3]);
        host.Execute("set FloorToggle false");
        // With the floor hidden, the shot is screen-wide and every alpha byte, each fourth byte,
        // is 0.
        ImageResult transparent = Screenshot(host, "key Print");
        Assert.Equal(Screen.width, transparent.Width);
        Assert.All(transparent.Data.Where((b, i) => i % 4 == 3), alpha => Assert.Equal(0, alpha));
    }

    private static ImageResult Screenshot(Host host, string command)
    {
        string[] before = Directory.GetFiles("Screenshots");
        host.Execute(command);
        // Diffing the folder before and after, with Single, requires the command to write exactly
        // one new file.
        string shot = Directory.GetFiles("Screenshots").Except(before).Single();
        return ImageResult.FromMemory(File.ReadAllBytes(shot), ColorComponents.RedGreenBlueAlpha);
    }

    [Fact]
    public void RotatorTurnsEveryFrameWhileActive()
    {
        Host host = new Host();
        Rotator rotator = new GameObject("Turntable").AddComponent<Rotator>();
        rotator.YRotation = 10;
        // At 10 degrees per frame, 9 frames turn the object 90 degrees, which swings forward from
        // (0,0,1) to x = 1.
        host.RunFrames(9);
        Assert.Equal(1, rotator.transform.forward.x, 4);
        rotator.IsActive = false;
        // While inactive, three more frames leave the direction at x = 1.
        host.RunFrames(3);
        Assert.Equal(1, rotator.transform.forward.x, 4);
    }

    [Fact]
    public void StartProgramTogglesDrawOnTop()
    {
        ProcessStartInfo start = new ProcessStartInfo(Path.Combine(AppContext.BaseDirectory, "Example"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using Process process = Process.Start(start);
        // Stderr is drained asynchronously so the child cannot block on a full stderr pipe while
        // stdout is read to the end.
        process.StandardError.ReadToEndAsync();
        // The input ends by confirming Quit, so the player exits, stdout closes and ReadToEnd
        // returns.
        process.StandardInput.Write("click ToggleDrawOnTop\nclick ToggleDrawOnTop\nclick OpenCloseConfirm\nclick Quit\n");
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        Assert.Contains("Status: CarViewer+ initialized", output);
        // The two clicks flip the window to topmost and back, each printing its own line.
        Assert.Contains("Window topmost\nWindow not topmost\n", output);
    }
}
