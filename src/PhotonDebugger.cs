/*
 * Keeps static tallies of reported network messages, per category and in total, shared by every
 * instance, and each frame writes them into the attached text, total first and then one category
 * per line.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Counts the network messages the game sends, by category and in all.
/// </summary>
public class PhotonDebugger : MonoBehaviour
{
    private static Dictionary<string, int> messageCounts = new Dictionary<string, int>();
    private static int totalMessages = 0;

    public Text debugText;

    public static void IncrementNumberOfMessages(string category)
    {
        // A category not seen before leaves count at 0, so its first report stores 1.
        messageCounts.TryGetValue(category, out int count);
        messageCounts[category] = count + 1;
        totalMessages++;
    }

    void Update()
    {
        if (debugText)
        {
            string text = "Messages: " + totalMessages;
            foreach (KeyValuePair<string, int> entry in messageCounts)
            {
                text += "\n" + entry.Key + ": " + entry.Value;
            }
            debugText.text = text;
        }
    }
}
