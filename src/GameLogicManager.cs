using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;

/// <summary>
/// Ends the round once the match has started and one player or none remains, and takes everyone
/// back to the lobby.
/// </summary>
public class GameLogicManager : MonoBehaviour
{
    private RoundOverDisplay roundOverDisplay;
    private PlayersRemainingDisplay playersRemainingDisplay;

    void Start()
    {
        roundOverDisplay = GetComponent<RoundOverDisplay>();
        playersRemainingDisplay = GetComponent<PlayersRemainingDisplay>();
    }

    void Update()
    {
        if (!StartMatch.matchStarted || roundOverDisplay.IsRoundOver())
        {
            return;
        }

        // -1 means not counted yet (offline, or no frame in a room so far).
        int remainingPlayers = playersRemainingDisplay.GetRemainingPlayers();
        if (remainingPlayers != -1 && remainingPlayers <= 1)
        {
            roundOverDisplay.ShowWinner();
        }
    }

    public void ReturnToLobby()
    {
        if (PhotonNetwork.IsConnected)
        {
            PhotonNetwork.LeaveRoom();
        }
        SceneManager.LoadScene("Launcher");
    }
}
