/*
 * Checks local movement and physics in the island scene by spawning a player, feeding simulated
 * input and then asserting on positions, angles, flags and health. It covers falling and landing,
 * walking, sprinting and jumping, camera pivot limits, tutorial zone prompts, storm damage outside
 * a trigger zone, and spells being removed on impact.
 */
using UnityEngine;
using Xunit;

public class PhysicsTests : GameTest
{
    [Fact]
    public void PlayerFallsLandsWalksSprintsAndJumps()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 6, 0));
        Run(1.5f);
        // A player dropped from y = 6 settles with its position at y = 1 within 1.5 seconds.
        Assert.Equal(1, player.transform.position.y, 2);
        Assert.True(player.anim.GetBool("Land"));
        Assert.False(player.inAir);

        Hold(KeyCode.W, 1);
        // Walking for one second covers about 8 units. Sprinting for one more second reaches about
        // 23, so a sprint covers roughly 15 units a second.
        Assert.InRange(player.transform.position.z, 7.5f, 8.5f);
        Input.Press(KeyCode.LeftShift);
        Hold(KeyCode.W, 1);
        Input.Release(KeyCode.LeftShift);
        Assert.InRange(player.transform.position.z, 22.5f, 23.5f);

        Input.Press(KeyCode.Space);
        Run(0.3f);
        Input.Release(KeyCode.Space);
        Assert.True(player.transform.position.y > 2.5f);
        Run(1.5f);
        Assert.Equal(1, player.transform.position.y, 2);
    }

    [Fact]
    public void CameraPivotTurnsWithTheMouseAndKeysWithinItsPitchLimits()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        Transform pivot = scene.cameraPivot.transform;

        Input.SetAxis("Mouse X", 1);
        Run(0.2f);
        Input.SetAxis("Mouse X", 0);
        Frame();
        // Yaw follows the horizontal mouse axis, and the player body turns with the pivot. The
        // pivot stays one unit above the player.
        Assert.Equal(50, Mathf.RoundToInt(pivot.eulerAngles.y));
        Assert.Equal(50, Mathf.RoundToInt(player.transform.eulerAngles.y));
        Assert.Equal(player.transform.position + Vector3.up, pivot.position);

        Input.SetAxis("Mouse Y", -10);
        Run(0.2f);
        // A negative vertical axis pitches the camera down, to 35 degrees after 0.2 seconds.
        Assert.Equal(35, Mathf.RoundToInt(pivot.eulerAngles.x));
        Input.SetAxis("Mouse Y", 0);
        Hold(KeyCode.I, 1);
        Assert.Equal(360 - 65, Mathf.RoundToInt(pivot.eulerAngles.x));
        Hold(KeyCode.L, 0.2f);
        // L turns the pivot by another 25 degrees in 0.2 seconds.
        Assert.Equal(75, Mathf.RoundToInt(pivot.eulerAngles.y));
    }

    [Fact]
    public void WalkingIntoATutorialZoneShowsItsPromptAndPanelAndLeavingHidesThem()
    {
        TutorialIsland island = Island.LoadTutorial().tutorial;
        Assert.DoesNotContain(island.prompts, p => p.activeSelf);

        Hold(KeyCode.W, 2.9f);
        // After 2.9 seconds of walking the player stands only in the third zone. That zone shows
        // the map panel but not the bars or the inventory.
        Assert.Equal(new[] { false, false, true, false, false }, island.prompts.ConvertAll(p => p.activeSelf));
        Assert.Equal((false, true, false), (island.barsUI.activeSelf, island.mapUI.activeSelf, island.inventoryUI.activeSelf));

        Hold(KeyCode.W, 0.5f);
        Assert.DoesNotContain(island.prompts, p => p.activeSelf);
        Assert.False(island.mapUI.activeSelf);
    }

    [Fact]
    public void PlayerOutsideTheStormCircleLosesHealthEachSecondUntilBackInside()
    {
        IslandScene scene = Quiet();
        var circle = new GameObject("Storm Circle");
        // The safe zone is a trigger child of a circle scaled 10 wide, so it covers only a few
        // units around the spawn point.
        circle.transform.localScale = new Vector3(10, 100, 10);
        var safeZone = new GameObject("Safe Zone");
        safeZone.transform.SetParent(circle.transform, false);
        var zone = safeZone.AddComponent<MeshCollider>();
        zone.isTrigger = true;
        zone.size = new Vector3(1, 10, 1);
        var storm = safeZone.AddComponent<CircleScript>();
        storm.stormTimes = new System.Collections.Generic.List<int> { 60, 60, 60, 60, 60 };
        storm.smog = new GameObject("Smog");
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        Run(0.5f);

        // One second of walking forward carries the player out of the trigger, so it counts as in
        // the storm.
        Hold(KeyCode.W, 1);
        Assert.True(player.inStorm);
        Run(3);
        // Three seconds outside leave health between 95 and 97.
        Assert.InRange(player.playerHealth, 95, 97);

        Hold(KeyCode.S, 1);
        float health = player.playerHealth;
        Run(3);
        Assert.False(player.inStorm);
        // Back inside, health no longer changes.
        Assert.Equal(health, player.playerHealth);

        foreach (float z in new[] { 20f, -20f, 20f }) // out, back in and out again within a frame each
        {
            player.transform.position += new Vector3(0, 0, z);
            Frame();
        }
        Run(3);
        // Brief exits, each lasting a single frame, followed by three seconds outside cost only 2
        // to 3 health. Crossing the edge does not add extra damage ticks.
        Assert.InRange(health - player.playerHealth, 2, 3);
    }

    [Fact]
    public void SpellFlyingIntoTerrainOrABuildingIsRemoved()
    {
        IslandScene scene = Quiet();
        GameObject block = Place(scene.blockPrefab, new Vector3(0, 0, 10));
        Projectile Cast(Vector3 from, Vector3 velocity)
        {
            GameObject spell = Place(scene.playerPrefab.GetComponent<PlayerBase>().orb, from);
            spell.GetComponent<Rigidbody>().velocity = velocity;
            Projectile projectile = spell.GetComponent<Projectile>();
            // Each projectile is given an id before it moves.
            projectile.SetProjectileID(1);
            return projectile;
        }

        Projectile intoGround = Cast(new Vector3(0, 3, 0), new Vector3(0, -20, 0));
        Projectile intoBlock = Cast(new Vector3(0, 2, 4), new Vector3(0, 0, 20));
        Run(0.5f);

        // Both spells are destroyed within half a second of impact: one falls into the ground and
        // one flies into the block 6 units ahead. The block itself survives.
        Assert.False(intoGround);
        Assert.False(intoBlock);
        Assert.True(block);
    }
}
