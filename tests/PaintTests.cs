/*
 * Checks that an image picked in the file browser ends up as the texture of the "paint|body"
 * object in a freshly loaded model, and of no other object. Each test builds a Host with a
 * generated model, then drives the browser with the same click, choose and accept commands and
 * runs ten frames. The cases cover a PNG that reloads when its file gets a newer write time, a BMP
 * followed by an explicitly chosen older PNG, and a PDN that fails with a logged reason.
 */
using System;
using System.IO;
using Xunit;

public class PaintTests
{
    /// <summary>
    /// Each test gets its own Host with the generated model already loaded from a fresh temp
    /// folder.
    /// </summary>
    private static Host HostWithMesh(string folder)
    {
        Host host = new Host();
        MeshTests.Load(host, TestData.Model(folder));
        return host;
    }

    private static void Paint(Host host, string image)
    {
        host.Execute("click LoadFileBrowserForImage");
        host.Execute("choose " + image);
        host.Execute("click AcceptFileBrowser");
        // The ten frames come after accepting the browser, so the assertions that follow see the
        // scene after those frames have run.
        host.Execute("frames 10");
    }

    [Fact]
    public void PngPaintsOnlyThePaintNodeAndReloadsWhenSavedAgain()
    {
        string folder = TestData.Folder();
        Host host = HostWithMesh(folder);
        string png = TestData.Image(Path.Combine(folder, "paint.png"), 4, 2);
        Paint(host, png);
        Assert.Equal(4, MeshTests.Renderer("paint|body").material.mainTexture.width);
        // The glass object has no texture, so the image is applied only to the paint node.
        Assert.Null(MeshTests.Renderer("glass|T").material.mainTexture);
        Assert.StartsWith("Image last loaded on", host.GameMaster.StatusText.text);

        // The same path is rewritten at 8 by 2 and its write time is moved 5 seconds ahead, so the
        // file reads as newer than the loaded one; ten frames with no new browser choice must pick
        // it up, and the width goes from 4 to 8.
        TestData.Image(png, 8, 2);
        File.SetLastWriteTime(png, DateTime.Now.AddSeconds(5));
        host.Execute("frames 10");
        Assert.Equal(8, MeshTests.Renderer("paint|body").material.mainTexture.width);
    }

    [Fact]
    public void BmpGoesThroughTheConverterAndAnOlderImageStillLoadsAfterIt()
    {
        string folder = TestData.Folder();
        Host host = HostWithMesh(folder);
        string bmp = TestData.Image(Path.Combine(folder, "paint.bmp"), 3, 5);
        Paint(host, bmp);
        // The BMP is 3 wide and 5 high, so a height of 5 also shows the sides were not swapped.
        Assert.Equal(5, MeshTests.Renderer("paint|body").material.mainTexture.height);

        string older = TestData.Image(Path.Combine(folder, "older.png"), 6, 6);
        // The PNG is dated a day back and the BMP is deleted; an explicit choice must still load
        // it even though it is older than the last image.
        File.SetLastWriteTime(older, DateTime.Now.AddDays(-1));
        File.Delete(bmp);
        Paint(host, older);
        Assert.Equal(6, MeshTests.Renderer("paint|body").material.mainTexture.height);
    }

    [Fact]
    public void PdnEndsInAnErrorWithTheConvertersReasonLogged()
    {
        string folder = TestData.Folder();
        Host host = HostWithMesh(folder);
        string pdn = Path.Combine(folder, "paint.pdn");
        // A text file with a .pdn extension, which cannot be converted.
        File.WriteAllText(pdn, "not an image");
        StringWriter log = TestData.CaptureLog();
        Paint(host, pdn);
        Assert.Equal("Error in image load", host.GameMaster.StatusText.text);
        // The log holds the failure reason with the full path, and the paint node keeps no
        // texture.
        Assert.Contains("Cannot convert " + pdn, log.ToString());
        Assert.Null(MeshTests.Renderer("paint|body").material.mainTexture);
        // The M key still closes the menu after the failed load.
        host.Execute("key M");
        Assert.False(host.GameMaster.MenuCanvas.enabled);
    }
}
