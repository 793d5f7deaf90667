/*
 * Networked player: holds its synced nickname, team, health, score and respawn state, and runs the
 * server logic for entering, spawning, dying and respawning. The local player's Update sends
 * Cmd_EnterGame once the map exists; the server chooses spectating or a team and calls Spawn,
 * which places the player and restores health. The server's Update then runs Handle_Death once per
 * life, crediting the tagged attacker, and Respawn counts down three seconds before spawning
 * again. Feedback reaches clients through the Target and Client RPCs at the end.
 */
using System.Collections;
using Mirror;
using UnityEngine;

public class Player : NetworkBehaviour
{
    #region Declarations

    /// <summary>
    /// The local player, set in Start.
    /// </summary>
    public static Player current;

    public GameObject cameraObject = null;
    public AudioSource local_aSrc = null;

    [SerializeField] private AudioClip hitSound = null;
    [SerializeField] private PlayerModelSFX playerModelSFX = new PlayerModelSFX();

    [Header("Player State")]
    [SyncVar] public string playerNickname;
    [SyncVar] public GameCondition currentCondition = GameCondition.Buffering;
    [SyncVar] public Team currentTeam = Team.Neutral;
    [SyncVar] public bool holdingFlag = false;

    [Header("Health")]
    [SyncVar] public int currentHealth = 0;
    [SyncVar] public int maxHealth = 100;
    [SyncVar] public bool isHurt = false;
    [SyncVar] public bool isPushed = false;
    [SyncVar] public bool isInvincible = false;
    /// <summary>
    /// The last player credited for damage; cleared on each Spawn.
    /// </summary>
    public Player player_damageTagged = null;

    [Header("Score / Respawn")]
    [SyncVar] public int kills = 0;
    [SyncVar] public int deaths = 0;
    [SyncVar] public int respawnTimer = 0;

    /// <summary>
    /// Makes the entry request go out once.
    /// </summary>
    private bool askedToEnter = false;
    /// <summary>
    /// Keeps Handle_Death from running each frame while health stays at or below zero before the
    /// respawn.
    /// </summary>
    private bool isDead = false;

    #endregion

    #region SyncVar Setters

    public int NetworkcurrentHealth
    {
        get { return currentHealth; }
        // Caps only the top: with maxHealth 100, setting 125 stores 100, while negative values
        // pass unchanged.
        set { currentHealth = Mathf.Min(value, maxHealth); }
    }

    // Hurt lasts 1 s, longer than a blast's 0.95 s life, so one blast hurts once.
    public bool NetworkisHurt
    {
        get { return isHurt; }
        set
        {
            isHurt = value;

            if (!value)
                return;

            // A fatal hit plays no hurt sound, leaving the death sound to Handle_Death.
            if (currentHealth > 0)
                PlaySfx(playerModelSFX.hurtSfx);

            StartCoroutine(ClearState(true));
        }
    }

    public bool NetworkisPushed
    {
        get { return isPushed; }
        set
        {
            isPushed = value;

            if (value)
                StartCoroutine(ClearState(false));
        }
    }

    IEnumerator ClearState(bool hurt)
    {
        yield return new WaitForSeconds(1f);

        // Writes the field directly, not through the setter, so no sound or new timer starts.
        if (hurt)
            isHurt = false;
        else
            isPushed = false;
    }

    #endregion

    #region Unity Callbacks

    private void Start()
    {
        // Disabling other players' cameras leaves the local one as the view, and the camera
        // controller focuses on it.
        if (isLocalPlayer)
        {
            current = this;
            CameraFunction.current.focusedPlayer = gameObject;
            CameraFunction.current.CameraReset();
        }
        else
            cameraObject.SetActive(false);
    }

    private void Update()
    {
        // Waits for MapInfo so spawn points exist when the server spawns.
        if (isLocalPlayer && !askedToEnter && MapInfo.current)
        {
            askedToEnter = true;
            Cmd_EnterGame(GameUI.current.nicknameInput.text);
        }

        // Only players in the game can die; spectators are never checked.
        if (isServer && currentCondition == GameCondition.In_Game && currentHealth <= 0 && !isDead)
            Handle_Death();
    }

    #endregion

    #region Entering / Spawning

