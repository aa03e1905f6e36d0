using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using Random = UnityEngine.Random;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;   
using ExitGames.Client.Photon;
using UnityEngine.UI;
using static GhostWandScript;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using TMPro;

public class GameGenerator : MonoBehaviour
{
    [SerializeField]
    public Generator generator;

    public bool generateLevels = true;

    private List<Vector3> levelLocations;
    public List<int> levels;
    public List<GameObject> potions;

    private static int seedCalls = 0;
    private static int oldSeed = 0;
    private static int hostSeed = 0;

    List<LootChestScript> lootChests;
    private LootChestScript[] arrayOfLoot;

    private PhotonView view;

    public GridHandler gridHandler;
    public bool startMatchForced = false;
    void Awake()
    {
        view = GetComponent<PhotonView>();

        lootChests = new List<LootChestScript>();

        if(CheckForAssets())
        {
            int newSeed = GenerateSeed();

            if (view && PhotonNetwork.IsConnected)
            {
                if (SceneManager.GetActiveScene().name != "Launcher" && SceneManager.GetActiveScene().name != "Esports Launcher")
                {
                    GetRoomSeed();
                }
            }

            else if (!PhotonNetwork.IsConnected)
            {
                if (SceneManager.GetActiveScene().name != "Launcher" && SceneManager.GetActiveScene().name != "Esports Launcher")
                    SetRandomSeed(newSeed, "");
            }
        }
    }

    IEnumerator WaitForRoomSeed()
    {
        if(!PhotonNetwork.IsConnected)
        {
            yield return new WaitForSeconds(.2f);

            if(PhotonNetwork.IsConnected)
            {
                GetRoomSeed();
            }
        }

        yield return null;
    }
    public void SendRandomSeed(int randomSeed)
    {
        PhotonDebugger.IncrementNumberOfMessages("seed");
        oldSeed = randomSeed;
        ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable() { { "room_seed", randomSeed } };
        PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps);

        SetRandomSeed(randomSeed, "");

        if (!view)
            view = GetComponent<PhotonView>();

