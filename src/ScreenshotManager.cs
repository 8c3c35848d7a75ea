/*
 * Saves PNG screenshots into a Screenshots folder under the working directory, either as a plain
 * screen capture or as a transparent-background render through ScreenshotCapturer.
 */
using System;
using System.IO;
using UnityEngine;

public class ScreenshotManager : MonoBehaviour
{
    /// <summary>
    /// The full path is resolved against the working directory at the moment the instance is
    /// created.
    /// </summary>
    string ScreenshotPath = Path.GetFullPath("./Screenshots");

    public ScreenshotManager()
    {
        // The folder is created before any capture, and nothing fails if it already exists.
        Directory.CreateDirectory(ScreenshotPath);
    }

    public void TakeScreenshot(bool opaqueMode)
    {
        if (opaqueMode)
        {
            TakeOpaqueScreenshot();
        }
        else
        {
            TakeTransparentScreenshot();
        }
    }

    private void TakeOpaqueScreenshot()
    {
        // File names carry a millisecond timestamp, so two captures in the same millisecond would
        // share one name.
        ScreenCapture.CaptureScreenshot(Path.Combine(ScreenshotPath, $"{DateTime.Now:yyyyMMddHHmmssfff}.png"));
    }

    private void TakeTransparentScreenshot()
    {
        var screenshotWidth = Screen.width;
        var screenshotHeight = Screen.height;
        var pngFilePath = Path.Combine(ScreenshotPath, $"{DateTime.Now:yyyyMMddHHmmssfff}.png");
        ScreenshotCapturer.CaptureTransparentScreenshot(screenshotWidth, screenshotHeight, pngFilePath);
    }
}
