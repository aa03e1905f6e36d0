/*
 * Empty component marked to run in edit mode as well as play mode.
 */
using UnityEngine;

[ExecuteAlways]
public class EditorLightToggleScript : MonoBehaviour
{
}