        view.RPC("GetRoomSeed", RpcTarget.OthersBuffered);
    }

    [PunRPC]
    void GetRoomSeed()
    {
        object randomSeed;
        PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("room_seed", out randomSeed);
        oldSeed = (int)randomSeed;
        UnityEngine.Random.InitState((int)randomSeed);
        BeginGeneratingLevels();
    }

    [PunRPC]
    void SetRandomSeed(int randomSeed, string hostName)
    {
        oldSeed = randomSeed;

        Random.InitState(randomSeed);
        BeginGeneratingLevels();
    }

    public static int GetOldRandomSeed()
    {
        return oldSeed;
    }

    public static void SetRandomToOldSeed()
    {
        UnityEngine.Random.InitState(oldSeed);
    }
    public int GenerateSeed()
    {
        int milliseconds = DateTime.Now.Millisecond;
        int seconds = DateTime.Now.Second;
        int minutes = DateTime.Now.Minute;

        string time = minutes.ToString("00") + seconds.ToString("00") + milliseconds.ToString("0000");

        seedCalls++;

        return int.Parse(time);
    }

    
    private void GenerateLevel()
    {
        levelLocations = new List<Vector3>();

        for (int i = -1; i < 2; i++)
        {
            for (int x = -1; x < 2; x++)
            {
                levelLocations.Add(new Vector3(400 * i, 0, 400 * x));
            }
        }

        levels = Enumerable.Range(0, generator.levels.Count).ToList();

        int[] usableLevels = new int[9];

        for (int i = 0; i < 9; i++)
        {
            int index = UnityEngine.Random.Range(0, levels.Count);
            usableLevels[i] = levels[index];
            levels.Remove(levels[index]);
        }

        GenerateLevelFromIndexes(usableLevels);
    }

    private void BeginGeneratingLevels()
    {
        MaterialDrainValue.ResetCurrentMaterialIndex();

        if (generateLevels && SceneManager.GetActiveScene().name != "Launcher" && SceneManager.GetActiveScene().name != "Esports Launcher")
            GenerateLevel();

        StartCoroutine(gridHandler.InitializeGrid());
    }

    private void GenerateLevelFromIndexes(int[] indexes)
    {
        for (int i = 0; i < 9; i++)
        {
            GameObject level = Instantiate(
                generator.levels[indexes[i]],
                levelLocations[i],
                Quaternion.Euler(new Vector3(0, 0, 0)),
                this.transform
                
            );

            SetLayerAndTagRecursively(level, "Environment");
        }

        this.transform.position = new Vector3(-10, 0, -10);
    }

    private void SetLayerAndTagRecursively(GameObject obj, string layerName)
    {
        int layer = LayerMask.NameToLayer(layerName);

        //Check Null
        if (null == obj)
        {
            return;
        }

        obj.layer = layer;
        obj.tag = layerName;

        //Check all children
        foreach (Transform child in obj.transform)
        {
            if (null == child)
            {
                continue;
            }

            if (child.gameObject.layer == LayerMask.NameToLayer("Level Editor"))
                continue;

            if (child.gameObject.tag == "Wand")
                continue;

            if (child.gameObject.tag == "Potion")
                continue;

            SetLayerAndTagRecursively(child.gameObject, layerName);
        }
    }

    private bool CheckForAssets()
    {
        if (generator.levels.Count < 9)
        {
            for (int i = 0; i < generator.testLevels.Count; i++)
            {
                generator.levels.Add(generator.testLevels[i]);

                if (generator.levels.Count == 9)
                    break;
            }

            if (generator.levels.Count < 9)
            {
                Debug.LogError(
                    "You need at least nine (9) levels to generate a map. Please add more levels (Prefab) to the Assets/Levels folder.");
                return false;
            }
        }

        if (generator.wands.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) wand to generate a map. Please add more wands (Prefab) to the Assets/Wands folder.");
            return false;
        }

        if (generator.hairStyles.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) hairstyle to generate a player. Please add more hairstyles (Prefab) to the Assets/Do Not Edit OR Delete/Core Prefabs/HairStyles folder.");
            return false;
        }

        if (generator.hairColors.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) haircolor to generate a player. Please add more haircolors (Material) to the Assets/Materials/Hair Materials folder.");
            return false;
        }

        if (generator.playerTextures.Count < 1)
        {
            Debug.LogError(
                "You need at least one (1) player texture to generate a player. Please add more player textures (Texture) to the Assets/Textures/PlayerTextures folder.");
            return false;
        }

        return true;
    }


    // Update is called once per frame
    void Update()
    {



    }

    [PunRPC]
    public void ChestOpened(int chestIndex, int playerID)
    {
        if (lootChests.Count <= 0)
        {
            GetLootChests();
        }

        LootChestScript chest = GetChest(chestIndex);

        if (!chest) return;

        chest.ReleaseTheItems();
    }

    [PunRPC]
    public void ForceItemsOutOfChest(int chestIndex, int[] viewIDs)
    {
        if (lootChests.Count <= 0)
        {
            GetLootChests();
        }

        LootChestScript chest = GetChest(chestIndex);

        if (!chest) return;

        chest.ForceItemsOutOfChest(viewIDs);
    }

    [PunRPC]
    public void ForcePlayerDrop()
    {
        startMatchForced = true;
    }

    private LootChestScript GetChest(int chestIndex)
    {
        if (lootChests.Count <= 0)
            return null;

        LootChestScript chest = lootChests.Find((lootChest) =>
        {
            return lootChest.chestIndex == chestIndex;
        });

        if(!chest)
        {
            arrayOfLoot = FindObjectsOfType<LootChestScript>();

            foreach (LootChestScript c in arrayOfLoot)
            {
                if(c.chestIndex == chestIndex)
                {
                    return c;
                }
            }

            return null;
        }


        return chest;
    }

    private void GetLootChests()
    {
        GameObject[] objects = GameObject.FindGameObjectsWithTag("LootChest");

        foreach (GameObject obj in objects)
        {
            LootChestScript script = obj.GetComponent<LootChestScript>();
            
            if(script)
            {
                lootChests.Add(script);
            }
        }
    }
}
