using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

[PrimaryObject]
public class PotionScript : ItemScript
{
    [HideInInspector] public GameObject potionPrefab;
    public Potion potion;
    [HideInInspector] public List<Material> potionMats;
    [HideInInspector] public List<GameObject> potionParts;
    [HideInInspector] public MeshRenderer inside;

    private string potionName;

    // Start is called before the first frame update
    void Start()
    {
        // Awake is called again by hand. The stack fields are set after it, so Awake cannot
        // overwrite them.
        Awake();

        stackable = true;
        // Any count set between instantiation and the first frame is reset to 1 here.
        stackNumber = 1;
    }

    // Update is called once per frame
    void Update()
    {
        base.Update();

        if (isActive)
        {
            UpdateActivePotion();
        }
    }

    #region Plural Updates

    void OnDrawGizmosSelected()
    {
        base.OnDrawGizmosSelected();
    }

    #endregion

    void OnTriggerEnter(Collider col)
    {
        if (col.gameObject.tag == "Player")
        {
            if (col.gameObject.GetPhotonView())
            {
                // Only the client that owns the touching player handles the pickup. Offline, every
                // player passes.
                if (!col.gameObject.GetPhotonView().IsMine && PhotonNetwork.IsConnected) { return; }
            }

            col.gameObject.GetComponent<PlayerBase>().itemUI.AssignUIPotion(this);
        }
    }

    void OnTriggerStay(Collider col)
    {
        if (col.gameObject.tag == "Player")
        {
            if (col.gameObject.GetPhotonView())
            {
                if (!col.gameObject.GetPhotonView().IsMine && PhotonNetwork.IsConnected) { return; }
            }

            if (Input.GetKeyDown(KeyCode.E))
            {
                // Clears the pickup prompt first, because this object stops being a world item.
                if (col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj == this.gameObject)
                {
                    col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj = null;
                }

                InitializePotion(col.gameObject);

                if (photonView && PhotonNetwork.IsConnected)
                {
                    PhotonDebugger.IncrementNumberOfMessages("pick up potion");
                    // Sends the picker's actor number so other clients replay the same pickup.
                    // Buffered so late joiners see it as well.
                    photonView.RPC("PickUpOrAddPotion", RpcTarget.OthersBuffered, col.gameObject.GetComponent<PlayerBase>().photonView.Owner.ActorNumber, photonView.ViewID);
                }
            }
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.gameObject.tag == "Player")
        {
            if (col.gameObject.GetPhotonView())
            {
                if (!col.gameObject.GetPhotonView().IsMine && PhotonNetwork.IsConnected) { return; }
            }

            if (col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj == this.gameObject)
            {
                col.gameObject.GetComponent<PlayerBase>().itemUI.displayObj = null;
            }
        }
    }

    /// <summary>
    /// True only when the stack holds at least one potion and is not at its maximum.
    /// </summary>
    public bool CheckPotionNumber()
    {
        //if this potions stack is already full
        if (stackNumber == potion.maxStackNumber)
        {
            return false;
        }
        //if this potion doesn't have enough left for a stack
        else if (stackNumber < 1)
        {
            return false; 
        }
        //continue potion logic
        else
        {
            return true;
        }
    }

    /// <summary>
    /// Same type and size with room left merges into the held stack. A full stack, a different
    /// potion or a non-potion is dropped and this potion takes its slot. Empty hands take the
    /// potion with nothing dropped.
    /// </summary>
    void InitializePotion(GameObject player)
    {
        //set owner
        myOwner = player;
        playerBase = myOwner.GetComponent<PlayerBase>();

        //set pickedUp and isActive
        pickedUp = true;
        isActive = true;

        //disable collider
        gameObject.GetComponent<SphereCollider>().enabled = false;

        //set active potion obj
        if (potion.type == PotionType.Health)
        {
            playerBase.activePotionObj = playerBase.healthPotion;
        }
        else
        {
            playerBase.activePotionObj = playerBase.shieldPotion;
        }


        // Offline counts as local so the item display still updates.
        bool localPlayer = PhotonNetwork.IsConnected ? playerBase.photonView.IsMine : true;

        //if this isn't the first item a player has picked up
        if (playerBase.activeItem != null)
        {
            //check if the active item is a potion
            PotionScript pScript = playerBase.activeItem.GetComponent<PotionScript>();

            if (pScript)
            {
                //if the potions are of the same type and size
                if (pScript.potion.type == this.potion.type && pScript.potion.size == this.potion.size)
                {
                    //check potion number on the item directly in front of the player
                    if (pScript.CheckPotionNumber())
                    {
                        AddPotion(pScript, localPlayer);
                    }
                    //if the stack is full, swap the potions
                    else
                    {
                        SwapItems(true, localPlayer);
                    }
                }
                //if the potions are of a different type
                else
                {
                    //drop the item infront of the player and swap it
                    SwapItems(true, localPlayer);
                }
            }
            //if the item infront of the player isn't found then we need to discard it and swap with the new item
            else
            {
                SwapItems(true, localPlayer);
            }
           
        }
        //first item to be picked up
        else
        {
            SwapItems(false, localPlayer);
        }
    }

