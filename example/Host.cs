// The start: plays the Unity engine's part for the viewer's scripts. It builds the scene they look
// up, runs the frames and turns typed commands into the clicks, keys and drags a user gives.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using Object = UnityEngine.Object;

public class Host
{
    // Each slider's name, range and starting value, as the scene's inspector holds them.
    private const string SliderSettings =
        "AmbientOcclusionIntensity 0 4 0.5,AmbientOcclusionThickness 1 10 1,BloomIntensity 0 20 1," +
        "BloomThreshold 0 10 1,BloomSoftKnee 0 1 0.5,BloomClamp 0 65472 65472,BloomDiffusion 1 10 7," +
        "BloomAnamorphicRatio -1 1 0,ChromAbIntensity 0 1 0.1,DOFFocusDistance 0.1 50 10,DOFAperture 0.1 32 5.6," +
        "DOFFocalLength 1 300 50,DOFMaxBlurSize 0 3 1,GrainIntensity 0 1 0.5,GrainSize 0.3 3 1," +
        "GrainLuminanceContribution 0 1 0.8,LensDistortionIntensity -100 100 0,LensDistortionXMultiplier 0 1 1," +
        "LensDistortionYMultiplier 0 1 1,LensDistortionCenterX -1 1 0,LensDistortionCenterY -1 1 0," +
        "LensDistortionScale 0.01 5 1,VignetteCenterX 0 1 0.5,VignetteCenterY 0 1 0.5,VignetteIntensity 0 1 0.3," +
        "VignetteSmoothness 0.01 1 0.2,VignetteRoundness 0 1 1,Lighting 0 90 50";

    public readonly GameMaster GameMaster;
    public readonly PostProcessingMaster PostProcessingMaster;
    public bool HasQuit;
    /// <summary>
    /// Scripts whose Start has run. Each gets Start once, in the first frame it is found enabled.
    /// </summary>
    private readonly HashSet<MonoBehaviour> Started = new HashSet<MonoBehaviour>();

    public Host()
    {
        // A player runs in its own folder, where the converter and the presets live.
        Directory.SetCurrentDirectory(AppContext.BaseDirectory);
        // Empties the scene first, so the scripts' lookups find only the objects built below.
        foreach (GameObject old in Object.FindObjectsOfType<GameObject>())
        {
            Object.Destroy(old);
        }
        Application.quitting += () => HasQuit = true;

        GameMaster = new GameObject("GameMaster").AddComponent<GameMaster>();
        GameObject camera = new GameObject("Main Camera");
        camera.AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 1, -10);
        GameMaster.CameraControl = camera.AddComponent<CameraControl>();
        GameMaster.FileExplorerCanvas = new GameObject("FileExplorerCanvas").AddComponent<Canvas>();
        GameMaster.FileBrowser = GameMaster.FileExplorerCanvas.gameObject.AddComponent<FileBrowser>();
        GameMaster.NoCullingShader = Shader.Find("Custom/NoCulling");
        GameMaster.NoCullingTransparentShader = Shader.Find("Custom/NoCullingTransparent");
        GameObject volume = new GameObject("PostProcessing");
        PostProcessingMaster = volume.AddComponent<PostProcessingMaster>();
        PostProcessingMaster.Volume = volume.AddComponent<PostProcessVolume>();
        GameMaster.PostProcessingMaster = PostProcessingMaster;
        GameMaster.FloorObject = new GameObject("Floor");
        GameMaster.FloorObject.AddComponent<MeshRenderer>();
        GameMaster.Light = new GameObject("Directional Light");
        GameMaster.Light.transform.rotation = Quaternion.Euler(50, -30, 0);
        // Not stored: it is only there to be found in the scene.
        new GameObject("btn_PackFile");
        // These fill only fields that are still null, so they must follow the assignments above,
        // whose objects are kept.
        AddControls(GameMaster);
        AddControls(PostProcessingMaster);
        AddControls(GameMaster.FileBrowser);

