/*
 * Each test builds a fresh Host, drives it with text commands such as drag, wheel, key, click,
 * choose and set, and then checks the camera's transform or the file browser's texts held by the
 * Host's GameMaster. The camera tests read the position before each command and compare it with
 * the position after, so each step starts where the previous one left the camera.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class CameraTests
{
    [Fact]
    public void FixedModeOrbitsPansAndZoomsAndStaysStillBehindTheBrowser()
    {
        Host host = new Host();
        Transform camera = host.GameMaster.CameraControl.transform;
        Vector3 start = camera.position;
        host.Execute("drag 18 0");
        // The distance from the world origin and the height both hold to 4 decimals, so the drag
        // moves the camera on a circle about the vertical axis through the origin.
        Assert.Equal(start.magnitude, camera.position.magnitude, 4);
        Assert.Equal(start.y, camera.position.y, 4);
        Assert.True(camera.position.x < -1);

        Vector3 orbited = camera.position;
        Vector3 right = camera.right;
        host.Execute("drag 5 0 shift");
        // Comparing ToString texts matches vectors only to the two decimals the format prints,
        // which hides float error; a shift drag of 5 moves the camera exactly one unit to its
        // left.
        Assert.Equal((orbited - right).ToString(), camera.position.ToString());

        Vector3 panned = camera.position;
        Vector3 forward = camera.forward;
        host.Execute("wheel 0.1");
        // A wheel step of 0.1 moves the camera one unit along its facing.
        Assert.Equal((panned + forward).ToString(), camera.position.ToString());

        host.Execute("click LoadFileBrowserForMesh");
        Vector3 still = camera.position;
        host.Execute("drag 18 0");
        host.Execute("wheel 0.1");
        // Exact equality: while the browser is open, neither the drag nor the wheel moves the
        // camera at all.
        Assert.Equal(still, camera.position);
    }

    [Fact]
    public void FreeformModeMovesOnTheArrowKeys()
    {
        Host host = new Host();
        host.Execute("set CameraControlMode 1");
        Assert.StartsWith("Use the arrow keys", host.GameMaster.ControlsText.text);
        Transform camera = host.GameMaster.CameraControl.transform;
        Vector3 start = camera.position;
        host.Execute("key UpArrow 10");
        // With a count of 10, the up arrow moves the camera exactly one unit along its facing.
        Assert.Equal((start + camera.forward).ToString(), camera.position.ToString());
        host.Execute("key LeftArrow 10");
        Assert.Equal((start + camera.forward - camera.right).ToString(), camera.position.ToString());
        host.Execute("drag 18 0");
        // In this mode a drag leaves the camera's position where the keys put it.
        Assert.Equal((start + camera.forward - camera.right).ToString(), camera.position.ToString());
    }

    [Fact]
    public void FileBrowserListsFoldersAndMatchingFilesAndSelectsOne()
    {
        string folder = TestData.Folder();
        Directory.CreateDirectory(Path.Combine(folder, "sub"));
        File.WriteAllText(Path.Combine(folder, "a.png"), "");
        File.WriteAllText(Path.Combine(folder, "b.txt"), "");
        File.WriteAllText(Path.Combine(folder, "C.PSD"), "");
        Host host = new Host();
        FileBrowser browser = host.GameMaster.FileBrowser;
        host.Execute("click LoadFileBrowserForImage");
        host.Execute("choose " + folder);
        Assert.Equal("Load paint image", browser.TitleText.text);
        // Folders follow ../ and come before files; b.txt is left out while C.PSD is listed, so
        // the extension match ignores case.
        Assert.Equal("../\nsub/\na.png\nC.PSD", browser.EntriesText.text);
        host.Execute("choose sub/");
        // An empty folder still lists ../ so the user can go back up.
        Assert.Equal("../", browser.EntriesText.text);
        host.Execute("choose ../");
        host.Execute("choose a.png");
        Assert.Equal(Path.Combine(folder, "a.png"), browser.SelectedFile);
    }
}
