/*
 * Polls the injected input controller every frame and either quits the application or reloads the
 * scene named Gameplay.
 */
using Zenject;
using UnityEngine.SceneManagement;
using UnityEngine;

public class ApplicationInput : ITickable
{
    [Inject]
    private InputController _Input = null;

    public void Tick()
    {
        if (_Input.ExitGame) { ExitGame(); }
        if (_Input.Debug_ReloadMenu) { SceneManager.LoadScene("Gameplay"); }
    }

    private void ExitGame()
    {
        Application.Quit();
    }
}
