/*
 * In the scene named "GameIsland", switches off this object's collider every frame, in edit mode
 * too. On an object named "Bounds Box" it also switches off each child's collider, so every child
 * is expected to have one.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[ExecuteInEditMode]
public class TurnOffBounds : MonoBehaviour
{
    void Update()
    {
        if (SceneManager.GetActiveScene().name == "GameIsland") {
            if (this.gameObject.GetComponent<Collider>())
            {
                if (this.gameObject.GetComponent<Collider>().enabled)
                {
                    this.gameObject.GetComponent<Collider>().enabled = false;
                }
            }
            if (this.gameObject.name == "Bounds Box")
            {
                if (this.transform.childCount > 0)
                {
                    foreach (Transform childTransform in this.transform)
                    {
                        if (childTransform.GetComponent<Collider>().enabled)
                        {
                            childTransform.GetComponent<Collider>().enabled = false;
                        }
                    }
                }
            }
        }
    }
}
