/*
 * Shared state for pickup items: owner, stack count, held flag, plus the Rigidbody and pickup
 * SphereCollider fetched in Awake, which EnableSphereCollider and AddForceToItem rely on. Each
 * frame, while held, Update zeroes velocity. Both RPCs resolve the item's view, find the remote
 * copy of the player with the given actor number, and make it drop the item if that player's
 * inventory holds it; the stack variant then sets the dropped item's count.
 */
using UnityEngine;
using Photon.Pun;

/// <summary>
/// What wands and potions share: being picked up, held, dropped and pushed.
/// </summary>
public class ItemScript : MonoBehaviourPun
{
    [HideInInspector] public bool isActive;
    [HideInInspector] public bool pickedUp;
    [HideInInspector] public bool stackable;
    [HideInInspector] public int stackNumber = 1;
    [HideInInspector] public GameObject myOwner;
    [HideInInspector] public PlayerBase playerBase;

    protected Rigidbody body;
    protected SphereCollider pickupTrigger;

    protected void Awake()
    {
        body = GetComponent<Rigidbody>();
        pickupTrigger = GetComponent<SphereCollider>();
    }

    protected void Update()
    {
        // A held item rides in its owner's hand and keeps no push of its own.
        if (pickedUp && body)
        {
            body.velocity = Vector3.zero;
        }
    }

    protected void OnDrawGizmosSelected()
    {
    }

    public void EnableSphereCollider()
    {
        pickupTrigger.enabled = true;
    }

    public void AddForceToItem(float force, Vector3 direction)
    {
        if (body)
        {
            // Clearing velocity first gives the same throw whatever the item was doing; direction
            // is normalized, so force 500 along (0,0,2) adds force (0,0,500).
            body.velocity = Vector3.zero;
            body.AddForce(direction.normalized * force);
        }
    }

    /// <summary>
    /// The remote copy of the owner's player drops the item; the owner's own client dropped it
    /// already.
    /// </summary>
    [PunRPC]
    public void DropItem(int ownerActor, int itemViewID, float force, Vector3 direction)
    {
        DropFromRemotePlayer(ownerActor, itemViewID, force, direction);
    }

    [PunRPC]
    public void DropItemStack(int ownerActor, int itemViewID, float force, Vector3 direction, int stackNumber)
    {
        ItemScript item = DropFromRemotePlayer(ownerActor, itemViewID, force, direction);
        if (item)
        {
            // The count goes on the item found by view ID, not necessarily on this object.
            item.stackNumber = stackNumber;
        }
    }

    private ItemScript DropFromRemotePlayer(int ownerActor, int itemViewID, float force, Vector3 direction)
    {
        PhotonView itemView = PhotonView.Find(itemViewID);
        // An unknown view ID drops nothing.
        if (!itemView)
        {
            return null;
        }

        foreach (GameObject player in GameObject.FindGameObjectsWithTag("Player"))
        {
            PlayerBase owner = player.GetComponent<PlayerBase>();
            // Only a remote copy owned by ownerActor qualifies; the local player is skipped.
            if (owner.photonView.IsMine || owner.photonView.Owner.ActorNumber != ownerActor)
            {
                continue;
            }
            // If that player doesn't hold the item, the search ends with null and no stack count
            // is set.
            if (owner.inventory.Contains(itemView.gameObject))
            {
                owner.DropItem(itemView.gameObject, force, direction);
                return itemView.GetComponent<ItemScript>();
            }
        }
        return null;
    }
}
