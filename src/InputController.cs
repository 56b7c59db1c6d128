using UnityEngine;

/// <summary>
/// The game's input: keys read from UnityEngine.Input under the names the gameplay code uses.
/// </summary>
public sealed class InputController
{
    public bool ExitGame { get { return Input.GetKeyDown(KeyCode.Escape); } }
    public bool Debug_ReloadMenu { get { return Input.GetKeyDown(KeyCode.F5); } }
    public bool BlessingDown { get { return Input.GetKeyDown(KeyCode.Space); } }
    public bool BlessingUp { get { return Input.GetKeyUp(KeyCode.Space); } }
    public bool AnyKeyDown { get { return Input.anyKeyDown; } }

    /// <summary>
    /// W/A/S/D or the arrows, as x (right) and y (forward), each -1, 0 or 1.
    /// </summary>
    public Vector2 Movement
    {
        get
        {
            float x = Axis(KeyCode.D, KeyCode.RightArrow) - Axis(KeyCode.A, KeyCode.LeftArrow);
            float y = Axis(KeyCode.W, KeyCode.UpArrow) - Axis(KeyCode.S, KeyCode.DownArrow);
            return new Vector2(x, y);
        }
    }

    private static float Axis(KeyCode key, KeyCode alternative)
    {
        return Input.GetKey(key) || Input.GetKey(alternative) ? 1.0f : 0.0f;
    }
}
