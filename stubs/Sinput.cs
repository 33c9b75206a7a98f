// Replacement for the Sinput input library: the same control names, read from the engine's Input.
using UnityEngine;

public static class Sinput
{
    public static bool GetButton(string controlName) => Input.GetButton(controlName);
    public static bool GetButtonDown(string controlName) => Input.GetButtonDown(controlName);
    public static bool GetButtonUp(string controlName) => Input.GetButtonUp(controlName);
    public static float GetAxis(string controlName) => Input.GetAxis(controlName);
}
