/*
 * Covers the player's items end to end: picking up wands and potions, the hand and hotbar slots,
 * casting each kind of wand against the mana bar, potion stacking and drinking, slot switching,
 * dropping, the emote wheel and hit feedback. Offline tests drive keys through stepped frames.
 * Online tests spawn through PhotonNetwork and check both the RPCs in the sent log and the effect
 * of RPCs received from actor 2. Most tests first run four seconds so that the mana bar is full.
 */
using System.Linq;
using Photon.Pun;
using UnityEngine;
using Xunit;

public class ItemTests : GameTest
{
    [Fact]
    public void PickingUpAWandPutsItInHandSlotAndHotbarAndDropsTheHeldItem()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        // The Normal Orb wand, 3 units ahead and out of reach until the player walks forward.
        GameObject first = Place(scene.wandPrefabs[1], new Vector3(0, 1, 3));
        Frame();
        Assert.False(scene.itemUI.prompt.activeSelf);

        // Walking forward 0.3 s brings the wand into range, which opens the prompt with its name.
        Hold(KeyCode.W, 0.3f);
        Assert.Same(first, scene.itemUI.displayObj);
        Assert.True(scene.itemUI.prompt.activeSelf);
        Assert.Contains("Normal Orb Wand", scene.itemUI.itemName.text);

        Tap(KeyCode.E);
        Assert.Same(player.rightHand, first.transform.parent);
        Assert.Same(first, player.inventory[0]);
        Assert.Same(first, player.activeItem);
        Assert.True(scene.itemDisplays.slotIcons[0].enabled);
        Assert.False(scene.itemUI.prompt.activeSelf);