    void UpdateActivePotion()
    {
        if (potion.type == PotionType.Health)
        {
            playerBase.activePotionObj = playerBase.healthPotion;
        }
        else
        {
            playerBase.activePotionObj = playerBase.shieldPotion;
        }

        playerBase.activePotion = this; 
    }

    void AddPotion(PotionScript pScript, bool localPlayer = true)
    {
        int playerID;

        if (PhotonNetwork.IsConnected)
        {
            playerID = playerBase.photonView.Owner.ActorNumber;
        }
        else
        {
            playerID = 1;
        }

        // Overflow example with Mini (max 5): held 4 plus this 3 gives 7. The held stack becomes 5
        // and this potion keeps 3 - (5 - 4) = 2. It then stays in the world with no owner.
        if (pScript.stackNumber + this.stackNumber > this.potion.maxStackNumber)
        {
            this.stackNumber -= this.potion.maxStackNumber - pScript.stackNumber;
            pScript.stackNumber = this.potion.maxStackNumber;

            this.pickedUp = false;
            this.isActive = false;
            this.myOwner = null;
            this.playerBase = null;
            EnableSphereCollider();
        }
        else
        {
            // The whole stack fits, so this object goes away. Offline it is destroyed at once;
            // online only the master client destroys the networked object.
            pScript.stackNumber += this.stackNumber;
            this.isActive = false;

            if (PhotonNetwork.IsConnected)
            {
                if (localPlayer)
                {
                    PhotonDebugger.IncrementNumberOfMessages("pickup potion");
                    photonView.RPC("PickUpOrAddPotion", RpcTarget.OthersBuffered, playerID, pScript.photonView.ViewID);
                }

                if (PhotonNetwork.IsMasterClient)
                {
                    StartCoroutine(WaitAndDestroyPhoton());
                }
            }
            else if (!PhotonNetwork.IsConnected)
            {
                Destroy(this.gameObject);
            }
            
        }


        // Runs after either branch so the displayed amount matches the held stack.
        if (localPlayer)
        {
            ItemDisplays.itemDisplay.UpdateAmount(pScript);
        }
    }

    IEnumerator WaitAndDestroyPhoton()
    {
        //this gets the network variables in a stable state for half a second before potentially destroying the potion
        //lag compensation so two people picking up the last potion can't spawn in a 10th one
        yield return new WaitForSecondsRealtime(0.5f);

        // The wait uses realtime, so it ignores timeScale.
        PhotonNetwork.Destroy(this.photonView);
    }

