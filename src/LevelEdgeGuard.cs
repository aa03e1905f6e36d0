using UnityEngine;
using Photon.Pun;

// ExecuteInEditMode so that it runs
// in the editor, and not only in runtime.
[ExecuteInEditMode]
public class LevelEdgeGuard : MonoBehaviour
{
}