        foreach (string setting in SliderSettings.Split(','))
        {
            // Skip(1) drops the name. The invariant culture keeps the dot as the decimal point
            // whatever the machine's locale.
            float[] numbers = setting.Split(' ').Skip(1).Select(n => float.Parse(n, CultureInfo.InvariantCulture)).ToArray();
            Slider slider = (Slider)Control(setting.Split(' ')[0] + "Slider");
            // The range is set before the value, as a slider clamps its value to the range it has
            // when set.
            slider.minValue = numbers[0];
            slider.maxValue = numbers[1];
            slider.value = numbers[2];
        }
        // With the range 0 to 3, this leaves only the steps 0, 1, 2 and 3.
        PostProcessingMaster.DOFMaxBlurSizeSlider.wholeNumbers = true;
        // This is set before the listener is added, so turning the floor on here does not call
        // ToggleFloor.
        GameMaster.FloorToggle.isOn = true;
        GameMaster.FloorToggle.onValueChanged.AddListener(on => GameMaster.ToggleFloor());
        GameMaster.LightingSlider.onValueChanged.AddListener(value => GameMaster.SetLighting());
        GameMaster.CameraControlMode.onValueChanged.AddListener(index => GameMaster.OnCameraControlChange());
        // The scene's help text starts as the one for the dropdown's first mode.
        GameMaster.OnCameraControlChange();
        // Gives every script its Start and one Update before the first command.
        RunFrames(1);
    }

    // Every control the script's inspector leaves empty gets an object of its own.
    private static void AddControls(object script)
    {
        // Only public fields of a Component type are filled, and each new object takes the field's
        // name.
        foreach (FieldInfo field in script.GetType().GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
        {
            if (field.GetValue(script) == null)
            {
                MethodInfo add = typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(field.FieldType);
                field.SetValue(script, add.Invoke(new GameObject(field.Name), null));
            }
        }
    }

    private object Control(string name)
    {
        // GameMaster is searched first, so a name both scripts use gives GameMaster's control. An
        // unknown name or an empty field throws ArgumentException, which Execute shows as a
        // message.
        FieldInfo field = typeof(GameMaster).GetField(name) ?? typeof(PostProcessingMaster).GetField(name);
        return field?.GetValue(field.DeclaringType == typeof(GameMaster) ? GameMaster : PostProcessingMaster)
            ?? throw new ArgumentException("No control named " + name);
    }

    public void RunFrames(int count)
    {
        for (int frame = 0; frame < count; frame++)
        {
            // The list is taken once per frame, so a script made during the frame gets its Start
            // and Update in the next one. Every new script's Start runs before any Update.
            MonoBehaviour[] behaviours = Object.FindObjectsOfType<MonoBehaviour>().Where(b => b.enabled).ToArray();
            foreach (MonoBehaviour behaviour in behaviours.Where(b => Started.Add(b)))
            {
                Call(behaviour, "Start");
            }
            foreach (MonoBehaviour behaviour in behaviours)
            {
                Call(behaviour, "Update");
            }
            // Presses and axes last one frame. Held keys and buttons stay until the command that
            // set them ends.
            Input.KeysPressed.Clear();
            Input.Axes.Clear();
        }
    }

    // As the engine does, an exception from a script is logged and the frame goes on.
    private static void Call(object target, string method)
    {
        try
        {
            // A missing method is skipped. Private methods count, as the engine calls them too.
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(target, null);
        }
        catch (TargetInvocationException ex)
        {
            Debug.LogError(ex.InnerException);
        }
    }

    /// <summary>
    /// Runs one typed command and returns what the user sees when it changed.
    /// </summary>
    public string Execute(string line)
    {
        // "set LightingSlider 30" gives the verb "set", the argument "LightingSlider 30" and the
        // values "LightingSlider" and "30".
        string[] words = line.Trim().Split(' ', 2);
        string argument = words.Length > 1 ? words[1].Trim() : string.Empty;
        string[] values = argument.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Taken before the command so that an unchanged view gives an empty string. A show command
        // always returns its text.
        string seen = Show(string.Empty);
        try
        {
            if (words[0] == "show")
            {
                return Show(argument);
            }
            Run(words[0], argument, values);
        }
        catch (Exception ex) when (ex is ArgumentException || ex is FormatException || ex is IndexOutOfRangeException)
        {
            return ex.Message + "\n";
        }
        string now = Show(string.Empty);
        return now == seen ? string.Empty : now;
    }

    private void Run(string verb, string argument, string[] values)
    {
        switch (verb)
        {
            case "click":
                // Only public methods of GameMaster count as buttons.
                if (typeof(GameMaster).GetMethod(argument) == null)
                {
                    throw new ArgumentException("No button calls " + argument);
                }
                Call(GameMaster, argument);
                RunFrames(1);
                break;
            case "key":
                // Enum.Parse is case-sensitive. The key is pressed in the first frame only and
                // held through all of them, so "key UpArrow 10" gives one press and ten held
                // frames.
                KeyCode key = Enum.Parse<KeyCode>(values[0]);
                Input.KeysPressed.Add(key);
                Input.KeysHeld.Add(key);
                RunFrames(values.Length > 1 ? int.Parse(values[1]) : 1);
                Input.KeysHeld.Remove(key);
                break;
            case "drag":
                // Button 0 is held and the axes are set for one frame. Shift, when asked for, is
                // held for the same frame.
                Input.MouseButtonsHeld.Add(0);
                if (values.Contains("shift"))
                {
                    Input.KeysHeld.Add(KeyCode.LeftShift);
                }
                Input.Axes["Mouse X"] = float.Parse(values[0], CultureInfo.InvariantCulture);
                Input.Axes["Mouse Y"] = float.Parse(values[1], CultureInfo.InvariantCulture);
                RunFrames(1);
                Input.MouseButtonsHeld.Clear();
                Input.KeysHeld.Remove(KeyCode.LeftShift);
                break;
            case "wheel":
                Input.Axes["Mouse ScrollWheel"] = float.Parse(argument, CultureInfo.InvariantCulture);
                RunFrames(1);
                break;
            case "set":
                object control = Control(values[0]);
                // This is the rest of the argument after the name, with inner spaces kept, so an
                // input field can take text that has spaces.
                string value = argument.Substring(values[0].Length).Trim();
                // A user can't change a disabled control, so neither can a command.
                if (control is Behaviour behaviour && !behaviour.enabled)
                {
                    throw new ArgumentException(values[0] + " is disabled");
                }
                try
                {
                    // A control of any other type is left as it is, and the frame still runs.
                    switch (control)
                    {
                        case Toggle toggle:
                            toggle.isOn = bool.Parse(value);
                            break;
                        case Slider slider:
                            slider.value = float.Parse(value, CultureInfo.InvariantCulture);
                            break;
                        case TMP_Dropdown dropdown:
                            dropdown.value = int.Parse(value);
                            break;
                        case TMP_InputField field:
                            field.text = value;
                            break;
                    }
                }
                // A script that throws is logged, as the engine does; a mistyped value is the user's to see.
                catch (Exception ex) when (!(ex is FormatException))
                {
                    Debug.LogError(ex);
                }
                RunFrames(1);
                break;
            case "choose":
                GameMaster.FileBrowser.ChooseEntry(argument);
                RunFrames(1);
                break;
            case "frames":
                RunFrames(int.Parse(argument));
                break;
            default:
                throw new ArgumentException("Commands: click METHOD, key KEY [FRAMES], drag DX DY [shift], wheel AMOUNT, set FIELD VALUE, choose ENTRY, frames N, show [FIELD|camera]");
        }
    }

    /// <summary>
    /// What the user sees: the status line, the open canvases and the file browser's list, or one
    /// control or the camera's pose.
    /// </summary>
    public string Show(string what)
    {
        Transform camera = GameMaster.CameraControl.transform;
        switch (what)
        {
            case "":
                // Lists only the canvases held in GameMaster's public fields, in field order, by
                // object name.
                string open = string.Join(", ", typeof(GameMaster).GetFields().Select(f => f.GetValue(GameMaster)).OfType<Canvas>().Where(c => c.enabled).Select(c => c.name));
                string browser = GameMaster.FileExplorerCanvas.enabled
                    ? GameMaster.FileBrowser.TitleText.text + " in " + GameMaster.FileBrowser.CurrentDirectory + "\n" + GameMaster.FileBrowser.EntriesText.text + "\n"
                    : string.Empty;
                return "Status: " + GameMaster.StatusText.text + "\nOpen: " + open + "\n" + browser;
            case "camera":
                return "Camera at " + camera.position + " looking along " + camera.forward + "\n";
            default:
                object control = Control(what);
                // Any other control is shown by its own ToString.
                object shown = control switch
                {
                    TMP_Text text => text.text,
                    TMP_InputField field => field.text,
                    Toggle toggle => toggle.isOn,
                    Slider slider => slider.value,
                    TMP_Dropdown dropdown => dropdown.value,
                    Image image => image.color,
                    _ => control,
                };
                return what + ": " + shown + "\n";
        }
    }
}
