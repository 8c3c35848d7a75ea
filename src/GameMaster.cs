/*
 * Runs the viewer scene from one component: Start sets up canvases and helpers, Update polls keys
 * and runs two frame countdowns, and the public methods are UI handlers that switch canvases and
 * hand work to FileBrowser, MeshLoader and PostProcessingMaster. A chosen paint image is not
 * loaded at once. Its path is stored and its write-time stamp reset, and the Update poll loads it
 * a few frames later and again each time the file is rewritten. Loading a mesh places the camera
 * from the mesh bounds and reapplies the current paint image. ShowLoadingCanvas is the state both
 * countdowns share, copied to the loading overlay every frame.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Timers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameMaster : MonoBehaviour
{
    private readonly string versionNumber = "v1.2.1";
    private string VersionNumber { get { return versionNumber; } }

    // File locations
    private string DataPath;
    private string ExePath;
    public string ImageFilePath = string.Empty;
    public string PackFilePath = string.Empty;
    
    // loading
    private bool ShowLoadingCanvas;
    /// <summary>
    /// Frames left in the image-load countdown: set to 15 when a newer image is seen, the load runs
    /// when it reaches 10, and no new change is picked up until it is back at 0.
    /// </summary>
    private int LoadingFrameCount = 0;
    /// <summary>
    /// Resetting to this early date makes the next poll treat the current image file as newer and
    /// load it.
    /// </summary>
    private DateTime LastImageWriteTime = new DateTime(1990, 1, 1);
    /// <summary>
    /// Frames left in the pack countdown; while positive the image poll is paused, and
    /// FilePackCheck packs when it reaches 10.
    /// </summary>
    private int PackingFrameCount = 0;

    // Functional
    public Canvas MenuCanvas;
    public Canvas FileExplorerCanvas;
    public Canvas LoadingCanvas;
    public Canvas CloseConfirmCanvas;
    public Canvas PostProcessingCanvas;
    public Canvas SaveScenePresetCanvas;
    public CameraControl CameraControl;
    public FileBrowser FileBrowser;
    public Shader NoCullingShader;
    public Shader NoCullingTransparentShader;
    public PostProcessingMaster PostProcessingMaster;

    // Status
    public TMP_Text VersionNumberText;
    public TMP_Text StatusText;

    // Camera control page
    public TMP_Dropdown CameraControlMode;
    public TMP_Text ControlsText;

    // Save Post Processing page
    public TMP_InputField ScenePresetName;

    // Loading overlay
    public TMP_Text LoadingText;

    // Environment settings
    public Toggle FloorToggle;
    public WindowDrawer WindowDrawer;
    public GameObject FloorObject;
    public Slider LightingSlider;
    public GameObject Light;

    private ScreenshotManager ScreenshotManager;
    private MeshLoader meshLoader;

    public GameObject MeshObject;
    /// <summary>
    /// Created on first access with the two culling shaders, so those shaders must be assigned
    /// before any mesh is loaded.
    /// </summary>
    public MeshLoader MeshLoader
    {
        get
        {
            if (meshLoader == null)
            {
                meshLoader = new MeshLoader(NoCullingShader, NoCullingTransparentShader);
            }
            return meshLoader;
        }
    }

    private void Start()
    {
        try
        {
            Destroy(GameObject.Find("btn_PackFile"));
            Application.targetFrameRate = 60;
            Application.runInBackground = true;

            // Relative paths resolve against the process working directory; the preset browser
            // opens in the ScenePresets folder made here.
            Directory.CreateDirectory("./ScenePresets");
            DataPath = Path.GetFullPath("./");
            ExePath = DataPath + "/ImgConv/ImgConv.exe";

            VersionNumberText.text = VersionNumber;

            FileEncryptor.ValidateObfuscatorString();

            WindowDrawer = new WindowDrawer();
            ScreenshotManager = new ScreenshotManager();

            // Only the menu starts visible; the handlers below open the others.
            MenuCanvas.enabled = true;
            FileExplorerCanvas.enabled = false;
            CloseConfirmCanvas.enabled = false;
            LoadingCanvas.enabled = false;
            PostProcessingCanvas.enabled = false;
            SaveScenePresetCanvas.enabled = false;

            SetStatusText("CarViewer+ initialized");
        }
        catch (Exception ex)
        {
            SetStatusError("CarViewer+ failed to initialize. Check logs");
            DebugLogger.Error(ex.Message);
            DebugLogger.Error(ex.StackTrace);
        }
    }

    private void Update()
    {
        try
        {
            // Copied every frame, so any direct enabled assignment on LoadingCanvas elsewhere
            // lasts only until the next frame.
            LoadingCanvas.enabled = ShowLoadingCanvas;

            if (Input.GetKeyDown(KeyCode.M))
            {
                MenuCanvas.enabled = !MenuCanvas.enabled;
            }

            if (Input.GetKeyDown(KeyCode.Print))
            {
                TakeScreenshot();
            }
            
            // Image polling and its countdown stop while a pack is pending, so no image load runs
            // during a pack.
            if (PackingFrameCount == 0)
            {
                if (LoadingFrameCount > 0)
                {
                    // Decremented before the poll, so a countdown set to 15 reaches 10 on the
                    // fifth following frame, and the load runs then.
                    LoadingFrameCount--;
                }
                DetermineImageWriteTime();
            }

            FilePackCheck();
        }
        catch (Exception ex)
        {
            DebugLogger.Error(ex.Message);
            DebugLogger.Error(ex.StackTrace);
        }
    }

    private void TakeScreenshot()
    {
        ScreenshotManager.TakeScreenshot(FloorToggle.isOn);
    }

    private void FilePackCheck()
    {
        // Worked count: from 12, the next frames bring it to 11 and then 10, and the pack runs on
        // that second frame, with the overlay showing from the first.
        if (PackingFrameCount > 0)
        {
            LoadingText.text = "Packing file...";
            ShowLoadingCanvas = true;
            PackingFrameCount--;
            if (PackingFrameCount == 10)
            {
                try
                {
                    SetStatusText("Packing file " + PackFilePath);
                    string outputPath = FileEncryptor.Pack(PackFilePath);
                    string name = Path.GetFileName(outputPath);
                    // The packed file moves one folder up and its output folder is removed: for
                    // A/out/car.cvp it is copied to A/car.cvp and A/out is deleted with its
                    // contents. File.Copy throws if A/car.cvp already exists, which lands in the
                    // general catch.
                    string path = Path.Combine(Directory.GetParent(Path.GetDirectoryName(outputPath)).FullName, name);
                    File.Copy(outputPath, path);
                    Directory.Delete(Path.GetDirectoryName(outputPath), true);
                    SetStatusText("File packed as " + path);
                }
                catch (OddByteArrayLengthException ex)
                {
                    SetStatusText("File cannot be packed");
                    DebugLogger.Error(ex.Message);
                    DebugLogger.Error(ex.StackTrace);
                }
                catch (Exception ex)
                {
                    SetStatusText("Failed to pack file");
                    DebugLogger.Error(ex.Message);
                    DebugLogger.Error(ex.StackTrace);
                }
                finally
                {
                    // Runs on success or failure, ending the countdown at once and restoring the
                    // overlay, so a failed pack is not retried.
                    PackingFrameCount = 0;
                    PackFilePath = string.Empty;
                    LoadingText.text = "Loading...";
                    ShowLoadingCanvas = false;
                }
            }
        }
    }

    private void DetermineImageWriteTime()
    {
        if (MeshObject != null)
        {
            // An empty path means no paint image is chosen; a path whose file has gone is cleared
            // so the poll stops checking it.
            if (!string.IsNullOrEmpty(ImageFilePath))
            {
                if (!File.Exists(ImageFilePath))
                {
                    ImageFilePath = string.Empty;
                    return;
                }

                DateTime writeTime = File.GetLastWriteTime(ImageFilePath);
                // A change is picked up only when no countdown runs, so edits made during a load
                // wait until the count is back at 0.
                if ((writeTime > LastImageWriteTime) && (LoadingFrameCount <= 0))
                {
                    LoadingText.text = "Loading image...";
                    ShowLoadingCanvas = true;
                    LoadingFrameCount = 15;
                }

                // The load runs five frames after the overlay is turned on, so the overlay is
                // drawn before LoadPaint blocks the frame.
                if (LoadingFrameCount == 10)
                {
                    try
                    {
                        LoadPaint();
                        // The stamp was read before the load, so a rewrite during the load still
                        // counts as newer on a later poll.
                        LastImageWriteTime = writeTime;
                        LoadingText.text = "Loading...";
                        ShowLoadingCanvas = false;
                    }
                    catch (Exception ex)
                    {
                        // Setting 11 makes the next frame's decrement land on 10 again, so the
                        // load is retried every frame until it stops throwing.
                        LoadingFrameCount = 11;
                        DebugLogger.Log(ex);
                    }
                }
            }
        }
    }

    private void LoadPaint()
    {
        try
        {
            SetStatusText("Loading image " + ImageFilePath);
            string loadImagePath = ImageFilePath;
            // psd, pdn and bmp files go through the external converter first; other files go
            // straight to LoadImage.
            if (ImageFilePath.EndsWith(".psd", StringComparison.OrdinalIgnoreCase) ||
                ImageFilePath.EndsWith(".pdn", StringComparison.OrdinalIgnoreCase) ||
                ImageFilePath.EndsWith(".bmp", StringComparison.OrdinalIgnoreCase))
            {
                loadImagePath = ConvertImage();
            }

            byte[] paintData = File.ReadAllBytes(loadImagePath);
            // LoadImage resizes the texture to the decoded image, so the 2x2 size given here does
            // not limit it.
            Texture2D paint = new Texture2D(2, 2);
            paint.LoadImage(paintData);
            // The same texture object goes to every paint renderer under the mesh.
            ApplyPaintToObject(MeshObject.transform, paint);
            LoadingCanvas.enabled = false;
            SetStatusText(string.Format("Image last loaded on {0:HH:mm:ss.fff}", DateTime.Now));
        }
        catch (Exception ex)
        {
            SetStatusError("Error in image load");
            DebugLogger.Error(ex.Message);
            DebugLogger.Error(ex.StackTrace);
            LastImageWriteTime = DateTime.Now;
        }
    }

    private void ApplyPaintToObject(Transform parentObject, Texture paint)
    {
        // Walks the whole hierarchy depth first. A child's renderer gets the paint when the object
        // being walked, its parent, has a name starting with paint, as the paint nodes MeshLoader
        // builds do for their Mesh children.
        foreach (Transform child in parentObject)
        {
            if (parentObject.name.StartsWith("paint", StringComparison.OrdinalIgnoreCase))
            {
                MeshRenderer renderer = child.gameObject.GetComponent<MeshRenderer>();
                // The texture it replaces sits on the paint renderers alone, so it is freed here
                // instead of piling up with every reload.
                Destroy(renderer.material.mainTexture);
                renderer.material.mainTexture = paint;
            }

            ApplyPaintToObject(child, paint);
        }
    }

    private string ConvertImage()
    {
        // The converter runs from its own folder and gets the image path in quotes, so a path with
        // spaces arrives as one argument.
        string workingDirectory = Path.GetDirectoryName(ExePath);
        ProcessStartInfo psi = new ProcessStartInfo()
        {
            FileName = ExePath,
            Arguments = "\"" + ImageFilePath + "\"",
            CreateNoWindow = true,
            WorkingDirectory = workingDirectory,
            UseShellExecute = false,
            RedirectStandardError = true,
            RedirectStandardOutput = true
        };


        using Process process = new Process() { StartInfo = psi };
        process.Start();
        // Both pipes are read while the converter runs, so neither can fill up and stall it.
        Task<string> error = process.StandardError.ReadToEndAsync();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();

        if (process.ExitCode != 0)
        {
            SetStatusError("Error in image conversion");
            DebugLogger.Log("Process Output:");
            DebugLogger.Log(output);
            DebugLogger.Log("Process Error:");
            DebugLogger.Log(error.Result);
        }
        // LoadPaint reads the converted image under this fixed name in the converter's folder.
        return Path.Combine(workingDirectory, "_temp_.png");
    }

    public void LoadFileBrowserForImage()
    {
        FileBrowser.Title = "Load paint image";
        FileBrowser.FileFilter = ".jpg;.bmp;.png;.pdn;.psd";
        FileBrowser.SearchType = FileSearchType.Image;
        FileBrowser.LoadDirectory();
        // Camera control is off while the browser is open and turned back on by CloseFileBrowser.
        CameraControl.IsActive = false;
        MenuCanvas.enabled = false;
        FileExplorerCanvas.enabled = true;
    }

    public void LoadFileBrowserForMesh()
    {
        FileBrowser.Title = "Load mesh file";
        FileBrowser.FileFilter = ".fbx;.cvp";
        FileBrowser.SearchType = FileSearchType.Mesh;
        FileBrowser.LoadDirectory();
        CameraControl.IsActive = false;
        MenuCanvas.enabled = false;
        FileExplorerCanvas.enabled = true;
    }

    public void LoadFileBrowserForPreset()
    {
        FileBrowser.Title = "Load Scene Preset";
        FileBrowser.FileFilter = ".json";
        // Presets open in the folder Start creates; image and mesh browsing keep the browser's
        // current directory.
        FileBrowser.CurrentDirectory = Path.GetFullPath("./ScenePresets");
        FileBrowser.SearchType = FileSearchType.PresetConfig;
        FileBrowser.LoadDirectory();
        CameraControl.IsActive = false;
        MenuCanvas.enabled = false;
        FileExplorerCanvas.enabled = true;
    }

    public void LoadShopSettings()
    {
    }

    public void LoadPostProcessingCanvas()
    {
        MenuCanvas.enabled = false;
        CameraControl.IsActive = false;
        PostProcessingCanvas.enabled = true;
    }

    public void AcceptFileBrowser()
    {
        switch (FileBrowser.SearchType)
        {
            case FileSearchType.Mesh:
                LoadingCanvas.enabled = true;
                if (MeshObject != null)
                {
                    Destroy(MeshObject);
                }
                MeshObject = MeshLoader.LoadMesh(FileBrowser.SelectedFile);
                // The box starts as a zero box at the origin, so the origin always lies inside the
                // final bounds.
                Bounds bounds = new Bounds(Vector3.zero, Vector3.zero);
                GetBounds(MeshObject.transform, ref bounds);
                // The camera goes to the extents scaled by 2, 3 and 4: extents (1, 0.5, 2) put it
                // at (2, 1.5, 8), and it then turns to face the mesh object's position.
                Vector3 newLocation = new Vector3(bounds.extents.x * 2, bounds.extents.y * 3, bounds.extents.z * 4);
                CameraControl.gameObject.transform.position = newLocation;
                CameraControl.gameObject.transform.LookAt(MeshObject.transform);
                // Resetting the stamp makes the next poll reapply the current paint image to the
                // new mesh's renderers.
                MarkImageToLoad();
                LoadingCanvas.enabled = false;
                break;
            case FileSearchType.Image:
                // The new path is assigned first, so MarkImageToLoad resets the stamp for the
                // chosen file and it loads whatever its write time.
                ImageFilePath = FileBrowser.SelectedFile;
                MarkImageToLoad();
                break;
            case FileSearchType.PresetConfig:
                PostProcessingMaster.LoadPresetFile(FileBrowser.SelectedFile);
                break;
        }
        CloseFileBrowser();
    }

    public void CancelFileBrowser()
    {
        CloseFileBrowser();
    }

    private void CloseFileBrowser()
    {
        FileExplorerCanvas.enabled = false;
        MenuCanvas.enabled = true;
        CameraControl.IsActive = true;
    }

    public void LoadPresetCanvas()
    {
        SaveScenePresetCanvas.enabled = true;
        MenuCanvas.enabled = false;
        FileExplorerCanvas.enabled = false;
    }

    public void CancelPresetSave()
    {
        SaveScenePresetCanvas.enabled = false;
        MenuCanvas.enabled = true;
    }

    public void OpenCloseConfirm()
    {
        CloseConfirmCanvas.enabled = true;
    }

    public void Quit()
    {
        Application.Quit();
    }

    public void CancelQuit()
    {
        CloseConfirmCanvas.enabled = false;
    }

    public void ClosePostProcessing()
    {
        PostProcessingCanvas.enabled = false;
        MenuCanvas.enabled = true;
        CameraControl.IsActive = true;
    }

    public void OnCameraControlChange()
    {
        switch (CameraControlMode.value)
        {
            // Index 0 selects orbiting and index 1 free movement; any other index leaves the mode
            // and the help text as they were.
            case 0:
                CameraControl.CameraControlType = CameraControlType.Fixed;
                ControlsText.text = "Click and drag the mouuse to orbit the camera.\r\nHold Shift and drag the mouse to pan the camera.\r\n\r\nUse the mouse wheel to zoom.\r\n\r\nPress M to toggle the menu overlay";
                break;
            case 1:
                CameraControl.CameraControlType = CameraControlType.Freeform;
                ControlsText.text = "Use the arrow keys to move the camera.\r\n\r\nUse the mouse wheel to zoom.\r\n\r\nPress M to toggle the menu overlay";
                break;
        }
    }

    public void SaveScenePreset()
    {
        // An empty name returns with the save canvas still open.
        if (string.IsNullOrEmpty(ScenePresetName.text))
        {
            return;
        }

        // The floor state and light angle are saved with the post processing settings.
        PostProcessingMaster.SavePresetFile(ScenePresetName.text, FloorToggle.isOn, LightingSlider.value);

        SaveScenePresetCanvas.enabled = false;
        MenuCanvas.enabled = true;
    }

    public void ToggleDrawOnTop()
    {
        WindowDrawer.ToggleOnTop();
    }

    public void ToggleFloor()
    {
        FloorObject.GetComponent<MeshRenderer>().enabled = FloorToggle.isOn;
        // The floor hides and stops casting shadows together, both following the toggle.
        FloorObject.GetComponent<MeshRenderer>().shadowCastingMode = FloorToggle.isOn
            ? UnityEngine.Rendering.ShadowCastingMode.On
            : UnityEngine.Rendering.ShadowCastingMode.Off;
    }

    public void SetLighting()
    {
        // The slider value is the light's pitch in degrees, with yaw fixed at -30: a value of 45
        // gives Euler(45, -30, 0).
        Light.transform.rotation = Quaternion.Euler(LightingSlider.value, -30, 0);
    }

    public void ClearStatusText()
    {
        StatusText.color = Color.white;
        StatusText.text = string.Empty;
    }

    public void SetStatusText(string message)
    {
        DebugLogger.Log(message);
        StatusText.color = Color.white;
        StatusText.text = message;
    }

    /// <summary>
    /// Like SetStatusText, it also writes to the log, but it logs as an error and shows the message
    /// in red.
    /// </summary>
    public void SetStatusError(string message)
    {
        DebugLogger.Error(message);
        StatusText.color = Color.red;
        StatusText.text = message;
    }

    /// <summary>
    /// Recursive: each renderer in the hierarchy grows the box by its world-space renderer.bounds.
    /// </summary>
    private void GetBounds(Transform transform, ref Bounds bounds)
    {
        if (transform.gameObject.TryGetComponent(out MeshRenderer renderer))
        {
            bounds.Encapsulate(renderer.bounds);
        }

        foreach (Transform child in transform)
        {
            GetBounds(child, ref bounds);
        }
    }

    public void MarkImageToLoad()
    {
        // With no path chosen nothing happens; if the file is missing, the path is cleared and the
        // stamp is left alone.
        if (!string.IsNullOrEmpty(ImageFilePath))
        {
            if (!File.Exists(ImageFilePath))
            {
                ImageFilePath = string.Empty;
                return;
            }
            LastImageWriteTime = new DateTime(1990, 1, 1);
        }
    }
}
