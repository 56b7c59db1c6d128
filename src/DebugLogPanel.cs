/*
 * Mirrors each Unity log message into a UI Text by subscribing in Start and unsubscribing in
 * OnDestroy, then resets the scrollbar to 0 after each append.
 */
using UnityEngine;
using UnityEngine.UI;

public class DebugLogPanel : MonoBehaviour
{
    [SerializeField] private Text _text;
    [SerializeField] private Scrollbar _verticalScrollbar;

    private void Start()
    {
        Application.logMessageReceived += HandleLog;
    }

    private void OnDestroy()
    {
        Application.logMessageReceived -= HandleLog;
    }

    private void HandleLog(string message, string stackTrace, LogType type)
    {
        _text.text += message + "\n";
        _verticalScrollbar.value = 0f;
    }
}
