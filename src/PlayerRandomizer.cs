/*
 * Gives a player a random skin texture, hair style and hair color from the lists on the scene's
 * GameGenerator, and shares the chosen indices over Photon. Awake picks the indices only on the
 * owning client or when offline. It reseeds Unity's random generator from the clock first and
 * restores the old seed through GameGenerator afterwards. Other clients get the indices through a
 * buffered RPC and build the same look by calling the same skin and hair methods.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using System;

public class PlayerRandomizer : MonoBehaviour
{
    GameGenerator playerGenerator;
    [HideInInspector] public Transform playerHead;
    PhotonView view;


    void Awake()
    {      
        playerGenerator = FindObjectOfType<GameGenerator>();
        if (playerGenerator && playerHead)
        {          
            view = GetComponent<PhotonView>();
            // Remote copies of a networked player stop here and wait for the owner's RPC instead
            // of rolling their own look.
            if (view && !view.IsMine && PhotonNetwork.IsConnected) { return; }
            // The seed mixes the current millisecond with unscaled time in milliseconds, so
            // players spawned close together are unlikely to share a seed; the shared seed is put
            // back right after.
            UnityEngine.Random.InitState(DateTime.Now.Millisecond + (int)(Time.unscaledTime * 1000.0f));
            RandomizePlayer();
            GameGenerator.SetRandomToOldSeed();
        }
    }

    void RandomizePlayer()
    {
        int skin = UnityEngine.Random.Range(0, playerGenerator.generator.playerTextures.Count);
        AddSkinTexture(skin);

        int hair = UnityEngine.Random.Range(0, playerGenerator.generator.hairStyles.Count);
        int hairColor = UnityEngine.Random.Range(0, playerGenerator.generator.hairColors.Count);
        AddHair(hair, hairColor);

        if (view && PhotonNetwork.IsConnected)
        {
            PhotonDebugger.IncrementNumberOfMessages("set player textures");
            // OthersBuffered means clients that join later also receive the call and apply the
            // same indices.
            view.RPC("SetPlayerPlayerTextures", RpcTarget.OthersBuffered, view.ViewID, skin, hair, hairColor);
        }
    }

    void AddSkinTexture(int skinTextureIndex)
    {
        Material newMat = new Material(Shader.Find("Standard"));
        newMat.mainTexture = playerGenerator.generator.playerTextures[skinTextureIndex];

        SkinnedMeshRenderer renderer = GetComponentInChildren<SkinnedMeshRenderer>();

        renderer.material = newMat;
    }

    void AddHair(int hairStyleIndex, int hairColorIndex)
    {
        // The hair is parented to the head at the head's position and keeps the prefab's own
        // rotation.
        GameObject hairStyle = Instantiate(playerGenerator.generator.hairStyles[hairStyleIndex], playerHead.position, Quaternion.Euler(playerGenerator.generator.hairStyles[hairStyleIndex].transform.eulerAngles), playerHead);

        // Hair prefabs with children carry their mesh on the first child's SkinnedMeshRenderer;
        // prefabs without children use a MeshRenderer on the root.
        if (hairStyle.transform.childCount > 0)
        {
            hairStyle.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>().material = playerGenerator.generator.hairColors[hairColorIndex];
        }
        else
        {
            hairStyle.GetComponent<MeshRenderer>().material = playerGenerator.generator.hairColors[hairColorIndex];
        }
    }

    [PunRPC]
    void SetPlayerPlayerTextures(int viewID, int skinTextureIndex, int hairStyleIndex, int hairColorIndex)
    {
        // Awake caches the view only when both the generator and the head were found, so it is
        // fetched here if it is still missing.
        if (!view) { view = GetComponent<PhotonView>(); }

        // Calls addressed to a different view ID are ignored.
        if (view.ViewID != viewID) { return; }

        AddSkinTexture(skinTextureIndex);
        AddHair(hairStyleIndex, hairColorIndex);
    }
}
