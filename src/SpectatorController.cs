/*
 * Lets the local client cycle a camera between remote players once spectating is under way, using
 * Photon view IDs to track whom it is watching. Update refreshes the tagged player list each frame
 * while spectating and maps A and D to SwitchSpectate, which finds the current target by view ID
 * and passes a neighbour to SpectatePlayer. SpectatePlayer moves the spectating flag from the old
 * target's PlayerBase to the new one and retargets the camera. IsCurrentlySpectatingPlayer reads
 * that same flag back.
 */
using UnityEngine;
using Photon.Pun;

public class SpectatorController : MonoBehaviour
{
    /// <summary>
    /// Found once in Start as the first child of the object tagged "Camera Pivot", so that child
    /// must carry BasicCameraBehaviour.
    /// </summary>
    private BasicCameraBehaviour basicCameraBehaviour;
    private GameObject player;
    private GameObject spectatedPlayer;

    /// <summary>
    /// Set only by IsCurrentlyPlaying once it finds the networked player this client owns, letting
    /// later calls skip the tag search while that object still exists.
    /// </summary>
    private bool localPlayerFound = false;

    //Spectating
    GameObject[] playerObjs;
    /// <summary>
    /// View ID of the player now watched; SwitchSpectate uses it to find the current position in
    /// playerObjs.
    /// </summary>
    private int currentSpectatingPlayerViewID;

    private void Start()
    {
        Transform cameraPivot = GameObject.FindGameObjectWithTag("Camera Pivot").transform;

        basicCameraBehaviour = cameraPivot.GetChild(0).GetComponent<BasicCameraBehaviour>();
    }

    private void Update()
    {
        if (IsCurrentlySpectatingPlayer())
        {
            // Refreshed every frame so players who join or are destroyed show up in the cycle
            // order.
            playerObjs = GameObject.FindGameObjectsWithTag("Player");

            if (Input.GetKeyDown(KeyCode.A))
            {
                SwitchSpectate(true);
            }

            if (Input.GetKeyDown(KeyCode.D))
            {
                SwitchSpectate(false);
            }
        }
    }

    /// <summary>
    /// Picks the neighbour of the current target in playerObjs, wrapping at both ends. With three
    /// players and the current one at index 2, D gives index 0; with the current one at index 0, A
    /// gives index 2.
    /// </summary>
    public void SwitchSpectate(bool left) {
        if (left)
        {
            // Holds the last entry that had a PlayerBase, so objects without one are skipped when
            // stepping back.
            PlayerBase previousPlayer = null;
            for (int i = 0; i < playerObjs.Length; i++)
            {
                PlayerBase player = playerObjs[i].GetComponent<PlayerBase>();
                if (player)
                {
                    if (player.photonView)
                    {
                        if (player.photonView.ViewID == currentSpectatingPlayerViewID)
                        {
                            // We found the correct player, spectate the previous player.
                            if (previousPlayer)
                            {
                                SpectatePlayer(previousPlayer.transform);
                            }
                            else // The player before the current one was actually the last one in the loop. (Go to the other end of the array)
                            {
                                SpectatePlayer(playerObjs[playerObjs.Length-1].transform);
                            }
                            break; // Exit loop.
                        }
                    }
                    previousPlayer = player;
                }
            }
        } else {
            for (int i = 0; i < playerObjs.Length; i++)
            {
                PlayerBase player = playerObjs[i].GetComponent<PlayerBase>();
                if (player)
                {
                    if (player.photonView)
                    {
                        if (player.photonView.ViewID == currentSpectatingPlayerViewID)
                        {
                            // Steps forward by raw index, so the next entry is taken whether or
                            // not it has a PlayerBase.
                            if (playerObjs.Length - 1 != i)
                            {
                                SpectatePlayer(playerObjs[i + 1].transform);
                            } else { // No players left, so go back to start.
                                SpectatePlayer(playerObjs[0].transform);
                            }
                            break; // Exit loop.
                        }
                    }
                }
            }
        }
    }

    public void SpectateAnyPlayer()
    {
        // Lets PlayerBase choose the target; a null result leaves the camera unchanged because
        // SpectatePlayer ignores it.
        Transform playerTransform = PlayerBase.GetNewCameraTargetTransform();
        SpectatePlayer(playerTransform);
    }

    public void SpectatePlayer(Transform playerTransform)
    {
        if (playerTransform)
        {
            // Clears the flag on the previous target first, so at most one player is marked as
            // spectated by this controller.
            if (spectatedPlayer)
            {
                spectatedPlayer.GetComponent<PlayerBase>().SetSpectating(false); // Not spectating anymore.
            }
            spectatedPlayer = playerTransform.gameObject;
            PlayerBase playerBase = playerTransform.GetComponent<PlayerBase>();
            playerBase.SetSpectating(true); // Set as spectator.
            // Stored so SwitchSpectate can find this player again when the list is rebuilt.
            currentSpectatingPlayerViewID = playerBase.photonView.ViewID;

            basicCameraBehaviour.ChangeCameraTarget(playerTransform);
        }
    }

    /// <summary>
    /// Returns whether this client has a live player object of its own.
    /// </summary>
    public bool IsCurrentlyPlaying()
    {
        if (localPlayerFound)
        {
            if (player)
            {
                return true;
            }
        }

        // Offline, the first object tagged "Player" is taken as the local player, with no
        // ownership check.
        if (!PhotonNetwork.IsConnected)
        {
            player = GameObject.FindGameObjectWithTag("Player");
            return player != null;
        }

        GameObject[] playerObjs = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject playerObj in playerObjs)
        {
            PhotonView photonView = playerObj.GetPhotonView();

            if (photonView)
            {
                // Online, only the object whose PhotonView belongs to this client counts.
                if (photonView.IsMine)
                {
                    player = playerObj;
                    localPlayerFound = true;
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// True only online, when a remote player's PlayerBase reports the spectating flag set by
    /// SpectatePlayer.
    /// </summary>
    public bool IsCurrentlySpectatingPlayer()
    {
        if (!PhotonNetwork.IsConnected)
        {
            return false;
        }

        GameObject[] playerObjs = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject playerObj in playerObjs)
        {
            PhotonView photonView = playerObj.GetPhotonView();
            if (photonView)
            {
                if (!photonView.IsMine)
                {
                    if (playerObj.GetComponent<PlayerBase>().IsSpectating())
                    {
                        return true;
                    }
                }
            }
        }

        return false;
    }
}
