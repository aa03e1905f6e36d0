/*
 * Shows a minutes:seconds countdown to an absolute storm timestamp on the gameplay and spectator
 * texts, and colours the background by whether the storm is waiting or shrinking. Targets use
 * PhotonNetwork.Time when connected and unscaled time offline, matching how CircleScript computes
 * them.
 */
using UnityEngine;
using TMPro;
using Photon.Pun;
using UnityEngine.UI;

public class CircleTimeDisplay : MonoBehaviour
{
    public TMP_Text circleTimerGameplayText;
    public TMP_Text circleTimerSpectatorText;

    public Image backgroundColor;
    private float nextCircleTime;
    private bool waiting;

     public Color waitingColor;
     public Color activeColor;

    void Start()
    {
        // -1 means no target yet, so the text is left untouched.
        nextCircleTime = -1;

        waiting = true;
    }

    void Update()
    {
        if (waiting)
        {
            backgroundColor.color = waitingColor;
        }

        else
        {
            backgroundColor.color = activeColor;
        }

        if (nextCircleTime != -1)
        {
            float time = 0;

            if (PhotonNetwork.IsConnected)
            {
                time = (float)PhotonNetwork.Time;
            }
            else
            {
                time = Time.unscaledTime;
            }

            float timeUntillNext = nextCircleTime - time;

            // Clamped so an elapsed target shows 0:00 instead of a negative time.
            if (timeUntillNext < 0)
                timeUntillNext = 0;

            // For example, 75.4 seconds gives minutes "1" and seconds "15", shown as "1:15".
            string minutes = Mathf.Floor((timeUntillNext) / 60).ToString("0");
            string seconds = Mathf.Floor((timeUntillNext) % 60).ToString("00");

            string displayTime = minutes + ":" + seconds;

            if(circleTimerGameplayText)
            {
                circleTimerGameplayText.SetText($"{displayTime}");
            }

            if(circleTimerSpectatorText)
            {
                circleTimerSpectatorText.SetText($"{displayTime}");
            }
        }
    }

    public void SetNextStormTime(float nextStormTime)
    {
        nextCircleTime = nextStormTime;
    }

    public void SetStormWaiting(bool _waiting)
    {
        waiting = _waiting;
    }
}
