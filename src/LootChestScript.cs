/*
 * Opening runs on the client whose player pressed E; online, it is mirrored to the other clients
 * through RPCs on the GameGenerator's PhotonView, carrying the chest index. The opened flag makes
 * each path run at most once per chest. Offline the items are created locally; online only the
 * master client creates them, and it sends their ViewIDs so every client pushes the same objects.
 */
using UnityEngine;
using Photon.Pun;

/// <summary>
/// A chest in a level; E opens it once and it pushes out one random wand and one random potion.
/// </summary>
public class LootChestScript : MonoBehaviour
{
    public int chestIndex;
    public float pushForce = 300;

    private bool opened = false;
    private GameGenerator gameGenerator;

    void Awake()
    {
        // The GameGenerator is looked up once in Awake; a chest can open only when one exists in
        // the scene.
        gameGenerator = FindObjectOfType<GameGenerator>();
    }

    void OnTriggerStay(Collider col)
    {
        if (opened || col.gameObject.tag != "Player")
        {
            return;
        }
        // Online, another client's player standing in the trigger is ignored; offline, or when the
        // collider has no PhotonView, any Player can open the chest.
        if (col.gameObject.GetPhotonView() && !col.gameObject.GetPhotonView().IsMine && PhotonNetwork.IsConnected)
        {
            return;
        }

        if (Input.GetKeyDown(KeyCode.E))
        {
            ReleaseTheItems();
            if (PhotonNetwork.IsConnected)
            {
                PhotonDebugger.IncrementNumberOfMessages("chest");
                // The other clients learn of the opening through the chest index and the opener's
                // actor number; an opener who is not the master client creates nothing in
                // ReleaseTheItems.
                gameGenerator.GetComponent<PhotonView>().RPC("ChestOpened", RpcTarget.OthersBuffered, chestIndex, PhotonNetwork.LocalPlayer.ActorNumber);
            }
        }
    }

    /// <summary>
    /// Online only the master client creates the items, and tells the others which ones they are.
    /// </summary>
    public void ReleaseTheItems()
    {
        if (opened)
        {
            return;
        }
        opened = true;

        // Random.Range with integers excludes its upper bound, so any index from 0 to Count - 1
        // can be picked; an empty list makes the indexing throw.
        GameObject wandPrefab = gameGenerator.generator.wands[Random.Range(0, gameGenerator.generator.wands.Count)];
        GameObject potionPrefab = gameGenerator.potions[Random.Range(0, gameGenerator.potions.Count)];
        // Both items appear one unit above the chest.
        Vector3 itemPosition = transform.position + Vector3.up;

        if (!PhotonNetwork.IsConnected)
        {
            PushOut(Instantiate(wandPrefab, itemPosition, Quaternion.identity));
            PushOut(Instantiate(potionPrefab, itemPosition, Quaternion.identity));
        }
        else if (PhotonNetwork.IsMasterClient)
        {
            GameObject wand = PhotonNetwork.Instantiate(wandPrefab.name, itemPosition, Quaternion.identity);
            GameObject potion = PhotonNetwork.Instantiate(potionPrefab.name, itemPosition, Quaternion.identity);
            PushOut(wand);
            PushOut(potion);

            PhotonDebugger.IncrementNumberOfMessages("chest");
            gameGenerator.GetComponent<PhotonView>().RPC("ForceItemsOutOfChest", RpcTarget.OthersBuffered, chestIndex,
                new int[] { wand.GetPhotonView().ViewID, potion.GetPhotonView().ViewID });
        }
    }

    public void ForceItemsOutOfChest(int[] viewIDs)
    {
        // Marks the chest opened without creating anything, so a later press of E on this client
        // does nothing.
        opened = true;
        foreach (int viewID in viewIDs)
        {
            PhotonView item = PhotonView.Find(viewID);
            // Views not found on this client are skipped.
            if (item)
            {
                PushOut(item.gameObject);
            }
        }
    }

    private void PushOut(GameObject item)
    {
        // Picks a random yaw from 0 to 359 and adds half a unit of lift: a yaw of 90 gives (1, 0,
        // 0), and the direction becomes (1, 0.5, 0), which is passed with pushForce to
        // AddForceToItem.
        Vector3 direction = Quaternion.Euler(0, Random.Range(0, 360), 0) * Vector3.forward;
        item.GetComponent<ItemScript>().AddForceToItem(pushForce, direction + Vector3.up * 0.5f);
    }
}
