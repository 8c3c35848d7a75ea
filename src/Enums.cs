/*
 * Declares two enums, one for file kinds to search and one for camera control modes.
 */
using UnityEngine;

public enum FileSearchType
{
    Image,
    Mesh,
    PresetConfig,
}

public enum CameraControlType
{
    Fixed,
    Freeform,
}
