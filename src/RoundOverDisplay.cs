/*
 * Ends the round once. ShowWinner marks the round over, takes the first room player whose
 * "remaining" property is true as the winner, and finds that player's PlayerBase by actor number.
 * After a 3 second real-time delay it frees the cursor, switches to the GameOver canvas, puts the
 * winner into spectating, and shows the win message only on the winner's own client. After 30 more
 * seconds it asks the Game Manager to return to the lobby.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using Photon.Pun;

public class RoundOverDisplay : MonoBehaviour
{
    bool roundOver;
    public CanvasHandler canvasHandler;
    public TMP_Text resultText;

    public bool IsRoundOver()
    {
        return roundOver;
    }

    public void ShowWinner()
    {
        // Repeated calls return here, so the results sequence starts only once.
        if (roundOver) { return; }

        roundOver = true;

        Photon.Realtime.Player winner = GetWinningPhotonPlayer();

        // A missing winner is only logged; the results still run, and every client then shows the
        // losing message.
        if (winner == null)
        {
            Debug.LogError("no photonView found");
        }

        PlayerBase winningPlayer = GetWinningPlayerBase(winner);

        StartCoroutine(DisplayResults(winningPlayer));
    }

    IEnumerator DisplayResults(PlayerBase player)
    {
        // Real-time waits keep running even when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(3.0f);

        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;

        canvasHandler.SetCanvasAsActive(CanvasHandler.CanvasType.GameOver);

        if (player)
        {
            player.SetSpectating(true);
        }

        string result = "";

        if (player && player.photonView && player.photonView.IsMine)
        {
            result += "#1\nCongratulations!";
        }
        else
        {
            result += "Better luck next time!";
        }

        if (resultText)
        {
            resultText.SetText(result);
        }

        yield return new WaitForSecondsRealtime(30.0f);

        GameObject.FindGameObjectWithTag("Game Manager").GetComponent<GameLogicManager>().ReturnToLobby();
    }

    Photon.Realtime.Player GetWinningPhotonPlayer()
    {
        if (PhotonNetwork.IsConnected && PhotonNetwork.CurrentRoom != null)
        {
            // If more than one player is still marked remaining, the first one in the dictionary's
            // enumeration order is taken as the winner.
            foreach (KeyValuePair<int, Photon.Realtime.Player> player in PhotonNetwork.CurrentRoom.Players)
            {
                object remBool;

                if (player.Value.CustomProperties.TryGetValue("remaining", out remBool) && (bool)remBool)
                {
                    return player.Value;
                }
            }
        }

        return null;
    }

    PlayerBase GetWinningPlayerBase(Photon.Realtime.Player photonPlayer)
    {
        if (photonPlayer == null)
        {
            Debug.LogError("not supplied a photonPlayer!");
            return null;
        }

        foreach (GameObject playerObj in GameObject.FindGameObjectsWithTag("Player"))
        {
            PlayerBase playerBase = playerObj.GetComponent<PlayerBase>();

            // Players are matched by the owner actor number of their view, and players without a
            // view are skipped.
            if (playerBase.photonView && playerBase.photonView.OwnerActorNr == photonPlayer.ActorNumber)
            {
                return playerBase;
            }
        }

        Debug.LogError("could not find winning player!");
        return null;
    }
}
