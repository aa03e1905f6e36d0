/*
 * Base class for the game tests. Its constructor resets the engine and the network, sends debug
 * output into a per-test log and restores the statics a new game starts with. Its helpers step
 * fixed 0.02 s frames, press and hold keys, place prefabs, spawn players offline, online or
 * remotely, and join rooms. Tests run one at a time because they share these statics.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine and network for each test, and the engine's part: frames, keys, spawns.</summary>
public abstract class GameTest
{
    /// <summary>
    /// Every Debug line of the current test; Sent searches it for network messages.
    /// </summary>
    protected readonly List<string> log = new List<string>();

    protected GameTest()
    {
        Engine.Reset();
        PhotonNetwork.Reset();
        // Debug output goes to this test's own log, so Sent only sees messages from the test that
        // is running.
        Debug.output = log.Add;
        Cursor.visible = true;
        Cursor.lockState = CursorLockMode.None;
        // Statics a new game process starts with.
        GridHandler.initializing = false;
        StartMatch.matchStarted = false;
    }

    protected static void Frame() => Engine.Step(0.02f);

    protected static void Run(float seconds)
    {
        // Rounds to whole frames: 0.3 s is 15 frames, 0.5 s is 25, and anything under 0.01 s runs
        // none.
        for (int i = 0; i < Mathf.RoundToInt(seconds / 0.02f); i++) Frame();
    }

    /// <summary>
    /// Press and release each get a frame of their own, so scripts see the key down on one frame
    /// and up on the next.
    /// </summary>
    protected static void Tap(KeyCode key)
    {
        Input.Press(key);
        Frame();
        Input.Release(key);
        Frame();
    }

    /// <summary>
    /// Keeps the key down for the rounded number of frames, then adds one frame for the release.
    /// </summary>
    protected static void Hold(KeyCode key, float seconds)
    {
        Input.Press(key);
        Run(seconds);
        Input.Release(key);
        Frame();
    }

    /// <summary>The island's HUD and prefabs without the match, on a flat ground whose top is y = 0.</summary>
    protected static IslandScene Quiet(string sceneName = Island.SceneName)
    {
        IslandScene scene = Island.Load(false, null, sceneName);
        var ground = new GameObject("Ground");
        // A collider 2 units tall centred at y -1 puts its top at y 0.
        ground.transform.position = new Vector3(0, -1, 0);
        ground.AddComponent<TerrainCollider>().size = new Vector3(400, 2, 400);
        return scene;
    }

    protected static GameObject Place(GameObject prefab, Vector3 at) => Object.Instantiate(prefab, at, Quaternion.identity);

    protected static PlayerBase Spawn(IslandScene scene, Vector3 at) => Place(scene.playerPrefab, at).GetComponent<PlayerBase>();

    protected static PlayerBase SpawnOnline(Vector3 at) => PhotonNetwork.Instantiate("player", at, Quaternion.identity).GetComponent<PlayerBase>();

    protected static PlayerBase SpawnRemote(int actor, Vector3 at) => PhotonNetwork.InstantiateRemote(actor, "player", at, Quaternion.identity).GetComponent<PlayerBase>();

    /// <summary>Puts an item at the player's feet and picks it up with E.</summary>
    protected static GameObject PickUp(PlayerBase player, GameObject prefab)
    {
        GameObject item = Place(prefab, player.transform.position);
        // One frame before E so that the player has registered the item in reach.
        Frame();
        Tap(KeyCode.E);
        return item;
    }

    protected static int Projectiles() => GameObject.FindGameObjectsWithTag("Projectile").Length;

    /// <summary>
    /// Matches any sent line that contains the text, so a fragment such as "view 1003" can prove
    /// that no such view was ever sent.
    /// </summary>
    protected bool Sent(string what) => log.Any(line => line.StartsWith("[PUN sent]") && line.Contains(what));

    protected static void JoinRoom(int players, int localActor = 1)
    {
        PhotonNetwork.JoinRoom(players, localActor);
        // Sets the loading and remaining properties on every actor from 1 up to the player count.
        for (int actor = 1; actor <= players; actor++)
            PhotonNetwork.SetPlayerProperties(actor, new ExitGames.Client.Photon.Hashtable { { "loading", false }, { "remaining", true } });
    }
}
