/*
 * Drives a shrinking storm zone by scaling and moving this object's parent transform, then damages
 * the local player while they are outside it. Start finds the CircleTimeDisplay and launches
 * WaitAndStartCircle, which holds until offline grid setup ends or every room player has cleared
 * "loading" (or a forced start), then runs ShrinkCircle for four phases and
 * ShrinkCircleUntilNothingIsLeft afterwards. Online, only the master client picks each new centre
 * and sends it with buffered RPCs. Other clients keep waiting and shrink when
 * StartCircleShrinkToPoints arrives. Offline, the same schedule runs locally on unscaled time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;

public class CircleScript : MonoBehaviour
{
    public List<int> stormTimes;
    public GameObject smog;
    private Transform circle;
    /// <summary>
    /// Counts completed phases and is advanced only by AdjustSize, so it also picks the stormTimes
    /// entry for each wait and shrink.
    /// </summary>
    private int circleNum = 0;
    /// <summary>
    /// Damage per tick, raised by one after each completed shrink.
    /// </summary>
    private int damageRate = 1;
    /// <summary>
    /// Target diameter of the next shrink, halved after every shrink: 900, 450, 225 and so on.
    /// </summary>
    private float circleSize;
    private float startSize = 900;

    /// <summary>
    /// Centre of the most recent shrink, used to keep the next centre inside the current circle.
    /// </summary>
    private Vector2 lastPoints;
    private PhotonView view;
    /// <summary>
    /// Holds the one running damage coroutine so it can be replaced when the player exits again.
    /// </summary>
    private Coroutine stormDamage;

    private CircleTimeDisplay circleTimeDisplay;

    public GameGenerator generator;
    void Start()
    {
        circle = this.transform.parent;
        circleSize = startSize;

        view = GetComponent<PhotonView>();

        GameObject gameManager = GameObject.FindGameObjectWithTag("Game Manager");

        if (gameManager)
        {
            circleTimeDisplay = gameManager.GetComponent<CircleTimeDisplay>();
        }
        else
        {
            Debug.Log("Can't find object with tag Game Manager");
        }

        StartCoroutine(WaitAndStartCircle());

    }

    IEnumerator WaitAndStartCircle()
    {
        if (!PhotonNetwork.IsConnected)
        {
            while (GridHandler.initializing == true)
            {
                yield return null;
            }
        }

        else
        {
            bool completed = false;

            // Each pass scans every player. The first one still flagged as loading makes the pass
            // yield a frame and start over. Players with no "loading" property count as ready.
            while(!completed && !generator.startMatchForced)
            {
                Dictionary<int, Player> dict = PhotonNetwork.CurrentRoom.Players;
                completed = true;

                foreach(KeyValuePair<int, Player> entry in dict)
                {
                    object _playerLoading;

                    if (entry.Value.CustomProperties.TryGetValue("loading", out _playerLoading))
                    {
                        if((bool)_playerLoading)
                        {
                            completed = false;
                            yield return null;
                            break;
                        }
                    }
                }
            }

        }

        StartCoroutine(ShrinkCircle());
    }

    void Update()
    {
       
    }
    void OnTriggerEnter(Collider col)
    {
        // smog is hidden while the camera is inside the zone.
        if (col.tag == "MainCamera" )
        {
            smog.SetActive(false);
        }

        if (col.tag == "Player")
        {
            GameObject player = col.gameObject;

            if (!CheckIfPlayerIsMe(player))
                return;

            PlayerBase playerBase = player.GetComponent<PlayerBase>();

            // Clearing inStorm ends the PlayerInStorm loop at its next one-second check.
            playerBase.inStorm = false;
        }
    }

    void OnTriggerExit(Collider col)
    {
        if (col.tag == "MainCamera")
        {
            smog.SetActive(true);
        }

        if (col.tag == "Player")
        {
            GameObject player = col.gameObject;

            if (!CheckIfPlayerIsMe(player))
                return;

            // Stopping the previous coroutine keeps a second exit from stacking two damage loops.
            if (stormDamage != null)
                StopCoroutine(stormDamage);

            stormDamage = StartCoroutine(PlayerInStorm(col.gameObject));
        }
    }

    private bool CheckIfPlayerIsMe(GameObject player)
    {
        // An object with no PhotonView, as offline, is treated as the local player.
        PhotonView playerView = player.GetComponent<PhotonView>();

        if (playerView && !playerView.IsMine)
            return false;

        return true;
    }

    /// <summary>
    /// Runs only when a shrink finishes, so circleSize becomes the target of the following phase.
    /// </summary>
    void AdjustSize()
    {
        circleNum++;
        damageRate++;
        Debug.Log(circleSize);
        circleSize /= 2;
    }

    IEnumerator ShrinkCircleToPoints(Vector2 circlePoints)
    {
        float t = 0;
        Vector3 startScale = circle.localScale, startPos = circle.position;
        lastPoints = circlePoints;
        // Only x and z come from the chosen point. Height stays at -150, and the y scale goes to
        // 100.
        Vector3 newPos = new Vector3(circlePoints.x, -150, circlePoints.y);

        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetStormWaiting(false);

            if(PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient)
            {
                // The countdown target is the end of this shrink, because the same stormTimes
                // entry sets its duration below.
                float stormTime = 30;

                if (circleNum < 4)
                {
                    stormTime = stormTimes[circleNum + 1];
                }

                float nextStormTime = stormTime + (PhotonNetwork.IsConnected ? (float)PhotonNetwork.Time : Time.unscaledTime);

                circleTimeDisplay.SetNextStormTime(nextStormTime);

                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("SetStormTime", RpcTarget.OthersBuffered, nextStormTime);
            }

            else
            {
                float stormTime = 30;

                if (circleNum < 4)
                {
                    stormTime = stormTimes[circleNum + 1];
                }

                float nextStormTime = stormTime + (PhotonNetwork.IsConnected ? (float)PhotonNetwork.Time : Time.unscaledTime);

                circleTimeDisplay.SetNextStormTime(nextStormTime);
            }


        }


        // t goes from 0 to 1 over the phase duration. For example, a 30 second entry at 60 fps
        // adds about 0.00056 per frame and takes about 1800 frames.
        while (t < 1)
        {
            if (circleNum < 4)
            {
                t += Time.deltaTime / stormTimes[circleNum + 1];
            }

            else
                t += Time.deltaTime / 60;

            circle.localScale = Vector3.Lerp(startScale, new Vector3(circleSize, 100, circleSize), t);
            circle.position = Vector3.Lerp(startPos, newPos, t);
            yield return null;
        }

        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetStormWaiting(true);
        }


        AdjustSize();
    }

    IEnumerator ShrinkCircle()
    {
        // Four phases, circleNum 0 to 3. On non-master clients circleNum advances through
        // RPC-driven shrinks, so their loop also ends.
        while (circleNum <= 3)
        {
            if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient && view)
            {
                PhotonDebugger.IncrementNumberOfMessages("circle");
                // Announces the absolute network time when this phase's shrink starts.
                view.RPC("SetStormTime", RpcTarget.OthersBuffered, (float)PhotonNetwork.Time + stormTimes[circleNum]);

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime((float)PhotonNetwork.Time + stormTimes[circleNum]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[circleNum]);
                Vector2 point;

                ///If circle is too big get random point near the center, otherwise get random point inside the last circle
                if (circle.localScale.x > 1200)
                    point = UnityEngine.Random.insideUnitCircle * 281.8f;
                else
                    point = UnityEngine.Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;

                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("StartCircleShrinkToPoints", RpcTarget.OthersBuffered, point);
                yield return StartCoroutine(ShrinkCircleToPoints(point));
            }

            else if (!PhotonNetwork.IsConnected)
            {
                yield return null;

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime(Time.unscaledTime + stormTimes[circleNum]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[circleNum]);
                Vector2 point;
                if (circle.localScale.x > 1200)
                    point = UnityEngine.Random.insideUnitCircle * 281.8f;
                else
                    point = UnityEngine.Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;

                yield return StartCoroutine(ShrinkCircleToPoints(point));
            }

            else
            {
                ///Wait for master client to setup their circle...
                yield return new WaitForSecondsRealtime(3);
            }

        }

        // After the fourth phase the zone keeps halving with the stormTimes[3] delay until its
        // scale reaches 0.01.
        StartCoroutine(ShrinkCircleUntilNothingIsLeft());
    }

    IEnumerator ShrinkCircleUntilNothingIsLeft()
    {
        while (circle.localScale.x > 0.01f)
        {
            if (PhotonNetwork.IsConnected && PhotonNetwork.IsMasterClient && view)
            {
                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("SetStormTime", RpcTarget.OthersBuffered, (float)PhotonNetwork.Time + stormTimes[3]);

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime((float)PhotonNetwork.Time + stormTimes[3]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[3]);
                Vector2 point;
                if (circle.localScale.x > 1200)
                    point = UnityEngine.Random.insideUnitCircle * 281.8f;
                else
                    point = UnityEngine.Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;

                PhotonDebugger.IncrementNumberOfMessages("circle");
                view.RPC("StartCircleShrinkToPoints", RpcTarget.OthersBuffered, point);
                yield return StartCoroutine(ShrinkCircleToPoints(point));
            }

            else if (!PhotonNetwork.IsConnected)
            {
                yield return null;

                if (circleTimeDisplay)
                {
                    circleTimeDisplay.SetNextStormTime(Time.unscaledTime + stormTimes[3]);
                }

                yield return new WaitForSecondsRealtime(stormTimes[3]);
                Vector2 point;
                if (circle.localScale.x > 1200)
                    point = UnityEngine.Random.insideUnitCircle * 281.8f;
                else
                    point = UnityEngine.Random.insideUnitCircle * (circle.localScale.x / 2 - circleSize / 2) + lastPoints;

                yield return StartCoroutine(ShrinkCircleToPoints(point));
            }

            else
            {
                ///Wait for master client to setup their circle...
                yield return new WaitForSecondsRealtime(3);
            }
        }
    }

    IEnumerator PlayerInStorm(GameObject player)
    {
        PlayerBase pBase = player.GetComponent<PlayerBase>();
        
        pBase.inStorm = true;
        // The half-second grace lets a quick re-entry clear inStorm before any damage.
        yield return new WaitForSeconds(.5f);

        while(pBase.inStorm)
        {
            // Applies the current damageRate, so damage grows the later the player is caught
            // outside.
            pBase.DoDamage(damageRate, null);
            yield return new WaitForSeconds(1f);
        }

        yield return null;
    }

    [PunRPC]
    public void SetStormTime(float currentStormTime)
    {
        if (circleTimeDisplay)
        {
            circleTimeDisplay.SetNextStormTime(currentStormTime);
        }
    }

    [PunRPC]
    public void StartCircleShrinkToPoints(Vector2 circlePoints)
    {
        StartCoroutine(ShrinkCircleToPoints(circlePoints));
    }
}
