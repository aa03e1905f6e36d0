/*
 * Trigger zone that shows the tutorial text numbered tootNum on the scene's TutorialIsland while a
 * Player-tagged collider is inside, and passes -1 when it leaves.
 */
using UnityEngine;

public class PopUpPrompt : MonoBehaviour
{
    public int tootNum;
    public TutorialIsland island;

    void Awake()
    {
        island = FindObjectOfType<TutorialIsland>();
    }

    void OnTriggerEnter(Collider col)
    {
        if (col.tag == "Player")
        {
            island.ActivateText(tootNum);
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.tag == "Player")
        {
            island.ActivateText(-1);
        }
    }
}
