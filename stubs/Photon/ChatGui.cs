// Stand-in for Photon Chat's demo window (not Photon's code): only the channel shown.
using UnityEngine;
using UnityEngine.UI;

public class ChatGui : MonoBehaviour
{
    public Text CurrentChannelText;
    public string selectedChannelName;

    public void ShowChannel(string channelName)
    {
        selectedChannelName = channelName;
        if (CurrentChannelText) CurrentChannelText.text = channelName;
    }
}
