using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>Simple GUI to select a channel to view and to send messages to.</summary>
/// <remarks>The channel selector can be used for private and public chats.</remarks>
public class ChannelSelector : MonoBehaviour, IPointerClickHandler
{
    public string Channel;

    public void SetChannel(string channel)
    {
        // Also writes the name onto the child Text so the button label matches the channel.
        this.Channel = channel;
        GetComponentInChildren<Text>().text = this.Channel;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Asks the first ChatGui found in the scene to show this button's channel.
        FindObjectOfType<ChatGui>().ShowChannel(this.Channel);
    }
}
