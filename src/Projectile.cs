/*
 * Networked projectile that removes itself when it hits scenery and applies damage to players and
 * building blocks. Callers set the damage, owner view ID and projectile ID through the setters.
 * SetProjectileID renames the object, so GetProjectile can find it again by tag and name. Only the
 * client that owns the shooter handles a hit: it sends a player hit over an RPC and applies it
 * locally, or records building damage with the Build manager. GetNextAvailableProjectileID hands
 * out IDs from a separate numeric block for each actor.
 */
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using Quaternion = UnityEngine.Quaternion;
using Vector3 = UnityEngine.Vector3;

public class Projectile : MonoBehaviour
{
    private float damage;
    private int OwnerViewID;
    private int projectileID;

    void Start()
    {
        
    }

    void OnTriggerEnter(Collider collider)
    {
        GameObject objectHit = collider.gameObject;


        // Mesh and terrain colliders count as scenery, and the projectile is removed unless the
        // collider is the object named Safe Zone. Removal goes through GetProjectile, so it
        // destroys the first Projectile-tagged object named with this ID; Destroy takes effect
        // after the frame, so the checks below still run.
        if (objectHit.GetComponent<MeshCollider>() || objectHit.GetComponent<TerrainCollider>())
        {
            if (objectHit.name != "Safe Zone")
            {
                Destroy(GetProjectile(projectileID).gameObject);
            }

        }
        else if (objectHit.GetComponent<BoxCollider>())
        {
            if (objectHit.tag == "Building" && objectHit.name != "Safe Zone")
            {
                Destroy(GetProjectile(projectileID).gameObject);
            }
            
        }

        //check players
        foreach(GameObject playerObj in GameObject.FindGameObjectsWithTag("Player"))
        {
            PhotonView photonView = playerObj.GetComponent<PhotonView>();

            // The loop stops at the first player view owned by this client. If that player is the
            // shooter, the hit is handled; if it is anyone else, this client ignores the hit. If
            // no owned player view is found, the hit is handled.
            if (photonView && photonView.IsMine)
            {
                if (photonView.ViewID == OwnerViewID)
                {
                    break;
                }
                else
                {
                    return;
                }
            }
        }

        //check for player hit
        if (objectHit.tag == "Player")
        {
            PhotonView enemyView = objectHit.GetComponent<PhotonView>();

            if (!enemyView) { return; }
            // A projectile never damages its own shooter.
            if(enemyView.ViewID == OwnerViewID) { return; }
            

            PlayerBase player = objectHit.GetComponent<PlayerBase>();

            PhotonDebugger.IncrementNumberOfMessages("projectile hit");
            // Other clients get the hit through a buffered RPC, while this client applies it
            // directly in the next call.
            player.photonView.RPC("ProjectileHit", RpcTarget.OthersBuffered, projectileID, enemyView.ViewID, OwnerViewID, damage);
            player.ProjectileHit(projectileID, enemyView.ViewID, OwnerViewID, this.damage);
        }
        //if the projectile hits a building
        else if (objectHit.tag == "Building")
        {
            GameObject buildManagerObj = GameObject.FindGameObjectWithTag("Build Manager");

            if (!buildManagerObj)
            {
                Debug.LogError("No Build Manager Found");
                return;
            }

            Build build = buildManagerObj.GetComponent<Build>();

            //get their blockinfo
            BlockHealth blockInfo = objectHit.transform.parent.parent.gameObject.GetComponent<BlockHealth>();
            
            // The block's BlockHealth sits two levels above the hit collider. The damage is queued
            // on the Build manager by grid index and applied to the block at once.
            build.AddHealthUpdate(blockInfo.gridNode.index, damage);
            blockInfo.SetHealth(this.damage);

            Destroy(this.gameObject);
        }
    }

    public void SetDamage(float _damage)
    {
        damage = _damage;
    }

    public float GetDamage()
    {
        return damage;
    }

    public void SetProjectileID(int _projectileID)
    {
        projectileID = _projectileID;
        // The name carries the ID that GetProjectile and GetNextAvailableProjectileID search for.
        gameObject.name = projectileID.ToString();
    }

    public void SetOwnerViewID(int _ownerViewID)
    {
        OwnerViewID = _ownerViewID;
    }

    /// <summary>
    /// Linear search over all Projectile-tagged objects; returns null when none has this ID as its
    /// name.
    /// </summary>
    public static Projectile GetProjectile(int projectileID)
    {
        GameObject[] projectilesList = GameObject.FindGameObjectsWithTag("Projectile");

        for(int i = 0; i < projectilesList.Length; i++)
        {
            if (projectilesList[i].name == projectileID.ToString())
            {
                return projectilesList[i].GetComponent<Projectile>();
            }
        }

        return null;
    }

    /// <summary>
    /// Each actor searches its own block, e.g. actor 2 checks 501 to 999; offline counts as actor 1.
    /// The last number of each block is never returned. Returns -1 when the block is used up.
    /// </summary>
    public static int GetNextAvailableProjectileID()
    {
        // For actor 3, the loop tries 1001 through 1499 in order.
        int playerActorNumber = PhotonNetwork.IsConnected ? PhotonNetwork.LocalPlayer.ActorNumber : 1;

        GameObject[] projectiles = GameObject.FindGameObjectsWithTag("Projectile");
        //3 players, 500 projectiles each, player 1: 1 - 500, player 2: 501 - 1000, player 3: 1001 - 1500
        for (int i = (playerActorNumber - 1) * 500 + 1; i < (playerActorNumber - 1) * 500 + 500; i++)
        {
            bool matchFound = false;

            // Each candidate ID is compared by name against every live projectile, so the lowest
            // unused number in the block is returned.
            for(int j = 0; j < projectiles.Length; j++)
            {
                if (projectiles[j].name == i.ToString())
                {
                    matchFound = true;
                    break;
                }
            }

            if (!matchFound) { return i; }
        }

        Debug.Log("Ran Out of Projectile IDs for this player");

        return -1;
    }
}
