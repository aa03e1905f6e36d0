/*
 * Makes a wand lying in the world pickable and, once picked up, the holder's spell source. Trigger
 * callbacks react only to the local player when connected, or to any player offline. Entering
 * range shows the wand in the player's item UI, and pressing E inside range runs InitializeWand,
 * which parents the wand to the right hand, drops the previous item and updates the inventory. The
 * pickup is then sent as the PickUpWand RPC so other clients run the same InitializeWand. In the
 * editor, OnValidate derives the Wand stats from rarity and type and colours the aura particles.
 */
using UnityEngine;
using Photon.Pun;

[PrimaryObject]
public class WandScript : ItemScript
{
    /// <summary>
    /// OnValidate recounts this from the children tagged Aura and passes it to SetAuras.
    /// </summary>
    [HideInInspector] public int auraCount = 1;
    [HideInInspector] public GameObject wandPrefab;
    public Wand wand;
    /// <summary>
    /// SetAuras sets this to the first child, and InitializeWand and UpdateActiveWand copy it to
    /// playerBase.spawnPoint.
    /// </summary>
    [HideInInspector] public Transform magicOrigin;

    private void Start()
    {
        Awake();
        // Child effects start hidden while the wand lies in the world, and TurnOnParticleEffects
        // shows them on pickup.
        HideParticleEffects();
    }

    private void Update()
    {
        base.Update();
        // isActive is only set by InitializeWand, so only a held wand keeps
        // playerBase.activeWandObj and spawnPoint pointed at itself every frame.
        if (isActive)
        {
            UpdateActiveWand();
        }
    }

    private void OnTriggerEnter(Collider col)
    {
        //Checks if the player is within trigger range
        if (col.gameObject.tag == "Player")
        {
            // When connected, a player whose PhotonView belongs to another client is ignored, so
            // only the local UI reacts. Offline, or with no PhotonView, the player passes.
            if (col.gameObject.GetPhotonView())
            {
                if (!col.gameObject.GetPhotonView().IsMine && PhotonNetwork.IsConnected)
                {
                    return;
                }
            }

            // Shows this wand in the player's item UI while in range, and OnTriggerExit clears
            // that entry again.
            col.gameObject.GetComponent<PlayerBase>().itemUI.AssignUIWand(this);
        }
    }

    private void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    /*
    *Info: This function does the following:
    * - Checks if the player is within trigger range of a wand.
    * - This allows the player to equip this wand by pressing the e button
    */
    private void OnTriggerStay(Collider col)
    {
        if (col.gameObject.tag == "Player")
        {
            if (col.gameObject.GetPhotonView())
            {
                if (!col.gameObject.GetPhotonView().IsMine && PhotonNetwork.IsConnected)
                {
                    return;
                }
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                // Clears the UI entry first so the display no longer refers to this wand once it
                // is in hand.
                if (col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj == gameObject)
                {
                    col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj = null;
                }
                InitializeWand(col.gameObject);
                ItemDisplays.itemDisplay.AssignItem(wandPrefab, gameObject.GetComponent<MeshRenderer>().material, gameObject.GetComponent<WandScript>());
                if(photonView && PhotonNetwork.IsConnected)
                {
                    PhotonDebugger.IncrementNumberOfMessages("pickup wand");
                    // This client has already run InitializeWand, so the RPC goes only to the
                    // others. Buffering lets clients that join later replay the pickup, and
                    // PickUpWand matches the actor number and ViewID sent here.
                    photonView.RPC("PickUpWand", RpcTarget.OthersBuffered, col.gameObject.GetComponent<PlayerBase>().photonView.Owner.ActorNumber, photonView.ViewID);
                }
            }
        }
    }

    /*
*Info: This function clears the item display attached to this wand when the player leaves its trigger range.
*/
    private void OnTriggerExit(Collider col)
    {
        if (col.gameObject.tag == "Player")
        {
            if (col.gameObject.GetPhotonView())
            {
                if (!col.gameObject.GetPhotonView().IsMine && PhotonNetwork.IsConnected)
                {
                    return;
                }
            }

            // Clears the entry only if it still shows this wand, so a different wand's entry is
            // left alone.
            if (col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj == gameObject)
            {
                col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj = null;
            }
        }
    }

