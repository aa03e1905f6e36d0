/*
 * Opens and closes an emote wheel with the B key and plays the chosen dance on the local player's
 * animator. Update looks up the player on each frame until one is found, toggles the wheel, and
 * stops the dance once emoteActive turns false. ActivateEmote sets the animator parameters, hides
 * the wheel, weights layer 4 fully and locks the cursor; StopEmote reverses the animator part.
 * toggleWheel and emoteActive are static, so every instance shares them.
 */
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;

public class AnimationWheel : MonoBehaviour
{
	private PlayerBase myPlayer;

	public static bool toggleWheel;

	public static bool emoteActive;

	private bool lastEmoteValue;

	public List<GameObject> emoteTexts;

	private void Start()
	{
		toggleWheel = false;
		emoteActive = false;
	}

	private void Update()
	{
		if (!myPlayer)
		{
			GetLocalPlayer();
		}
		if (Input.GetKeyDown(KeyCode.B))
		{
			if (toggleWheel)
			{
				ResetWheel(toggle: false);
			}
			else
			{
				ResetWheel(toggle: true);
			}
		}
		// lastEmoteValue is cleared in StopEmote, so the stop runs on one frame only.
		if (emoteActive != lastEmoteValue && !emoteActive)
		{
			StopEmote();
		}
	}

	public void DisplayName(Transform obj)
	{
		obj.GetChild(0).gameObject.SetActive(true);
	}

	public void HideName(Transform obj)
	{
		obj.GetChild(0).gameObject.SetActive(false);
	}

	public void ActivateEmote(int emoteNum)
	{
		myPlayer.anim.SetInteger("Dance Number", emoteNum);
		myPlayer.anim.SetTrigger("Start Dancing");
		myPlayer.anim.applyRootMotion = true;
		ResetWheel(toggle: false);
		myPlayer.anim.SetLayerWeight(4, 1f);
		emoteActive = true;
		lastEmoteValue = true;
		Cursor.visible = false;
		Cursor.lockState = CursorLockMode.Locked;
	}

	private void GetLocalPlayer()
	{
		GameObject[] players = GameObject.FindGameObjectsWithTag("Player");
		foreach (GameObject playerObj in players)
		{
			PlayerBase player = playerObj.GetComponent<PlayerBase>();
			// A connected client takes the player it owns; offline, or for a player without a
			// PhotonView, any player matches. With several matches, the last one wins.
			if (player.photonView && player.photonView.IsMine && PhotonNetwork.IsConnected)
			{
				myPlayer = player;
			}
			else if (!player.photonView || !PhotonNetwork.IsConnected)
			{
				myPlayer = player;
			}
		}
	}

	private void StopEmote()
	{
		myPlayer.anim.SetTrigger("Stop Dancing");
		myPlayer.anim.applyRootMotion = false;
		myPlayer.anim.SetLayerWeight(4, 0f);
		lastEmoteValue = false;
	}

	public void ResetWheel(bool toggle)
	{
		GameObject wheel = transform.GetChild(0).gameObject;
		// The toggle argument doesn't set visibility: the wheel flips its current state, and
		// toggle is only stored in toggleWheel.
		wheel.SetActive(!wheel.activeInHierarchy);
		if (emoteTexts.Count > 0)
		{
			for (int i = 0; i < emoteTexts.Count; i++)
			{
				emoteTexts[i].SetActive(false);
			}
		}
		toggleWheel = toggle;
	}
}
