/*
 * Drives whole island matches through the test harness. Each test loads the island scene, advances
 * simulated time with Frame, Run, Hold and Tap, and fakes Photon room traffic with JoinRoom,
 * SetPlayerProperties and ReceiveRpc. It then asserts on scene objects, the harness log and the
 * messages recorded by Sent. The tests cover level generation, the loading wait, the drop map, the
 * storm circle, player looks, defeat and spectating, the match result, pausing and message
 * counting. Tests run one after another on shared statics such as GridHandler.initializing and
 * PhotonNetwork, so each one resets or joins a room before loading.
 */
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class MatchTests : GameTest
{
    [Fact]
    public void IslandGeneratesNineDifferentLevelsOnAGridThenLaysTheBuildingGrid()
    {
        IslandScene scene = Island.Load();
        Frame();
        // The generator's direct children are the placed levels, so reading its transform lists
        // exactly the nine generated pieces.
        List<Transform> levels = scene.gameGenerator.transform.Cast<Transform>().ToList();

        Assert.Equal(9, levels.Select(l => l.name).Distinct().Count());
        // Adding 10 before rounding means the levels sit 10 units below each grid value, for
        // example at x = -410 for the -400 column.
        var spots = levels.Select(l => (Mathf.RoundToInt(l.position.x + 10), Mathf.RoundToInt(l.position.z + 10))).ToHashSet();
        // The expected set is the 3×3 grid of x and z pairs drawn from -400, 0 and 400, so nine
        // distinct spots with no duplicates.
        Assert.Equal(new[] { -400, 0, 400 }.SelectMany(x => new[] { (x, -400), (x, 0), (x, 400) }).ToHashSet(), spots);
        Transform level = levels[0];
        Assert.Equal(("Environment", 8), (level.tag, level.gameObject.layer));
        Assert.Equal("Environment", level.Cast<Transform>().First(c => c.name == "Ground").tag);
        Assert.Equal(("Wand", 0), (level.GetComponentInChildren<WandScript>().tag, level.GetComponentInChildren<WandScript>().gameObject.layer));
        Assert.Equal("Potion", level.GetComponentInChildren<PotionScript>().tag);
        Assert.Equal("Untagged", level.Cast<Transform>().First(c => c.name == "Spawn Marker").tag);
        Assert.Equal("Building", level.GetComponentInChildren<BlockHealth>().GetComponentInChildren<BoxCollider>().tag);

        // The building grid is still being laid after the first frame and has finished 1.5 seconds
        // later.
        Assert.True(GridHandler.initializing);
        Run(1.5f);
        Assert.False(GridHandler.initializing);
    }

    [Fact]
    public void OnlineIslandsFromTheSameRoomSeedMatch()
    {
        // Resets the engine and the network state before every call so that the two calls share
        // nothing but the seed passed in.
        string[] Levels(int seed)
        {
            Engine.Reset();
            PhotonNetwork.Reset();
            JoinRoom(2);
            // Each level is reduced to its name plus its position, so equal arrays mean the same
            // levels were placed at the same spots in the same order.
            return Island.Load(true, seed).gameGenerator.transform.Cast<Transform>().Select(l => l.name + l.position).ToArray();
        }

        Assert.Equal(Levels(11), Levels(11));
        // The seed passed to Load is published to the room under room_seed.
        Assert.True(Sent("room properties room_seed=11"));
        Assert.NotEqual(Levels(11), Levels(12));
    }

    [Theory]
    [InlineData(7, 2, null, null)]
    [InlineData(7, 1, null, "nine (9) levels")]
    [InlineData(9, 0, "wands", "one (1) wand")]
    [InlineData(9, 0, "hairStyles", "one (1) hairstyle")]
    [InlineData(9, 0, "hairColors", "one (1) haircolor")]
    [InlineData(9, 0, "playerTextures", "one (1) player texture")]
    public void IslandNeedsNineLevelsWithTestLevelsCountedAWandAndAPlayersLook(int levels, int testLevels, string missing, string error)
    {
        IslandScene scene = Island.Load(false);
        Generator generator = scene.generator;
        // Takes the test levels from the entries after the first `levels` regular ones, so both
        // lists come from one pool with no overlap.
        generator.testLevels = generator.levels.Skip(levels).Take(testLevels).ToList();
        generator.levels = generator.levels.Take(levels).ToList();
        // Clears the named public list field through reflection, leaving the Generator with none
        // of that asset.
        if (missing != null) ((System.Collections.IList)typeof(Generator).GetField(missing).GetValue(generator)).Clear();

        // The generator object is built by hand between BeginLoad and EndLoad so that its
        // components start with the modified Generator in place.
        Engine.BeginLoad();
        var generatorObject = new GameObject("Game Generator", typeof(GridHandler));
        var gameGenerator = generatorObject.AddComponent<GameGenerator>();
        gameGenerator.generator = generator;
        gameGenerator.gridHandler = generatorObject.GetComponent<GridHandler>();
        Engine.EndLoad();

        // On a validation error nothing is placed; otherwise all nine levels become children.
        Assert.Equal(error == null ? 9 : 0, generatorObject.transform.childCount);
        // The check must match in both directions: the error line appears exactly when an error is
        // expected.
        Assert.Equal(error != null, log.Any(line => error != null && line.StartsWith("Error: You need at least " + error)));
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void MatchStartsAfterTheGridWithTheDropMapAndDropsThePlayer150AboveThePinOrARandomPoint(bool pin)
    {
        IslandScene scene = Island.Load();
        Frame();
        // The loading screen stays up until the grid has finished laying, which takes 1.5 seconds.
        Assert.True(scene.loadingScreen.activeSelf);
        Run(1.5f);
        Assert.False(scene.loadingScreen.activeSelf);
        Assert.True(scene.map.mapDisplay.activeSelf);
        Assert.False(scene.map.pin.gameObject.activeSelf);
        if (pin)
        {
            // A click at this screen point places the map pin; the drop check below expects it to
            // land the player at x = 90, z = 90.
            Input.mousePosition = new Vector3(1120, 630, 0);
            Tap(KeyCode.Mouse0);
            Assert.True(scene.map.pin.gameObject.activeSelf);
        }

        // After 1.5 + 19.4 = 20.9 seconds there is still no local player. By 21.5 seconds one has
        // been dropped.
        Run(19.4f);
        Assert.Null(PlayerBase.GetLocalPlayer());
        Run(0.6f);
        Vector3 drop = PlayerBase.GetLocalPlayer().transform.position;
        // Anything above 140 shows the player was dropped high above the ground rather than
        // spawned on it.
        Assert.True(drop.y > 140);
        if (pin) Assert.Equal((90, 90), (Mathf.RoundToInt(drop.x), Mathf.RoundToInt(drop.z)));
        else Assert.True(Mathf.Max(Mathf.Max(drop.x, -drop.x), Mathf.Max(drop.z, -drop.z)) <= 500);
        Assert.NotNull(Object.FindObjectOfType<Llama>());
        Assert.False(scene.map.mapDisplay.activeSelf);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void OnlineMatchWaitsWhileAPlayerLoadsUntilItLoadsOrTheMasterForcesTheDrop(bool playerLoads)
    {
        JoinRoom(3);
        // Player 2 is marked as still loading before the scene starts, so the match has to wait
        // for that player.
        PhotonNetwork.SetPlayerProperties(2, new Hashtable { { "loading", true } });
        IslandScene scene = Island.Load(true, 5);
        Run(2);
        Assert.True(scene.loadingScreen.activeSelf);

        if (playerLoads)
        {
            PhotonNetwork.SetPlayerProperties(2, new Hashtable { { "loading", false } });
            Run(0.1f);
        }
        else
        {
            // If player 2 never finishes loading, the drop is forced after about 46 seconds in
            // total. It goes out as a buffered RPC so that late joiners also receive it.
            Run(44);
            Assert.True(Sent("RPC ForcePlayerDrop AllBuffered"));
        }
        Assert.False(scene.loadingScreen.activeSelf);
        Assert.True(scene.map.mapDisplay.activeSelf);
    }

    [Fact]
    public void StormWaitsThenShrinksToHalfAroundAPointInsideTheLastCircleFourTimes()
    {
        IslandScene scene = Island.Load();
        CircleScript storm = Object.FindObjectOfType<CircleScript>();
        // Five stage durations in seconds: a wait, then one entry for each of the four shrinks.
        storm.stormTimes = new List<int> { 2, 1, 1, 1, 1 };
        Transform circle = storm.transform.parent;

        Run(1.5f);
        // Half a second after the grid is ready, the timer shows the one second left of the
        // two-second wait.
        Assert.Equal("0:01", scene.stormText.text);
        Run(2.9f);
        // At 4.4 seconds the first halving has finished. Another test shows the circle starts at
        // scale 1800, so it is now 900.
        Assert.Equal(900, circle.localScale.x, 1);
        Vector2 firstCentre = new Vector2(circle.position.x, circle.position.z);
        // The first new centre must lie within 281.8 units of the origin, the centre of the
        // starting circle.
        Assert.True(firstCentre.magnitude <= 281.8f);
        Run(2);
        Assert.Equal(450, circle.localScale.x, 1);
        // Each later centre stays within 225 units of the centre before it.
        Assert.True((new Vector2(circle.position.x, circle.position.z) - firstCentre).magnitude <= 225);
        Run(4.3f);
        // After four halvings the scale is 1800 / 16 = 112.5. The circle's y stays at -150
        // throughout.
        Assert.Equal(112.5f, circle.localScale.x, 1);
        Assert.Equal(-150, circle.position.y, 1);
    }

    [Fact]
    public void OnlineTheMasterSendsTheStormTimeAndShrinkPoints()
    {
        JoinRoom(2);
        Island.Load(true, 4);
        // Short stages let the master reach both storm RPCs within the 2.5 seconds run below.
        Object.FindObjectOfType<CircleScript>().stormTimes = new List<int> { 1, 1, 1, 1, 1 };
        Run(2.5f);
        Assert.True(Sent("RPC SetStormTime OthersBuffered view 2"));
        Assert.True(Sent("RPC StartCircleShrinkToPoints OthersBuffered view 2"));
    }

    [Fact]
    public void OnAClientThatIsNotTheMasterOnlyTheMastersStormRpcsMoveTheCircleAndSetTheTimer()
    {
        // The local client is player 2 here, so player 1 is the master and this client must not
        // run the storm itself.
        JoinRoom(2, 2);
        PhotonNetwork.SetRoomProperties(new Hashtable { { "room_seed", 4 } });
        IslandScene scene = Island.Load();
        CircleScript storm = Object.FindObjectOfType<CircleScript>();
        storm.stormTimes = new List<int> { 1, 1, 60, 60, 60 };
        Run(3);
        // Without any RPC from the master, the circle keeps its starting scale of 1800 even after
        // the stage times run out, and no storm message is sent.
        Assert.Equal(1800, storm.transform.parent.localScale.x);
        Assert.False(Sent("Storm"));

        // The payload "30,40" is read as the x and z of the point to shrink to; the circle's y
        // stays at -150.
        PhotonNetwork.ReceiveRpc(1, 2, "StartCircleShrinkToPoints", "30,40");
        Run(1.1f);
        Assert.Equal(new Vector3(30, -150, 40), storm.transform.parent.position);
        // The RPC carries the end time of the stage. 90.5 seconds ahead shows as "1:30", with the
        // half second dropped.
        PhotonNetwork.ReceiveRpc(1, 2, "SetStormTime", Time.unscaledTime + 90.5f);
        Frame();
        Assert.Equal("1:30", scene.stormText.text);
    }

    [Fact]
    public void SpawnedPlayerGetsARandomLookThatTheOwnerSendsToTheOthers()
    {
        JoinRoom(2);
        IslandScene scene = Island.Load(true, 3);
        PlayerBase local = SpawnOnline(new Vector3(0, 1, 0));
        Assert.Contains(local.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture, scene.generator.playerTextures);
        Transform hair = local.GetComponent<PlayerRandomizer>().playerHead.GetChild(0);
        // The first child of the head is the hairstyle. Some hairstyles carry their renderer on a
        // nested skinned mesh, others on a plain mesh renderer.
        Renderer hairRenderer = hair.childCount > 0 ? hair.GetChild(0).GetComponent<SkinnedMeshRenderer>() : hair.GetComponent<MeshRenderer>();
        Assert.Contains(hairRenderer.material, scene.generator.hairColors);
        // The owner sends its chosen texture, hairstyle and colour indices as a buffered RPC
        // tagged with its view id 1001.
        Assert.True(Sent("RPC SetPlayerPlayerTextures OthersBuffered view 1001 (1001,"));

        PlayerBase remote = SpawnRemote(2, new Vector3(5, 1, 0));
        Transform head = remote.GetComponent<PlayerRandomizer>().playerHead;
        // A remote player's head stays bare until the owner's RPC arrives.
        Assert.Equal(0, head.childCount);
        // The indices after the view id select texture 1 and hair colour 1 from the generator's
        // lists. The test checks exactly those entries below.
        PhotonNetwork.ReceiveRpc(2, 2002, "SetPlayerPlayerTextures", 2002, 1, 1, 1);
        Assert.Same(scene.generator.playerTextures[1], remote.GetComponentInChildren<SkinnedMeshRenderer>().material.mainTexture);
        Assert.Same(scene.generator.hairColors[1], head.GetChild(0).GetChild(0).GetComponent<SkinnedMeshRenderer>().material);
    }

    [Fact]
    public void DefeatedPlayerDropsItemsLeavesTheRemainingAndSpectatesTheAttackerWithADToCycle()
    {
        JoinRoom(3);
        IslandScene scene = Quiet();
        PlayerBase local = SpawnOnline(new Vector3(0, 1, 0));
        PlayerBase second = SpawnRemote(2, new Vector3(5, 1, 0));
        PlayerBase third = SpawnRemote(3, new Vector3(10, 1, 0));
        GameObject wand = PickUp(local, scene.wandPrefabs[0]);
        SpectatorController spectator = Object.FindObjectOfType<SpectatorController>();
        Assert.True(spectator.IsCurrentlyPlaying());

        // A hit for 150 damage from player 2's view 2002 defeats the local player, whose view is
        // 1001.
        PhotonNetwork.ReceiveRpc(2, 1001, "ProjectileHit", 9, 1001, 2002, 150);
        Assert.True(Sent("RPC PlayerDefeated OthersBuffered view 1001 (1001, 2002)"));
        Frame();
        Assert.Null(wand.transform.parent);
        Assert.True(local.anim.GetBool("Defeat"));
        // The local player marks itself as no longer remaining through its own custom property,
        // which the remaining count reads.
        Assert.Equal(false, PhotonNetwork.LocalPlayer.CustomProperties["remaining"]);

        // The defeated player is destroyed about three seconds after the defeat. The camera then
        // follows the attacker, player 2.
        Run(3.1f);
        Assert.False(local);
        Assert.True(second.IsSpectating());
        Assert.False(spectator.IsCurrentlyPlaying());
        // Only the second canvas is shown while spectating.
        Assert.Equal(new[] { false, true, false }, scene.canvases.Select(c => c.activeSelf));
        Vector3 toTarget = (second.transform.position - Camera.main.transform.position).normalized;
        Assert.True(Vector3.Dot(Camera.main.transform.forward, toTarget) > 0.99f);

        Tap(KeyCode.D);
        // D moves to the next remaining player and A moves back.
        Assert.Equal((false, true), (second.IsSpectating(), third.IsSpectating()));
        Tap(KeyCode.A);
        Assert.Equal((true, false), (second.IsSpectating(), third.IsSpectating()));
    }

    [Fact]
    public void RemainingPlayersAreCountedAndDefeatsByTheLocalPlayerAddToItsCounter()
    {
        JoinRoom(3);
        IslandScene scene = Quiet();
        SpawnOnline(new Vector3(0, 1, 0));
        SpawnRemote(2, new Vector3(5, 1, 0));
        Frame();
        // The remaining count comes from the room's players, not from spawned avatars. Three show
        // even though player 3 never spawned, and clearing player 3's flag drops the count to 2.
        Assert.Equal("3", scene.remainingText.text);
        PhotonNetwork.SetPlayerProperties(3, new Hashtable { { "remaining", false } });
        Frame();
        Assert.Equal("2", scene.remainingText.text);

        // Only defeats whose attacker is the local view 1001 add to the counter. The second RPC
        // names 3003 as the attacker and leaves the count at 1.
        PhotonNetwork.ReceiveRpc(2, 2002, "PlayerDefeated", 2002, 1001);
        Assert.Equal("1", scene.defeatedText.text);
        PhotonNetwork.ReceiveRpc(3, 2002, "PlayerDefeated", 2002, 3003);
        Assert.Equal("1", scene.defeatedText.text);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void WithOnePlayerLeftTheResultShowsAndThirtySecondsLaterEveryoneReturnsToTheLobby(bool localWins)
    {
        JoinRoom(2);
        IslandScene scene = Island.Load(true, 8);
        Frame();
        SpawnOnline(new Vector3(0, 1, 0));
        SpawnRemote(2, new Vector3(5, 1, 0));
        // Clearing the other player's flag leaves the local player as the last one remaining;
        // clearing its own flag leaves the remote player.
        if (localWins) PhotonNetwork.SetPlayerProperties(2, new Hashtable { { "remaining", false } });
        else PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable { { "remaining", false } });

        // The result canvas appears once a single player is left. The cursor is freed so the
        // player can use the result screen.
        Run(3.2f);
        Assert.True(scene.canvases[2].activeSelf);
        Assert.Equal(localWins ? "#1\nCongratulations!" : "Better luck next time!", scene.resultText.text);
        Assert.True(Cursor.visible);
        // Thirty seconds after the result, the client leaves the room and loads the Launcher
        // scene.
        Run(30);
        Assert.Equal("Launcher", SceneManager.GetActiveScene().name);
        Assert.Null(PhotonNetwork.CurrentRoom);
    }

    [Fact]
    public void EscapePausesAndFreesTheCursorAndAClickWhilePausedDoesNotLockIt()
    {
        IslandScene scene = Quiet();
        Spawn(scene, new Vector3(0, 1, 0));
        Frame();

        Tap(KeyCode.Escape);
        Assert.True(scene.pauseAndQuit.paused);
        Assert.True(scene.pausePanel.activeSelf);
        // Clicking while paused must not capture the cursor again.
        Tap(KeyCode.Mouse0);
        Assert.Equal((true, CursorLockMode.None), (Cursor.visible, Cursor.lockState));

        Tap(KeyCode.Escape);
        Assert.False(scene.pausePanel.activeSelf);
        Tap(KeyCode.Mouse0);
        // Once unpaused, a click locks and hides the cursor again.
        Assert.Equal((false, CursorLockMode.Locked), (Cursor.visible, Cursor.lockState));
    }

    [Fact]
    public void EachMessageTheGameSendsIsCountedUnderItsCategory()
    {
        JoinRoom(2);
        IslandScene scene = Quiet();
        PlayerBase local = SpawnOnline(new Vector3(0, 1, 0));
        Dictionary<string, int> Counts()
        {
            Frame();
            // The debug text holds one "category: count" pair per line, which is parsed into a
            // dictionary. A repeated category would make ToDictionary throw.
            return scene.debugText.text.Split('\n').Select(l => l.Split(": ")).ToDictionary(p => p[0], p => int.Parse(p[1]));
        }
        // A category that has never been sent counts as zero.
        int Count(Dictionary<string, int> counts, string category) => counts.TryGetValue(category, out int n) ? n : 0;

        var before = Counts();
        PickUp(local, scene.wandPrefabs[0]);
        Tap(KeyCode.Alpha2);
        var after = Counts();

        Assert.Equal(Count(before, "pickup wand") + 1, Count(after, "pickup wand"));
        Assert.Equal(Count(before, "switch") + 1, Count(after, "switch"));
        // The pickup and the weapon switch are each one message, so the total rises by exactly
        // two.
        Assert.Equal(Count(before, "Messages") + 2, Count(after, "Messages"));
    }
}