    /*
    *Info: This function does the following:
    * - Assignes this wand to the player.
    * - Drops any items currently being used by the player.
    */
    private void InitializeWand(GameObject player)
    {
        myOwner = player;
        playerBase = myOwner.GetComponent<PlayerBase>();

        pickedUp = true;
        isActive = true;

        // Disabling the pickup collider stops further trigger callbacks, so the held wand can't be
        // picked up again or reshow its UI.
        gameObject.GetComponent<SphereCollider>().enabled = false;
        transform.parent = playerBase.rightHand;
        transform.localPosition = Vector3.zero;
        transform.localScale = Vector3.one;
        // Zero local position and unit scale seat the wand at the hand, and the -90 degree X
        // rotation sets its orientation relative to the hand.
        transform.localEulerAngles = new Vector3(-90, 0, 0);

        //Sets the Wand as playerBase's currentWand and attatch the wand to the player.
        playerBase.activeWandObj = gameObject;
        playerBase.spawnPoint = magicOrigin;
        TurnOnParticleEffects();

        // Any previous active item is dropped before this wand takes its place.
        if (playerBase.activeItem != null)
        {
            // Only the owning client sends DropItem. It goes to all clients, buffered, with the
            // item's ViewID or -1 when the item has no PhotonView.
            if (photonView && PhotonNetwork.IsConnected && playerBase.photonView.IsMine)
            {
                PhotonDebugger.IncrementNumberOfMessages("drop wand");
                photonView.RPC("DropItem", RpcTarget.AllBuffered, playerBase.photonView.Owner.ActorNumber, playerBase.activeItem.GetPhotonView() ? playerBase.activeItem.GetPhotonView().ViewID : -1, 0f, Vector3.zero);
            }
            // The local drop also runs on remote copies that reach here through PickUpWand.
            playerBase.DropItem(playerBase.activeItem);
        }

        // On another player's copy the wand is appended to the inventory. For the local or offline
        // player it replaces the slot at activeItemNum, so that index must already exist.
        if (playerBase.photonView && !playerBase.photonView.IsMine && PhotonNetwork.IsConnected)
        {
            //Adds the wand to the players inventory
            playerBase.inventory.Add(gameObject);
        }
        else
        {
            //Adds the wand to the players inventory
            playerBase.inventory[playerBase.activeItemNum] = gameObject;
        }

        // activeItem is set last because the drop above still needs the old value.
        playerBase.activeItem = gameObject;
    }

    /*
    *Info: This function sets the wand object as the activeWand and updates the magicOrigin to be used as the spawnPoint for spells.
    */
    private void UpdateActiveWand()
    {
        //Sets the Wand as playerBase's currentWand and attatch the wand to the player. 
        playerBase.activeWandObj = gameObject;
        playerBase.spawnPoint = magicOrigin;
    }

    /*
    *Info: This function activates all of the child objects. 
    * - This allows child objects to be used to make the active wand look shiny
    */
    private void TurnOnParticleEffects()
    {
        // Walks every child by index, aura particle systems included.
        for (int i = 0; i < transform.childCount; i++)
        {
            transform.GetChild(i).gameObject.SetActive(true);
        }
    }

