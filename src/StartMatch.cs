/*
 * Runs the match start: holds a loading screen until the scene or every room member is ready, then
 * opens the map so the player can pin a drop point. After a fixed 20-second real-time window it
 * spawns a llama and the local player, at the pin or at a random point on the ground. Randomness
 * is switched to a time-based seed only around the player spawn, with GameGenerator's seed
 * restored before and after. The static matchStarted flag is cleared in Awake and set once
 * spawning begins.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;
using Photon.Pun;

using ExitGames.Client.Photon;
using Photon.Realtime;

public class StartMatch : MonoBehaviour
{
    public GameObject playerPrefab;
    public GameObject llamaPrefab;
    public GameObject[] wandPrefabs;
    public GameObject chestPrefab;
    public int minWands = 100;
    public int maxWands = 150;

    private MapScript mapScript;

    // Debug
    public bool spawningPlayer = false;
    public bool loading = false;

    public GameObject StaticLoadingScreen;

    /// <summary>
    /// Static so other scripts can read it without a reference; Awake resets it because static
    /// values persist across scene loads.
    /// </summary>
    public static bool matchStarted = false;

    public GameGenerator generator;

    private void Awake()
    {
        matchStarted = false;

        StaticLoadingScreen.SetActive(true);
    }

    private void Start()
    {
        StartCoroutine(FinishLoadingThenStart());
    }

    IEnumerator FinishLoadingThenStart()
    {
        loading = true;

        // Offline there is no room to wait for, only the grid generation.
        if (!PhotonNetwork.IsConnected)
        {
            while (GridHandler.initializing)
            {
                yield return null;
            }
        } else { // Multiplayer
            bool completed = false;
            float forceStartTimer = 0.0f;
            // Ends when more than one player is present and none has a "loading" custom property
            // set to true, or when the generator reports a forced start.
            while (!completed && !generator.startMatchForced)
            {
                // Check if in room.
                if (!PhotonNetwork.IsConnected)
                {
                    // Leaving the coroutine here leaves the loading screen up and spawns nobody.
                    yield break;
                }

                if (PhotonNetwork.CurrentRoom == null)
                {
                    yield break;
                }
                
                // With a single player in the room this branch is never taken, so the loop waits
                // for others or a forced start.
                if (PhotonNetwork.CurrentRoom.Players.Count() > 1)
                {
                    completed = true;
                    foreach (KeyValuePair<int, Player> kvp in PhotonNetwork.CurrentRoom.Players)
                    {
                        object hasLoaded;
                        if (kvp.Value.CustomProperties.TryGetValue("loading", out hasLoaded))
                        {
                            // One player still loading is enough to wait another frame; the break
                            // leaves the scan and the loop tries again.
                            if ((bool)hasLoaded)
                            {
                                completed = false;
                                yield return null;
                                break;
                            }
                        }

                    }

                    if (PhotonNetwork.IsMasterClient)
                    {
                        // Only the master client counts time, and only while at least two players
                        // are present; it uses unscaled time so time scale does not change the
                        // 45-second limit.
                        forceStartTimer += Time.unscaledDeltaTime;
                        if (forceStartTimer > 45f)
                        {
                            // Sent as buffered to all clients, so players joining later also
                            // receive it.
                            generator.GetComponent<PhotonView>().RPC("ForcePlayerDrop", RpcTarget.AllBuffered);
                        }
                    }
                }
                else
                {
                    yield return null;
                }
            }
        }

        StaticLoadingScreen.SetActive(false);

        mapScript = GameObject.FindGameObjectWithTag("Map Cam").GetComponent<MapScript>();
        mapScript.OpenMapForPlayerToChooseLocationForDrop();

        StartCoroutine(SpawnPlayers());
    }

    IEnumerator SpawnPlayers()
    {
        spawningPlayer = true;

        matchStarted = true;

        // Gives the player 20 real seconds on the open map to place a pin before anyone is
        // spawned.
        yield return new WaitForSecondsRealtime(20.0f);

        // The llama position is drawn from Random after GameGenerator resets its seed.
        GameGenerator.SetRandomToOldSeed();

        SpawnLlama();

        // Seeds from wall-clock milliseconds plus play time in milliseconds, e.g. 250 ms and 31.5
        // s give 250 + 31500 = 31750, so a random drop point depends on the moment of spawning.
        Random.InitState(System.DateTime.Now.Millisecond + (int)(Time.unscaledTime * 1000));
        if (!mapScript.HasPinBeenPlaced())
        {
            SpawnLocalPlayerRandomly();
        } else {
            SpawnLocalPlayer(mapScript.GetWorldPositionOfPin());
        }

        // Restores GameGenerator's seed after the player's random draw.
        GameGenerator.SetRandomToOldSeed();

        mapScript.CloseMapForPlayerToChooseLocationForDrop();

        spawningPlayer = false;
    }

    private void SpawnLlama()
    {
        Vector3 spawnPoint = GetRandomSpawnPoint();

        // Lifts the llama 4 units above the ground hit.
        spawnPoint.y += 4;

        if (llamaPrefab)
        {
            Instantiate(llamaPrefab, spawnPoint, Quaternion.identity);
        }
    }

    private void SpawnLocalPlayer(Vector3 spawnPoint)
    {
        spawnPoint.y += 150.0f; // Helicopter spawn position.

        if (PhotonNetwork.IsConnected)
        {
            // Networked spawning loads the prefab by the resource name "player", not the
            // playerPrefab field.
            PhotonNetwork.Instantiate("player", spawnPoint, Quaternion.identity);
        } else {
            Instantiate(playerPrefab, spawnPoint, Quaternion.identity);
        }
    }

    private void SpawnLocalPlayerRandomly()
    {
        SpawnLocalPlayer(GetRandomSpawnPoint());
    }

    private void SpawnLocalPlayerAtPosition(Vector2 mapPoint)
    {
        SpawnLocalPlayer(GetSpawnPointFromMapPoint(mapPoint));
    }

    private Vector3 GetRandomSpawnPoint()
    {
        // Integer Range excludes its upper bound, so x and z fall in -500..499; the ray starts at
        // height 300.
        Vector3 spawnPoint = new Vector3(Random.Range(-500, 500), 300, Random.Range(-500, 500));

        Ray ray = new Ray(spawnPoint, Vector3.down);
        
        RaycastHit hit;
        if (Physics.Raycast(ray, out hit))
        {
            // With no hit below, the point keeps y = 300.
            spawnPoint.y = hit.point.y;
        }

        return spawnPoint;
    }

    private Vector3 GetSpawnPointFromMapPoint(Vector2 mapPoint)
    {
        // The Vector2 converts implicitly to a Vector3 of (x, y, 0).
        return mapPoint;
    }
}
