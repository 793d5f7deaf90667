/*
 * Runs a capture-the-flag flag over Mirror networking. Each frame, Update hides the flag outside
 * capture-the-flag mode and otherwise calls VisualFlag_Update, where the server moves the flag
 * with its carrier, drops it when the carrier's health reaches zero, returns it when it has no
 * carrier or falls below -125, and scans nearby players for pickups. OnPickup lets an enemy take
 * the flag and a teammate return a loose one. Init_ThrowFlag launches a dropped flag and starts a
 * ten-second return countdown, and ResetFlag clears the GameManager carrier before
 * ResetFlagPosition sends the flag home.
 */
using UnityEngine;
using Mirror;
using System;
using System.Collections;
using System.Collections.Generic;
public class TeamFlagPickup : NetworkBehaviour{




	[Header("Flag Conditions")]

	public Team flag_team = Team.Red;
	public Rigidbody flag_rb = null;
	public Player player_parent = null;
	/// <summary>
	/// Only flagTaken is a SyncVar; clients read it to pick visuals, while strayFlag and
	/// pickupBuffer are changed here only by server-side code.
	/// </summary>
	[SyncVar] public bool flagTaken = false;
	public bool strayFlag = false;
	public bool pickupBuffer = false;

[Header("Flag Visuals")]
	public SpriteRenderer pickupRend = null;
	public GameObject minimapIcon = null;
	public Transform flagIndicator = null;
[Header("Flag Positions")]
	public Vector3 originPos = Vector3.zero;
	public Vector3 originRot = Vector3.zero;


	/// <summary>
	/// Seconds left in the Flag_ResetTimer countdown.
	/// </summary>
	int flagResetTimer = 0;

	void Update(){
		if(GameManager.current.currentGameMode != GameMode.Capture_The_Flag) {
			// Outside capture-the-flag mode, position sync stops and every flag visual is hidden.
			GetComponent<NetworkTransform>().syncPosition = false;
			pickupRend.gameObject.SetActive(false);
			minimapIcon.SetActive(false);
			flagIndicator.gameObject.SetActive(false);
		} else {
			GetComponent<NetworkTransform>().syncPosition = true;
			VisualFlag_Update();
			IndicatorPulse();

		}

	}

	void FixedUpdate(){

		if(isServer){
			// Each server physics step pushes a loose flag down harder than gravity alone.
			if(strayFlag && !flagTaken) flag_rb.AddRelativeForce(0,-1.5f,0, ForceMode.VelocityChange);
		}

	}
	[Server]
	public void Init_ThrowFlag(){
		// Blocks the pickup scan for 1.25 seconds, so the player who dropped the flag, still
		// inside the sphere, cannot take it straight back.
		StartCoroutine("Pickup_Buffer");

		switch(flag_team){
			case Team.Red:
			GameManager.current.Init_ServerMessage("<color=red>Red</color> flag dropped!");
			GameManager.current.redFlagCarrier = null;
			break;
			case Team.Blue:
			GameManager.current.Init_ServerMessage("<color=cyan>Blue</color> flag dropped!");
			GameManager.current.bluFlagCarrier = null;
			break;
		}
		flag_rb.isKinematic = false;
		// The flag is put at the carrier's pose first, so the relative force throws it up 45.5 and
		// forward 135.5 along the carrier's facing.
		flag_rb.rotation = player_parent.transform.rotation;
		flag_rb.position = player_parent.transform.position;
		flag_rb.AddRelativeForce(0,45.5f,135.5f, ForceMode.VelocityChange);
		player_parent.holdingFlag = false;
		player_parent.Target_RecieveGameMessage("You dropped the flag.");
		strayFlag = true;

		flagTaken = false;
		// Stopping before starting restarts the countdown on a repeat drop rather than running
		// two.
		StopCoroutine("Flag_ResetTimer");
		StartCoroutine("Flag_ResetTimer");
	}

	void VisualFlag_Update(){

		if(!flagTaken) {
			pickupRend.gameObject.SetActive(true);
			flagIndicator.gameObject.SetActive(true);
			minimapIcon.SetActive(true);
			} else {
			pickupRend.gameObject.SetActive(false);
			flagIndicator.gameObject.SetActive(false);
		}


		if(player_parent && flagTaken){
			if(isServer)
				transform.position = player_parent.transform.position;

			// A dead carrier drops the flag on the server; clients also clear their reference.
			if(player_parent.currentHealth <= 0){
				if(isServer)
					Init_ThrowFlag();
				player_parent = null;
			}
		}


		if(isServer) {

			// A flag at home is kinematic; a stray flag keeps physics so it can fall and roll.
			if(!flagTaken && !strayFlag){
				flag_rb.isKinematic = true;
			}

			if(flagTaken && player_parent == null){
				ResetFlag();
			}

			if(transform.position.y <= -125){
				ResetFlag();
			}


			// The sphere sits 1.65 above the flag, with radius 10.65, and checks only the Player
			// layer.
			Vector3 sphereHeight = new Vector3(transform.position.x, transform.position.y + 1.65f, transform.position.z);
			Collider[] curCollide = Physics.OverlapSphere(sphereHeight, 10.65f, LayerMask.GetMask("Player"));
			if(curCollide.Length > 0){
				foreach(Collider c in curCollide){
					if(c != null){
						Player fp = c.gameObject.GetComponent<Player>();
						if(fp.currentCondition == GameCondition.In_Game){
							// Once one player takes the flag, later colliders in the same scan are
							// refused.
							if(!flagTaken)
								OnPickup(fp);
						}
					}
				}
			}

		} else {
			// Clients never simulate the flag; its position comes from NetworkTransform.
			flag_rb.isKinematic = true;
		}
	}