    /*
    *Info: This function disables all of the child objects. 
    * - This allows us to disable particle effects that look bad while a wand is still in the world.
    */
    public void HideParticleEffects()
    {
        for (int i = 0; i < transform.childCount; i++)
        {
          transform.GetChild(i).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Unity runs this in the editor when inspector values change, so the derived Wand fields
    /// follow every edit of rarity, type or damage.
    /// </summary>
    private void OnValidate()
    {
        // Counts every child tagged Aura wherever it sits, while SetAuras reads the auras by child
        // index 0, 1 and 2.
        int tempAura = 0;
        for (int i = 0; i < transform.childCount; i++)
        {
            if (transform.GetChild(i).tag == "Aura")
            {
                tempAura += 1;
            }
        }
        auraCount = tempAura;
        SetAuras(auraCount);

        // Rarity fixes the icon colour and damage range. Any rarity other than the four named
        // cases, Extraordinary included, gets the default range of 10 to 100.
        switch (wand.rarity)
        {
            case Rarity.Common:
                wand.iconColor = new Color(0.541f, 0.565f, 0.580f, 1);
                wand.baseDamage = 2;
                wand.maxDamage = 20;
                break;

            case Rarity.Normal:
                wand.iconColor = new Color(0.314f, 0.62f, 0.008f, 1);
                wand.baseDamage = 4;
                wand.maxDamage = 40;
                break;

            case Rarity.Unique:
                wand.iconColor = new Color(0, 0.576f, 0.725f, 1);
                wand.baseDamage = 6;
                wand.maxDamage = 60;
                break;


            case Rarity.Super:
                wand.iconColor = new Color(0.675f, 0.306f, 0.831f, 1);
                wand.baseDamage = 8;
                wand.maxDamage = 80;
                break;
            default:
                wand.iconColor = new Color(0.855f, 0.518f, 0.239f, 1);
                wand.baseDamage = 10;
                wand.maxDamage = 100;
                break;
        }

        // spellNum is 15 for Single, 3 for Burst and 1 for every other type.
        switch (wand.type)
        {
            case WandType.Single:
                wand.spellNum = 15;
                break;
            case WandType.Burst:
                wand.spellNum = 3;
                break;
            default:
                wand.spellNum = 1;
                break;
        }

        // Keeps damage inside the rarity range. For example, a Unique wand with damage 0 becomes
        // 6, and one with damage 75 becomes 60.
        if (wand.damage < wand.baseDamage)
        {
            wand.damage = wand.baseDamage;
        }
        else if (wand.damage > wand.maxDamage)
        {
            wand.damage = wand.maxDamage;
        }

        // Runs after rarity and type have been read, and it overwrites any speed edited in the
        // inspector.
        SetSpellSpeed();
    }

    /*
    *Info: This method sets the default spell velocity based on rarity and type of wand.
    */
    private void SetSpellSpeed()
    {
        // For each rarity and type pair, baseSpeed and spellSpeed share one value, with minSpeed
        // and maxSpeed bounding it. A Normal Beam wand, for example, gets 37.5 with a range of
        // 37.5 to 62.5. A rarity or type outside the listed ones leaves all speeds unchanged.
        if (wand.rarity == Rarity.Common)
        {
            // Single keeps one speed, Orb can only slow below it, and Burst and Beam can only rise
            // above it.
            if (wand.type == WandType.Single)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = wand.minSpeed = 20;
            }
            else if (wand.type == WandType.Orb)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = 25;
                wand.minSpeed = 20;
            }
            else if (wand.type == WandType.Burst)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 25;
                wand.maxSpeed = 35;
            }
            else if (wand.type == WandType.Beam)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 30;
                wand.maxSpeed = 50;
            }
        }

        if (wand.rarity == Rarity.Normal)
        {
            if (wand.type == WandType.Single)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = wand.minSpeed = 20;
            }
            else if (wand.type == WandType.Orb)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = 30;
                wand.minSpeed = 20;
            }
            else if (wand.type == WandType.Burst)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 30;
                wand.maxSpeed = 40;
            }
            else if (wand.type == WandType.Beam)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 37.5f;
                wand.maxSpeed = 62.5f;
            }
        }

        if (wand.rarity == Rarity.Unique)
        {
            if (wand.type == WandType.Single)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = wand.minSpeed = 25;
            }
            else if (wand.type == WandType.Orb)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = 40;
                wand.minSpeed = 30;
            }
            else if (wand.type == WandType.Burst)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 40;
                wand.maxSpeed = 50;
            }
            else if (wand.type == WandType.Beam)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 50;
                wand.maxSpeed = 75;
            }
        }

        if (wand.rarity == Rarity.Super)
        {
            if (wand.type == WandType.Single)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = wand.minSpeed = 25;
            }
            else if (wand.type == WandType.Orb)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = 50;
                wand.minSpeed = 35;
            }
            else if (wand.type == WandType.Burst)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 50;
                wand.maxSpeed = 65;
            }
            else if (wand.type == WandType.Beam)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 62.5f;
                wand.maxSpeed = 87.5f;
            }
        }

        if (wand.rarity == Rarity.Extraordinary)
        {
            if (wand.type == WandType.Single)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = wand.minSpeed = 30;
            }
            else if (wand.type == WandType.Orb)
            {
                wand.baseSpeed = wand.spellSpeed = wand.maxSpeed = 60;
                wand.minSpeed = 40;
            }
            else if (wand.type == WandType.Burst)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 60;
                wand.maxSpeed = 80;
            }
            else if (wand.type == WandType.Beam)
            {
                wand.baseSpeed = wand.spellSpeed = wand.minSpeed = 75;
                wand.maxSpeed = 100;
            }
        }
    }

    private void SetAuras(int auras)
    {
        // Stops when there are no children or the first child has no ParticleSystem, leaving
        // magicOrigin and the aura fields unchanged.
        if (transform.childCount == 0) { return; }
        if (!transform.GetChild(0).GetComponent<ParticleSystem>()) { return; }

        // The first aura child doubles as the spell spawn point.
        magicOrigin = transform.GetChild(0);
        wand.aura1 = transform.GetChild(0);
        var main1 = wand.aura1.GetComponent<ParticleSystem>().main;
        main1.startColor = wand.aura1Color;
        // Auras 2 and 3 are children 1 and 2, which must exist and carry a ParticleSystem. With
        // four or more auras, only this block runs, because the next one requires exactly three.
        if (auras >= 2)
        {
            wand.aura2 = transform.GetChild(1);
            var main2 = wand.aura2.GetComponent<ParticleSystem>().main;
            main2.startColor = wand.aura2Color;
        }
        if (auras == 3)
        {
            wand.aura3 = transform.GetChild(2);
            var main3 = wand.aura3.GetComponent<ParticleSystem>().main;
            main3.startColor = wand.aura3Color;
        }
    }

    /// <summary>
    /// Called on the other clients through OthersBuffered; the ID test below makes only the picked
    /// wand react.
    /// </summary>
    [PunRPC]
    public void PickUpWand(int ownerID, int wandID)
    {
        // Every WandScript instance receives the call, so this test limits the work to the wand
        // that was picked up.
        if (photonView.ViewID != wandID)
        {
            return;
        }

        // Every player whose owner has the given actor number runs InitializeWand. If none is
        // found, nothing happens.
        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            if (player.GetComponent<PlayerBase>().photonView.Owner.ActorNumber == ownerID)
            {
                InitializeWand(player);
            }
        }
    }
}
