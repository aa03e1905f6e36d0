/*
 * Exercises the building side of a match through stepped engine frames: draining colour from
 * scenery into the player's build energy, spell damage on placed blocks and its network update,
 * and loot chests releasing a wand and a potion, both offline and between clients. Each test
 * builds its scene with the GameTest helpers, then drives keys or receives RPCs through
 * PhotonNetwork. It then reads game state and the sent-message log. Order inside a test matters,
 * because every later check depends on the frames already run.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class BuildingTests : GameTest
{
    [Fact]
    public void DrainingSceneryWithinFortyUnitsTurnsItsColourIntoBuildingEnergy()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        // Builds a green tree 5 units up at depth z with a 4 by 10 by 4 collider; the returned
        // MaterialDrainValue lets the test read how far the tree has been drained.
        MaterialDrainValue Tree(float z)
        {
            var tree = new GameObject("Tree", typeof(MeshRenderer));
            tree.transform.position = new Vector3(0, 5, z);
            tree.GetComponent<MeshRenderer>().material = new Material((Shader)null) { color = new Color(0.2f, 0.8f, 0.2f) };
            tree.AddComponent<MeshCollider>().size = new Vector3(4, 10, 4);
            return tree.AddComponent<MaterialDrainValue>();
        }
        MaterialDrainValue near = Tree(30);
        // Ten frames to settle the player and the tree before right mouse starts the drain.
        Run(0.2f);

        Hold(KeyCode.Mouse1, 0.3f);
        // gScale climbs from 0 while the drain runs, so after 0.3 s of holding it sits partway,
        // neither untouched nor spent.
        Assert.InRange(near.gScale, 0.1f, 0.9f);
        // The beam ends at z 28, the near face of the 4-unit-deep collider centred at z 30.
        Assert.Equal(28, player.energyBeam.GetPosition(1).z, 1);
        Assert.NotEqual(new Color(0.2f, 0.8f, 0.2f), near.GetComponent<MeshRenderer>().material.color);
        Frame();
        // The total is a hundred per unit of gScale, so a gScale of 0.3 would read 30; the entry
        // keeps the tree's original colour.
        Assert.Equal(near.gScale * 100, player.buildEnergies.TotalEnergy(), 2);
        Assert.Equal(new Color(0.2f, 0.8f, 0.2f), player.buildEnergies.list[0].color);

        // Three seconds of U finish the drain: gScale reaches 1 and the HUD shows 100 against a
        // 500 maximum.
        Hold(KeyCode.U, 3);
        Assert.Equal(1, near.gScale);
        Assert.Equal("100 / 500", scene.energyText.text);
        // A second drain of the same tree adds a second entry, so entries of one colour are not
        // merged.
        Hold(KeyCode.Mouse1, 0.5f);
        Frame();
        Assert.Equal(2, player.buildEnergies.list.Count);

        Object.Destroy(near.gameObject);
        // At z 60 the tree lies beyond the forty-unit reach, so holding right mouse leaves its
        // gScale at 0.
        MaterialDrainValue far = Tree(60);
        Hold(KeyCode.Mouse1, 0.5f);
        Frame();
        Assert.Equal(0, far.gScale);

        // Adding 600 straight to the list shows that the HUD caps the reading at the 500 maximum.
        player.buildEnergies.list.Add(new Energy(Color.white, 600));
        Frame();
        Assert.Equal("500 / 500", scene.energyText.text);
    }

    [Fact]
    public void SpellHittingABuiltBlockTakesItsDamageOffAndTheUpdateReachesTheOthers()
    {
        // Two players in the room, so health changes have another client to reach.
        JoinRoom(2);
        IslandScene scene = Quiet();
        BlockHealth block = Place(scene.blockPrefab, new Vector3(0, 0, 10)).GetComponent<BlockHealth>();
        // Node id 7 is what the health RPC carries to name the block.
        block.gridNode = new GridNode(7, block.transform.position);
        // Fires the player prefab's orb from z 5 toward the block at z 10 at 20 units per second;
        // after 0.3 s the spell must already have hit and destroyed itself.
        void Hit(float damage)
        {
            Projectile spell = Place(scene.playerPrefab.GetComponent<PlayerBase>().orb, new Vector3(0, 2, 5)).GetComponent<Projectile>();
            spell.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
            spell.SetProjectileID(1);
            spell.SetDamage(damage);
            Run(0.3f);
            Assert.False(spell);
        }

        Hit(30);
        // 100 less 30 leaves 70, and the RPC sends node 7 with the damage dealt, not the health
        // left.
        Assert.Equal(70, block.health);
        Assert.True(Sent("RPC UpdateBlockHealth OthersBuffered view 3 ([7], [30])"));
        // A received 20 on node 7 is subtracted as damage too, taking 70 down to 50.
        PhotonNetwork.ReceiveRpc(2, 3, "UpdateBlockHealth", "7", "20");
        Assert.Equal(50, block.health);
        // 80 damage against 50 health destroys the block.
        Hit(80);
        Assert.False(block);
    }

    [Fact]
    public void ELetsALootChestPushOutAWandAndAPotionThatCanBePickedUpOnce()
    {
        IslandScene scene = Island.Load();
        Run(1.5f);
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        Place(scene.chestPrefab, new Vector3(0, 0.5f, 2)).GetComponent<LootChestScript>().chestIndex = 42;
        // Counts items of one kind that have no parent; an item taken into a hand is parented
        // there, so it drops out of the count.
        int Loose<T>() where T : ItemScript => Object.FindObjectsOfType<T>().Count(i => i.transform.parent == null);
        Frame();

        // The chest picks its items and their push directions at random: seeded, so the potion lands out of the player's reach.
        Random.InitState(1);
        Tap(KeyCode.E);
        Assert.Equal((1, 1), (Loose<WandScript>(), Loose<PotionScript>()));
        var released = Object.FindObjectsOfType<ItemScript>().Where(i => i.transform.parent == null).Select(i => i.gameObject).ToList();
        WandScript wand = Object.FindObjectsOfType<WandScript>().Single(w => w.transform.parent == null);
        Assert.True(wand.GetComponent<Rigidbody>().velocity.magnitude > 0);
        Run(1);
        // After a second the wand is more than a unit from where it started, so the push carried
        // it away.
        Assert.True(Vector3.Distance(wand.transform.position, new Vector3(0, 1.5f, 2)) > 1);

        // Standing on the wand, E takes one of the items the chest released.
        player.transform.position = wand.transform.position;
        Frame();
        Tap(KeyCode.E);
        Assert.Contains(player.activeItem, released);

        player.transform.position = new Vector3(0, 1, 0);
        Frame();
        // A second E next to the opened chest leaves no wand loose, so the chest gives its items
        // only once.
        Tap(KeyCode.E);
        Assert.Equal(0, Loose<WandScript>());
    }

    [Fact]
    public void OnAClientThatIsNotTheMasterEOpensAChestWithoutCreatingItsItems()
    {
        // The local actor is 2 of 2, so this client is not the master.
        JoinRoom(2, 2);
        PhotonNetwork.SetRoomProperties(new ExitGames.Client.Photon.Hashtable { { "room_seed", 6 } });
        IslandScene scene = Island.Load();
        Run(1.5f);
        SpawnOnline(new Vector3(0, 1, 0));
        Place(scene.chestPrefab, new Vector3(0, 0.5f, 2)).GetComponent<LootChestScript>().chestIndex = 42;
        Frame();

        Tap(KeyCode.E);
        // The chest's index 42 and the local actor 2 go to the others, buffered so that players
        // joining later also receive it.
        Assert.True(Sent("RPC ChestOpened OthersBuffered view 1 (42, 2)"));
        // No loose items appear here; only the master creates them.
        Assert.Empty(Object.FindObjectsOfType<ItemScript>().Where(i => i.transform.parent == null));
    }

    [Fact]
    public void ChestOpenedOrItemsForcedOutByAnotherClientOpenTheSameChestHere()
    {
        // The local actor defaults to 1, making this client the master.
        JoinRoom(2);
        IslandScene scene = Island.Load(true, 6);
        Run(0.1f);

        // The master answers a ChestOpened for chest 3 by creating its items and sending their
        // view ids 1001 and 1002.
        PhotonNetwork.ReceiveRpc(2, 1, "ChestOpened", 3, 2);
        Assert.True(Sent("RPC ForceItemsOutOfChest OthersBuffered view 1 (3, [1001 1002])"));
        // A repeat for the same chest creates nothing, so no view 1003 is ever sent.
        PhotonNetwork.ReceiveRpc(2, 1, "ChestOpened", 3, 2);
        Assert.False(Sent("view 1003"));

        GameObject wand = PhotonNetwork.InstantiateRemote(2, scene.wandPrefabs[0].name, new Vector3(0, 1, 0), Quaternion.identity);
        GameObject potion = PhotonNetwork.InstantiateRemote(2, scene.potionPrefabs[0].name, new Vector3(0, 1, 0), Quaternion.identity);
        // Items another client created are named by view id in a semicolon-separated list and
        // pushed out here, which gives both a velocity.
        PhotonNetwork.ReceiveRpc(2, 1, "ForceItemsOutOfChest", 5, wand.GetPhotonView().ViewID + ";" + potion.GetPhotonView().ViewID);
        Assert.True(wand.GetComponent<Rigidbody>().velocity.magnitude > 0);
        Assert.True(potion.GetComponent<Rigidbody>().velocity.magnitude > 0);
        // Chest 5, already forced open by the RPC, creates no items on a later ChestOpened either.
        PhotonNetwork.ReceiveRpc(2, 1, "ChestOpened", 5, 2);
        Assert.False(Sent("view 1003"));
    }
}
