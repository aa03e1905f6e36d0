using UnityEngine;
using UnityEngine.UI;
public class LoadingScreenAnimation : MonoBehaviour
{
    private Image img;
    private SpriteRenderer sprite;
    // Start is called before the first frame update
    void Start()
    {
        img = GetComponent<Image>();
        sprite = GetComponent<SpriteRenderer>();
    }
    // Update is called once per frame
    void Update()
    {
        // Copies the animated sprite's current frame every frame, so the UI image follows it.
        img.sprite = sprite.sprite;
        // image = sprite

    }
}
