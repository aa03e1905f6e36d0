/*
 * Batches block damage reported through AddHealthUpdate into two parallel lists; Update then ships
 * the whole batch as one RPC and empties the lists, and each receiver applies every entry to all
 * blocks whose grid node carries that index.
 */
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;

/// <summary>
/// Collects the damage done to built blocks and sends it to the other clients once a frame.
/// </summary>
public class Build : MonoBehaviour
{
    private List<int> updatedIndexes = new List<int>();
    private List<float> updatedDamages = new List<float>();

    public void AddHealthUpdate(int index, float damage)
    {
        updatedIndexes.Add(index);
        updatedDamages.Add(damage);
    }

    void Update()
    {
        // The lists are emptied even when offline, so the batch cannot keep growing without a
        // connection.
        if (updatedIndexes.Count == 0)
        {
            return;
        }

        PhotonView view = GetComponent<PhotonView>();
        if (view && PhotonNetwork.IsConnected)
        {
            PhotonDebugger.IncrementNumberOfMessages("block health");
            // With OthersBuffered the sender is left out, and clients that join later also receive
            // the batch.
            view.RPC("UpdateBlockHealth", RpcTarget.OthersBuffered, updatedIndexes.ToArray(), updatedDamages.ToArray());
        }
        updatedIndexes.Clear();
        updatedDamages.Clear();
    }

    [PunRPC]
    public void UpdateBlockHealth(int[] indexes, float[] damages)
    {
        for (int i = 0; i < indexes.Length; i++)
        {
            foreach (BlockHealth block in FindObjectsOfType<BlockHealth>())
            {
                if (block.gridNode != null && block.gridNode.index == indexes[i])
                {
                    block.SetHealth(damages[i]);
                }
            }
        }
    }
}
