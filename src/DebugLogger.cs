using UnityEngine;

// Writes to the player's log, which Start's "Check logs" points the user at.
public static class DebugLogger
{
    public static void Log(object message)
    {
        Debug.Log(message);
    }

    public static void Error(string message)
    {
        Debug.LogError(message);
    }
}
