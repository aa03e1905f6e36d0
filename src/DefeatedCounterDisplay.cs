/*
 * Holds the number of defeated players and, whenever it is set, writes it to the gameplay and
 * spectator texts, skipping either one that is unassigned.
 */
using UnityEngine;
using TMPro;

public class DefeatedCounterDisplay : MonoBehaviour
{
    public TMP_Text defeatedGameplayText;
    public TMP_Text defeatedSpectatorText;

    int defeatedPlayers = 0;

    public int GetDefeatedPlayersCount()
    {
        return defeatedPlayers;
    }

    public void SetDefeatedPlayersCount(int count)
    {
        defeatedPlayers = count;

        if (defeatedGameplayText)
        {
            defeatedGameplayText.SetText(defeatedPlayers.ToString());
        }

        if (defeatedSpectatorText)
        {
            defeatedSpectatorText.SetText(defeatedPlayers.ToString());
        }
    }
}
