using UnityEngine;

/// <summary>
/// The island map: opened for the drop, where a left click pins the landing spot, and toggled with
/// M during play.
/// </summary>
public class MapScript : MonoBehaviour
{
    public static bool toggleMap = false;

    public GameObject mapDisplay;
    public RectTransform pin;
    /// <summary>
    /// World units the map shows from edge to edge, centred on this object.
    /// </summary>
    public float mapSize = 1200;

    private bool choosingDrop = false;
    private bool pinPlaced = false;
    private Vector2 pinPoint;

    void Awake()
    {
        toggleMap = false;
    }

    void Update()
    {
        if (choosingDrop)
        {
            if (Input.GetMouseButtonDown(0))
            {
                pinPoint = new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.height);
                pinPlaced = true;
                if (pin)
                {
                    pin.gameObject.SetActive(true);
                    pin.anchoredPosition = new Vector2(Input.mousePosition.x, Input.mousePosition.y);
                }
            }
        }
        else if (StartMatch.matchStarted && Input.GetKeyDown(KeyCode.M))
        {
            toggleMap = !toggleMap;
            mapDisplay.SetActive(toggleMap);
        }
    }

    public void OpenMapForPlayerToChooseLocationForDrop()
    {
        choosingDrop = true;
        pinPlaced = false;
        toggleMap = true;
        mapDisplay.SetActive(true);
    }

    public void CloseMapForPlayerToChooseLocationForDrop()
    {
        choosingDrop = false;
        toggleMap = false;
        mapDisplay.SetActive(false);
    }

    public bool HasPinBeenPlaced()
    {
        return pinPlaced;
    }

    public Vector3 GetWorldPositionOfPin()
    {
        return new Vector3(transform.position.x + (pinPoint.x - 0.5f) * mapSize, 0, transform.position.z + (pinPoint.y - 0.5f) * mapSize);
    }
}