    [Command]
    public void Cmd_EnterGame(string nickname)
    {
        playerNickname = nickname;

        int inGame = 0;

        // The caller is still Buffering on first entry, so it is not counted: with maxPlayers 4
        // and four in game, a fifth spectates.
        foreach (Player p in FindObjectsOfType<Player>())
            if (p.currentCondition == GameCondition.In_Game)
                inGame++;

        // Beyond the hosting form's max players, a newcomer spectates and takes no team.
        if (inGame >= SeejNetworkManager.current.maxPlayers)
            currentCondition = GameCondition.Spectating;
        else
        {
            currentTeam = GameManager.current.Get_Team();
            currentCondition = GameCondition.In_Game;
        }

        // Spectators are spawned too, at the shared points.
        Spawn();
    }

    [Server]
    void Spawn()
    {
        Transform[] points = MapInfo.current.spawnPoints;

        if (currentTeam == Team.Red)
            points = MapInfo.current.redTeam_spawnPoints;
        else if (currentTeam == Team.Blue)
            points = MapInfo.current.bluTeam_spawnPoints;

        // The upper bound is exclusive, so every point can be chosen; an empty list throws.
        Transform point = points[Random.Range(0, points.Length)];

        // CharacterController overwrites transform changes while enabled.
        CharacterController charController = GetComponent<CharacterController>();
        charController.enabled = false;
        transform.position = point.position;
        transform.rotation = point.rotation;
        charController.enabled = true;

        // A fresh life: full health, no attacker, and death handling re-armed.
        currentHealth = maxHealth;
        player_damageTagged = null;
        isDead = false;

        StartCoroutine(Invincibility());
    }

    IEnumerator Invincibility()
    {
        isInvincible = true;

        yield return new WaitForSeconds(1.5f);

        isInvincible = false;
    }

    #endregion

    #region Death / Respawn

    [Server]
    void Handle_Death()
    {
        isDead = true;
        // Every death counts, self-kills and untagged deaths included.
        deaths++;

        PlaySfx(playerModelSFX.deathSfx);

        Player killer = player_damageTagged;

        // Killing oneself, or dying untagged, credits nobody.
        if (killer && killer != this)
        {
            killer.kills++;

            if (GameManager.current.currentGameMode == GameMode.Team_Deathmatch)
            {
                // A Neutral killer earns a kill but no team point.
                if (killer.currentTeam == Team.Red)
                    GameManager.current.redPoints++;
                else if (killer.currentTeam == Team.Blue)
                    GameManager.current.bluPoints++;
            }

            killer.Target_FragDisplay(playerNickname);
            // The victim sees the killer's name, or its own name when nobody is credited.
            Target_DeathDisplay(killer.playerNickname);
        }
        else
            Target_DeathDisplay(playerNickname);

        StartCoroutine(Respawn());
    }

    IEnumerator Respawn()
    {
        // respawnTimer is synced and shows 3, 2 and 1 for one second each before the respawn.
        for (respawnTimer = 3; respawnTimer > 0; respawnTimer--)
            yield return new WaitForSeconds(1f);

        Spawn();
    }

    #endregion

    #region Feedback

    void PlaySfx(AudioClip[] clips)
    {
        // Picks one clip at random; a null or empty list plays nothing.
        if (clips != null && clips.Length > 0)
            local_aSrc.PlayOneShot(clips[Random.Range(0, clips.Length)]);
    }

    // In this one-process stand-in a remote client's target RPC runs here too, so only the local
    // player drives GameUI.
    [TargetRpc]
    public void Target_HitSound()
    {
        // The hit sound plays whether or not this is the local player.
        local_aSrc.PlayOneShot(hitSound);

        if (isLocalPlayer)
            GameUI.current.DisplayHitReticle();
    }

    [TargetRpc]
    public void Target_FragDisplay(string victim)
    {
        if (isLocalPlayer)
            GameUI.current.FragDisplay(victim);
    }

    [TargetRpc]
    public void Target_DeathDisplay(string killer)
    {
        if (isLocalPlayer)
            GameUI.current.DeathDisplay(killer);
    }

    [TargetRpc]
    public void Target_RecieveGameMessage(string message)
    {
        if (isLocalPlayer)
            GameUI.current.GameMessageDisplay(message);
    }

    [ClientRpc]
    public void Rpc_PickupEntity(int id)
    {
        // Every pickup with this id is marked taken and starts its respawn.
        foreach (PickupEntity pickup in FindObjectsOfType<PickupEntity>())
            if (pickup.entityID == id)
            {
                pickup.canPickup = false;
                pickup.Init_Respawn();
            }
    }

    #endregion
}
