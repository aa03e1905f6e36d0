/*
 * Each frame while in a Photon room, counts the room's players whose "remaining" custom property
 * is true and writes that count to the gameplay and spectator labels, either of which may be left
 * unset. The count stays -1 until the first frame in a room and keeps its last value after
 * leaving.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Photon.Pun;

public class PlayersRemainingDisplay : MonoBehaviour
{
    public TMP_Text playersRemainingGameplayText;
    public TMP_Text playersRemainingSpectatorText;

    int remainingPlayers = -1;

    // Update is called once per frame
    void Update()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null)
        {
            Dictionary<int, Photon.Realtime.Player> players = PhotonNetwork.CurrentRoom.Players;

            this.remainingPlayers = 0;

            //foreach player, check their remaining
            foreach (KeyValuePair<int, Photon.Realtime.Player> player in players)
            {
                object remBool;

                // Players who have not set the property yet are not counted.
                if (player.Value.CustomProperties.TryGetValue("remaining", out remBool))
                {
                    if ((bool)remBool)
                    {
                        this.remainingPlayers++;
                    }
                }
            }

            if (playersRemainingGameplayText)
            {
                playersRemainingGameplayText.SetText(this.remainingPlayers.ToString());
            }

            if (playersRemainingSpectatorText)
            {
                playersRemainingSpectatorText.SetText(this.remainingPlayers.ToString());
            }
        }
    }

    /// <summary>
    /// Returns the count from the last frame spent in a room, or -1 before that.
    /// </summary>
    public int GetRemainingPlayers()
    {
        return this.remainingPlayers;
    }
}