	[Server]
	public void OnPickup(Player p){

		if(!GameManager.current.gameMode_started) return;
		if(p.currentHealth <= 0) return;
		if(p.currentTeam == Team.Neutral)return;
		if(pickupBuffer) return;
		if(flagTaken) return;

		switch(flag_team){
			case Team.Red:
			// A teammate touching their own loose flag returns it, e.g. a red player at a stray
			// red flag calls ResetFlag; at base nothing happens.
			if(p.currentTeam == Team.Red && strayFlag){
				ResetFlag();
			}
			if(p.currentTeam == Team.Blue){
				GameManager.current.redFlagCarrier = p;
				GameManager.current.Init_ServerMessage("<color=red>Red</color> flag picked up by " + p.playerNickname + "!");
				GameManager.current.Rpc_PlayAnnouncer("redFlagTaken");
				p.holdingFlag = true;
				flagTaken = true;
				player_parent = p;
			}

			break;
			case Team.Blue:
			if(p.currentTeam == Team.Blue && strayFlag){
				ResetFlag();
			}
			if(p.currentTeam == Team.Red){
				GameManager.current.bluFlagCarrier = p;
				GameManager.current.Init_ServerMessage("<color=cyan>Blue</color> flag picked up by " + p.playerNickname + "!");
				GameManager.current.Rpc_PlayAnnouncer("blueFlagTaken");
				p.holdingFlag = true;
				flagTaken = true;
				player_parent = p;
			}
			break;
		}
	}
	[Server]
	public void ResetFlag(){
		// Stops a pending countdown so it cannot fire a second reset.
		StopCoroutine("Flag_ResetTimer");
		switch(flag_team){
			case Team.Red:
			GameManager.current.Init_ServerMessage("<color=red>Red</color> flag returned.");
			GameManager.current.Rpc_PlayAnnouncer("redFlagReturned");
			if(GameManager.current.redFlagCarrier){

				GameManager.current.redFlagCarrier.holdingFlag = false;
				GameManager.current.redFlagCarrier = null;
			}
			break;
			case Team.Blue:
			GameManager.current.Init_ServerMessage("<color=cyan>Blue</color> flag returned.");
			GameManager.current.Rpc_PlayAnnouncer("blueFlagReturned");
			if(GameManager.current.bluFlagCarrier){

				GameManager.current.bluFlagCarrier.holdingFlag = false;
				GameManager.current.bluFlagCarrier = null;
			}
			break;
		}

		ResetFlagPosition();
	}

	[Server]
	public void ResetFlagPosition(){
		player_parent = null;
		flag_rb.isKinematic = true;
		strayFlag = false;
		flagTaken = false;
		flag_rb.velocity = Vector3.zero;
		// The teleport goes to clients through NetworkTransform; the rotation is set on the
		// server.
		GetComponent<NetworkTransform>().RpcTeleport(originPos);
		transform.rotation = Quaternion.Euler(originRot);
		StartCoroutine("Pickup_Buffer");
	}

	IEnumerator Pickup_Buffer(){
		pickupBuffer = true;
		yield return new WaitForSeconds(1.25f);
		pickupBuffer = false;
	}

	IEnumerator Flag_ResetTimer(){

		// Each pass decrements, then waits one second: ten passes, ten seconds, ended early if the
		// flag is taken.
		flagResetTimer = 10;

		do{
			if(flagTaken) {
				yield break;
			}
			flagResetTimer--;
			yield return new WaitForSeconds(1);
		} while(flagResetTimer > 0);


		// Checked again because a pickup can happen during the last wait.
		if(flagTaken) yield break;

			ResetFlag();
	}

	void IndicatorPulse(){

		// Only the local player's distance matters, so each client scales its own indicator.
		if(!Player.current) return;

		float distance = Vector3.Distance(Player.current.transform.position, transform.position);

		// Distance bands set the target scale, eased at 8.5 per second; exactly 60, 245 or 545
		// match no band and keep the current scale.
		if(distance < 60f){
		flagIndicator.localScale = Vector3.Lerp(flagIndicator.localScale, Vector3.one, (8.5f) * Time.deltaTime);
		}
		if(distance > 60 && distance < 245){
		flagIndicator.localScale = Vector3.Lerp(flagIndicator.localScale, new Vector3(3.5f,3.5f,3.5f), (8.5f) * Time.deltaTime);
		}
		if(distance > 245 && distance < 545){
		flagIndicator.localScale = Vector3.Lerp(flagIndicator.localScale, new Vector3(6.5f,6.5f,6.5f), (8.5f) * Time.deltaTime);
		}
		if(distance > 545 && distance < 745){
		flagIndicator.localScale = Vector3.Lerp(flagIndicator.localScale, new Vector3(9.5f,9.5f,9.5f), (8.5f) * Time.deltaTime);
		}
		if(distance >= 745){
		flagIndicator.localScale = Vector3.Lerp(flagIndicator.localScale, new Vector3(13.5f,13.5f,13.5f), (8.5f) * Time.deltaTime);
		}
	}
}
/// <summary>
/// Pairs a sound tag with its clip; Serializable lets Unity edit it in the Inspector.
/// </summary>
[Serializable]
public class AnnouncerSFX{
	public string soundTag = "Null";
	public AudioClip soundClip = null;
}