    /// <summary>
    /// When itemToDrop is true, the currently held item is dropped with zero force and no direction
    /// before this potion takes its place.
    /// </summary>
    void SwapItems(bool itemToDrop, bool localPlayer = true)
    {       
        //if there was already something there, throw it away so it can slurp
        if (itemToDrop)
        {
            if (localPlayer && photonView && PhotonNetwork.IsConnected)
            {
                if (!playerBase.activeItem.GetComponent<ItemScript>().stackable)
                {
                    PhotonDebugger.IncrementNumberOfMessages("drop potion");
                    photonView.RPC("DropItem", RpcTarget.OthersBuffered, playerBase.photonView.Owner.ActorNumber, playerBase.activeItem.GetPhotonView().ViewID, 0.0f, Vector3.zero);
                }
                else
                {
                    PhotonDebugger.IncrementNumberOfMessages("drop potion stack");
                    photonView.RPC("DropItemStack", RpcTarget.OthersBuffered, playerBase.photonView.Owner.ActorNumber, playerBase.activeItem.GetPhotonView().ViewID, 0.0f, Vector3.zero, playerBase.activeItem.GetComponent<ItemScript>().stackNumber);
                }
            }    
            
            playerBase.DropItem(playerBase.activeItem, 0.0f, Vector3.zero);
        }

        //swap out the ItemDisplay objects
        if (localPlayer)
        {
            if (potion.type == PotionType.Health)
            {
                // potionMats[0] is the health material and [1] the other type's, so the list needs
                // at least two entries.
                ItemDisplays.itemDisplay.AssignItem(potionPrefab, potionMats[0], this.gameObject.GetComponent<PotionScript>());
            }
            else
            {
                ItemDisplays.itemDisplay.AssignItem(potionPrefab, potionMats[1], this.gameObject.GetComponent<PotionScript>());
            }
        }

        //if this isn't a local player
        if (playerBase.photonView && !playerBase.photonView.IsMine && PhotonNetwork.IsConnected)
        {
            //add in without changing the inventory's position
            playerBase.inventory.Add(gameObject);
        }
        //this is a local player
        else
        {
            //add potion in at the right spot in the player inventory
            playerBase.inventory[playerBase.activeItemNum] = gameObject;
        }
       
        //disable the world objects
        transform.SetParent(playerBase.transform);
        foreach (GameObject obj in potionParts)
        {
            obj.SetActive(false);
        }
       
        //set the active item in playerbase
        playerBase.activeItem = this.gameObject;
    }

    #region Photon RPCs

    [PunRPC]
    public void PickUpOrAddPotion(int ownerID, int potionID)
    {
        // The RPC is received by this view; a different potion ID means the call is ignored.
        if (photonView.ViewID != potionID) { return; }

        GameObject[] playerList = GameObject.FindGameObjectsWithTag("Player");

        foreach (GameObject go in playerList)
        {
            // Every player object whose owner matches runs the pickup.
            if (go.GetComponent<PlayerBase>().photonView.Owner.ActorNumber == ownerID)
            {
                InitializePotion(go);
            }
        }
    }

    #endregion

    /// <summary>
    /// Editor callback. Derives rarity, icon colour, value and stack maximum from size. Any size
    /// other than Mini, Quarter or Half gets the Full values (100, stack 1).
    /// </summary>
    void OnValidate()
    {   
        #region Set iconColor and potionRarity

        if (potion.size == PotionSize.Mini)
        {
            potion.potionRarity = Rarity.Normal;
            potion.iconColor = new Color(80.0f / 255.0f, 158.0f / 255.0f, 2.0f / 255.0f, 1);
            potion.value = 10;
            potion.maxStackNumber = 5;

            // On an object that is not active in the hierarchy, such as a prefab asset, potionName
            // keeps its old value and the rename below is skipped.
            if (gameObject.activeInHierarchy)
            {
                potionName = "Mini";
            }
        }
        else if (potion.size == PotionSize.Quarter)
        {
            potion.potionRarity = Rarity.Unique;
            potion.iconColor = new Color(0.0f / 255.0f, 147.0f / 255.0f, 185.0f / 255.0f, 1);
            potion.value = 25;
            potion.maxStackNumber = 3;

            if (gameObject.activeInHierarchy)
            {
                potionName = "Quarter";
            }
        }
        else if (potion.size == PotionSize.Half)
        {
            potion.potionRarity = Rarity.Super;
            potion.iconColor = new Color(172.0f / 255.0f, 78.0f / 255.0f, 212.0f / 255.0f, 1);
            potion.value = 50;
            potion.maxStackNumber = 2;

            if (gameObject.activeInHierarchy)
            {
                potionName = "Half";
            }
        }
        else
        {
            potion.potionRarity = Rarity.Extraordinary;
            potion.iconColor = new Color(218.0f / 255.0f, 132.0f / 255.0f, 61.0f / 255.0f, 1);
            potion.value = 100;
            potion.maxStackNumber = 1;

            if (gameObject.activeInHierarchy)
            {
                potionName = "Full";
            }
        }

        #endregion


        #region Set Potion Colors

        if (potion.type == PotionType.Health)
        {
            // inside and potionMats must be assigned, or validation throws.
            inside.material = potionMats[0];
        }
        else
        {
            inside.material = potionMats[1];
        }

        #endregion


        #region Set Potion Name

        //if the potion name has not been updated
        if (this.name != potionName + " Potion" && gameObject.activeInHierarchy)
        {
            this.name = potionName + " Potion";
        }

        #endregion
    }
}