        // A second wand taken into the same slot drops the first: it is unparented, no longer
        // marked picked up, and its pick-up sphere is on again.
        GameObject second = PickUp(player, scene.wandPrefabs[2]);
        Assert.Same(second, player.inventory[0]);
        Assert.Null(first.transform.parent);
        Assert.False(first.GetComponent<WandScript>().pickedUp);
        Assert.True(first.GetComponent<SphereCollider>().enabled);
    }

    [Fact]
    public void PickUpFromAnotherClientPutsTheItemInThatPlayersHandAndDropsTheHeldOneWithoutSendingADrop()
    {
        JoinRoom(2);
        IslandScene scene = Quiet();
        PlayerBase remote = SpawnRemote(2, new Vector3(5, 1, 0));
        // Creates the item here, then receives the pick-up from actor 2 with that item's view as
        // both the target and the argument.
        GameObject ReceivePickUp(GameObject prefab, string method)
        {
            GameObject item = PhotonNetwork.Instantiate(prefab.name, new Vector3(0, 1, 10), Quaternion.identity);
            int itemID = item.GetPhotonView().ViewID;
            PhotonNetwork.ReceiveRpc(2, itemID, method, 2, itemID);
            return item;
        }

        GameObject wand = ReceivePickUp(scene.wandPrefabs[0], "PickUpWand");
        Assert.Same(remote.rightHand, wand.transform.parent);
        Assert.Same(wand, remote.activeItem);
        Assert.Contains(wand, remote.inventory);

        GameObject second = ReceivePickUp(scene.wandPrefabs[1], "PickUpWand");
        // Each pick-up by the remote player drops what it held, so after the potion both wands are
        // loose and the potion is active.
        GameObject potion = ReceivePickUp(scene.potionPrefabs[0], "PickUpOrAddPotion");
        Assert.Same(potion, remote.activeItem);
        Assert.Null(wand.transform.parent);
        Assert.Null(second.transform.parent);
        Assert.False(Sent("Drop")); // the picker's own client sends the drop
    }

    [Fact]
    public void WandsCastByTheirKindForManaAndAnEmptyBarWaitsBeforeRefilling()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        PickUp(player, scene.wandPrefabs[0]);
        // Four seconds fill the mana bar to 100.
        Run(4);
        Assert.Equal(100, player.wandMana);

        Random.InitState(1); // the scatter's wobble: seeded, so no spell turns down into the ground
        Tap(KeyCode.Mouse0);
        Run(0.3f);
        // The scatter gives fifteen spells facing more than one way and costs between 13 and 15
        // mana.
        Assert.Equal(15, Projectiles());
        Assert.True(GameObject.FindGameObjectsWithTag("Projectile").Select(p => p.transform.forward).Distinct().Count() > 1);
        Assert.InRange(player.wandMana, 85, 87);

        // Two seconds clear the spells; slot 2 then takes the burst wand, and H fires it for three
        // spells.
        Run(2);
        Tap(KeyCode.Alpha2);
        PickUp(player, scene.wandPrefabs[2]);
        Tap(KeyCode.H);
        Run(0.3f);
        Assert.Equal(3, Projectiles());

        Tap(KeyCode.Alpha1);
        // A single point of mana is still enough to cast; the bar then stays empty for 1.5 s and
        // refills within the next second.
        player.wandMana = 1;
        Tap(KeyCode.Mouse0);
        Run(1.5f);
        Assert.Equal(0, player.wandMana);
        Run(1);
        Assert.True(player.wandMana > 0);
    }

    [Fact]
    public void OfflineEachSpellOfACastHasItsOwnIDSoEveryOneThatHitsAWallIsRemoved()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        PickUp(player, scene.wandPrefabs[0]);
        Run(4);
        // A 60 by 60 wall 15 units ahead that every scatter spell hits within a second; each spell
        // must then be gone.
        MeshCollider wall = new GameObject("Wall").AddComponent<MeshCollider>();
        wall.transform.position = new Vector3(0, 1, 15);
        wall.size = new Vector3(60, 60, 1);

        Random.InitState(1); // the scatter's wobble: seeded, so every spell reaches the wall
        Tap(KeyCode.Mouse0);
        Run(1);
        Assert.Equal(0, Projectiles());
    }

    [Fact]
    public void AutoWandFiresWhileHeldAndChargedWandGrowsItsSpellUntilRelease()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        // The auto wand fires repeatedly while the mouse is held.
        PickUp(player, scene.wandPrefabs[3]);
        Run(4);
        Input.Press(KeyCode.Mouse0);
        Run(0.3f);
        player.AnimCast(); // the animator calls it again while it plays in auto mode
        player.AnimCast();
        Run(0.7f);
        Input.Release(KeyCode.Mouse0);
        Frame();
        // About a second of holding yields four or five spells, and none are added after the
        // release.
        Assert.InRange(Projectiles(), 4, 5);
        Run(0.3f);
        int fired = Projectiles();
        Run(0.5f);
        Assert.Equal(fired, Projectiles());

        Run(2);
        Tap(KeyCode.Alpha2);
        PickUp(player, scene.wandPrefabs[1]);
        Run(4);
        // The charged wand fires nothing while held; releasing after a second fires one spell
        // scaled past 1.3 with more than 4 damage.
        Input.Press(KeyCode.Mouse0);
        Run(1);
        Assert.Equal(0, Projectiles());
        Input.Release(KeyCode.Mouse0);
        Frame();
        Projectile spell = Object.FindObjectOfType<Projectile>();
        Assert.True(spell.transform.localScale.x > 1.3f);
        Assert.True(spell.GetDamage() > 4);
    }

    [Fact]
    public void OnlineCastsAndSwitchesAreSentAndRemoteCastsCreateTheSameSpells()
    {
        JoinRoom(2);
        IslandScene scene = Quiet();
        PlayerBase player = SpawnOnline(new Vector3(0, 1, 0));
        SpawnRemote(2, new Vector3(20, 1, 0));
        PickUp(player, scene.wandPrefabs[2]);
        // The pick-up is sent buffered, so players joining later still see the wand in hand.
        Assert.True(Sent("RPC PickUpWand OthersBuffered"));
        Run(4);
        Tap(KeyCode.Mouse0);
        Run(0.5f);
        Assert.True(Sent("RPC FireBurst Others view 1001"));
        Tap(KeyCode.Alpha2);
        // Switching to an empty slot sends -1 where an item view id would go.
        Assert.True(Sent("RPC SwitchItem OthersBuffered view 1001 (1001, -1)"));

        // Remote casts carry vectors as comma-separated text and their spell ids as a number or a
        // semicolon list; each spell is named after its id.
        PhotonNetwork.ReceiveRpc(2, 2002, "FireProjectile", 2002, 1, "0,0,1", "20,1,5", "0,0,1", "2,2,2", "0,0,10", 7, 501);
        PhotonNetwork.ReceiveRpc(2, 2002, "FireScatter", 2002, 0, "0,0,1", "20,1,5", "0,0,1", "1,1,1", 10, 5, 2, "0.01;0.02", "0.01;0.02", "502;503");
        PhotonNetwork.ReceiveRpc(2, 2002, "FireBurst", 2002, 2, "0,0,1", "20,1,5", "0,0,1", "1,1,1", 10, 5, 3, "504;505;506");
        Run(0.2f);
        var remoteSpells = GameObject.FindGameObjectsWithTag("Projectile").Where(p => int.Parse(p.name) > 500).ToList();
        // One plus two plus three spells make six, told apart from local ones by ids above 500.
        Assert.Equal(6, remoteSpells.Count);
        // The scale "2,2,2" sent with spell 501 reaches its transform.
        Assert.Equal(Vector3.one * 2, remoteSpells.Single(p => p.name == "501").transform.localScale);
    }

    [Fact]
    public void PotionsOfOneKindStackUpToTheirMaximumAndAnotherKindSwaps()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        PotionScript held = PickUp(player, scene.potionPrefabs[0]).GetComponent<PotionScript>();
        Assert.Same(held.gameObject, player.activeItem);
        // Places a potion of the first kind with the given count at the player's feet and takes it
        // with E.
        PotionScript Stack(int count)
        {
            var potion = Place(scene.potionPrefabs[0], player.transform.position).GetComponent<PotionScript>();
            Frame();
            potion.stackNumber = count;
            Tap(KeyCode.E);
            return potion;
        }

        PotionScript joined = Stack(2);
        // One plus two makes three, and the joined potion is destroyed.
        Assert.Equal(3, held.stackNumber);
        Assert.False(joined);
        // Three plus four would be seven, over the maximum of 5: the held stack fills to 5 and the
        // 2 left over stay on the potion, which falls back into the world.
        PotionScript overflow = Stack(4);
        Assert.Equal((5, 2), (held.stackNumber, overflow.stackNumber));
        Assert.Null(overflow.transform.parent);
        Assert.True(overflow.GetComponent<SphereCollider>().enabled);
        Assert.Equal("5", scene.itemDisplays.slotAmounts[0].text);

        // A different kind replaces the whole held stack, which is dropped, and the slot count
        // returns to 1.
        GameObject shield = PickUp(player, scene.potionPrefabs[2]);
        Assert.Same(shield, player.activeItem);
        Assert.Null(held.transform.parent);
        Assert.False(held.pickedUp);
        Assert.Equal("1", scene.itemDisplays.slotAmounts[0].text);
    }

    [Fact]
    public void OnlineSwappingAHeldStackForAnotherPotionSendsTheDroppedStacksOwnCount()
    {
        JoinRoom(2);
        IslandScene scene = Quiet();
        PlayerBase player = SpawnOnline(new Vector3(0, 1, 0));
        PickUp(player, scene.potionPrefabs[0]).GetComponent<PotionScript>().stackNumber = 5;
        PickUp(player, scene.potionPrefabs[2]);
        // Counts the DropItemStack lines whose last argument is 5, the count of the stack that was
        // dropped.
        Assert.Equal(2, log.Count(line => line.Contains("RPC DropItemStack") && line.EndsWith(", 5)")));
    }

    [Fact]
    public void DrinkingHealsByThePotionsValueUpToAHundredAndAnEmptiedStackLeaves()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        PotionScript potion = PickUp(player, scene.potionPrefabs[1]).GetComponent<PotionScript>();
        potion.stackNumber = 2;
        // 30 plus the potion's 50 gives 80 after one drink of 1.2 s; the second drink stops at 100
        // instead of 130 and uses up the stack.
        player.playerHealth = 30;

        Tap(KeyCode.Mouse0);
        Assert.True(player.drinking);
        Run(1.2f);
        Assert.Equal((80f, false, 1), (player.playerHealth, player.drinking, potion.stackNumber));
        Assert.Equal("1", scene.itemDisplays.slotAmounts[0].text);

        Tap(KeyCode.Mouse0);
        Run(1.2f);
        Assert.Equal(100, player.playerHealth);
        Assert.False(potion);
        Assert.Null(player.inventory[0]);
    }

    [Fact]
    public void NumberKeysAndScrollSwitchSlotsQTogglesTheBuilderWandFDropsAndDefeatDropsAll()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        GameObject wand = PickUp(player, scene.wandPrefabs[0]);

        // Slot 2, index 1, is empty, so nothing is active and the wand is hidden rather than
        // dropped.
        Tap(KeyCode.Alpha2);
        Assert.Equal(1, player.activeItemNum);
        Assert.Null(player.activeItem);
        Assert.False(wand.activeSelf);
        // A negative scroll moves one slot on; the axis is set back to 0 so that later frames stop
        // scrolling.
        Input.SetAxis("Mouse ScrollWheel", -1);
        Frame();
        Input.SetAxis("Mouse ScrollWheel", 0);
        Assert.Equal(2, player.activeItemNum);
        Tap(KeyCode.Alpha1);
        Assert.Same(wand, player.activeItem);
        Assert.True(wand.activeSelf);

        // Q selects the builder wand at index 5 and shows its renderer; a second Q returns to slot
        // 0 and hides it.
        Tap(KeyCode.Q);
        Assert.Equal(5, player.activeItemNum);
        Assert.True(player.builderWand.GetComponent<MeshRenderer>().enabled);
        Tap(KeyCode.Q);
        Assert.Equal(0, player.activeItemNum);
        Assert.False(player.builderWand.GetComponent<MeshRenderer>().enabled);

        Tap(KeyCode.F);
        Assert.Null(wand.transform.parent);
        Assert.Null(player.inventory[0]);

        // E takes the dropped wand back; the potion then goes into slot 2, and the wand stays
        // parented to the hand meanwhile.
        Tap(KeyCode.E);
        Tap(KeyCode.Alpha2);
        GameObject potion = PickUp(player, scene.potionPrefabs[0]);
        Assert.Same(player.rightHand, wand.transform.parent);
        Tap(KeyCode.Q);
        // With health at 0 and the builder wand selected, defeat still drops every item, clears
        // every slot icon and sets the Defeat flag.
        player.playerHealth = 0;
        Frame();
        Assert.Null(wand.transform.parent);
        Assert.Null(potion.transform.parent);
        Assert.True(scene.itemDisplays.slotIcons.All(icon => !icon.enabled));
        Assert.True(player.anim.GetBool("Defeat"));
    }

    [Fact]
    public void EmoteWheelOpensWithBShowsTheNamePointedAtDancesTheOneClickedAndAnItemKeyStopsIt()
    {
        IslandScene scene = Quiet();
        PlayerBase player = Spawn(scene, new Vector3(0, 1, 0));
        Frame();
        // A wheel segment's first child is its name label.
        bool NameShown(int emote) => scene.emoteWheel.transform.GetChild(emote - 1).GetChild(0).gameObject.activeSelf;

        Tap(KeyCode.B);
        Assert.True(scene.emoteWheel.activeSelf);
        Assert.True(Cursor.visible);
        // EmotePoints holds screen points over the segments; pointing at one shows only that
        // segment's name.
        Input.mousePosition = Island.EmotePoints[0];
        Frame();
        Assert.True(NameShown(1));
        Input.mousePosition = Island.EmotePoints[1];
        Frame();
        Assert.Equal((false, true), (NameShown(1), NameShown(2)));
        Tap(KeyCode.Mouse0);
        // Clicking segment 2 sets dance number 2, weights animator layer 4 fully and turns on root
        // motion; the cursor locks and the wheel closes.
        Assert.Equal((2, 1f, true), (player.anim.GetInteger("Dance Number"), player.anim.GetLayerWeight(4), player.anim.applyRootMotion));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(scene.emoteWheel.activeSelf);

        Tap(KeyCode.Alpha1);
        // An item key ends the dance by clearing the layer weight and root motion.
        Assert.Equal((0f, false), (player.anim.GetLayerWeight(4), player.anim.applyRootMotion));
    }

    [Fact]
    public void LocalPlayersSpellHittingAnotherPlayerShowsTheHitMarker()
    {
        JoinRoom(2);
        IslandScene scene = Quiet();
        PlayerBase player = SpawnOnline(new Vector3(0, 1, 0));
        SpawnRemote(2, new Vector3(0, 1, 10));
        // The spell starts 3 units short of the remote player at z 10 and moves at 20 units per
        // second.
        Projectile spell = Place(player.orb, new Vector3(0, 1, 7)).GetComponent<Projectile>();
        spell.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 20);
        spell.SetProjectileID(5);
        spell.SetOwnerViewID(player.photonView.ViewID);
        spell.SetDamage(10);

        Run(0.2f);
        Assert.True(scene.hitMarker.marker.enabled);
        // The hit is sent buffered with projectile id 5, the hit player's view 2002, the owner's
        // view 1001 and damage 10.
        Assert.True(Sent("RPC ProjectileHit OthersBuffered view 2002 (5, 2002, 1001, 10)"));
        Assert.False(spell);
        Run(0.5f);
        // Half a second later the marker has switched off again.
        Assert.False(scene.hitMarker.marker.enabled);
    }
}
