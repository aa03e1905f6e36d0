/*
 * Pressing Escape flips paused and shows or hides the pause panel to match.
 */
using UnityEngine;

public class PauseAndQuit : MonoBehaviour
{
    public bool paused;
    public GameObject pausePanel;

    void Update()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            paused = !paused;
            pausePanel.SetActive(paused);
        }
    }
}
