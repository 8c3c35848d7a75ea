// Stand-in for the Unity engine: the player, input, logging and JSON.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace UnityEngine
{
    public static class Application
    {
        public static int targetFrameRate;
        public static bool runInBackground;
        public static event Action quitting;

        public static string dataPath => AppContext.BaseDirectory.TrimEnd('/', '\\');

        /// <summary>
        /// Here this only raises quitting and returns, whereas the engine's player also ends the
        /// program.
        /// </summary>
        public static void Quit()
        {
            quitting?.Invoke();
        }
    }

    /// <summary>
    /// Only a few keys are listed, and their values are not the engine's key codes.
    /// </summary>
    public enum KeyCode
    {
        M,
        Print,
        UpArrow,
        DownArrow,
        LeftArrow,
        RightArrow,
        LeftShift,
        RightShift,
    }

    // The host fills these before each frame and clears the presses and axes after it.
    public static class Input
    {
        public static readonly HashSet<KeyCode> KeysPressed = new HashSet<KeyCode>();
        public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
        public static readonly HashSet<int> MouseButtonsHeld = new HashSet<int>();
        public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();

        public static bool GetKeyDown(KeyCode key) => KeysPressed.Contains(key);
        public static bool GetKey(KeyCode key) => KeysHeld.Contains(key);
        public static bool GetMouseButton(int button) => MouseButtonsHeld.Contains(button);
        public static float GetAxis(string axisName) => Axes.GetValueOrDefault(axisName);
    }

    // The player's log goes to the standard error stream.
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Error.WriteLine(message);
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + message);
        }
    }

    // The engine's rules: public fields only, and a field of a class type is never null.
    public static class JsonUtility
    {
        public static string ToJson(object obj)
        {
            return Write(obj, obj.GetType()).ToJsonString();
        }

        public static T FromJson<T>(string json)
        {
            return (T)Read(JsonNode.Parse(json), typeof(T));
        }

        private static bool IsValue(Type type) => type.IsPrimitive || type.IsEnum || type == typeof(string);

        private static JsonNode Write(object obj, Type type)
        {
            if (IsValue(type))
            {
                return JsonSerializer.SerializeToNode(obj, type);
            }
            JsonObject node = new JsonObject();
            obj ??= Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                node[field.Name] = Write(field.GetValue(obj), field.FieldType);
            }
            return node;
        }

        private static object Read(JsonNode node, Type type)
        {
            if (IsValue(type))
            {
                return node.Deserialize(type);
            }
            object obj = Activator.CreateInstance(type);
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
            {
                JsonNode value = node?[field.Name];
                if (value != null || !IsValue(field.FieldType))
                {
                    field.SetValue(obj, Read(value, field.FieldType));
                }
            }
            return obj;
        }
    }
}
