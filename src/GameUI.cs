/*
 * Drives the whole client interface from one persistent instance: the main menu while no network
 * session is active and, once a local player exists, the in-game meters, death screen, loading
 * screen, scoreboard and pause menu. Update runs every frame. It chooses which canvas groups to
 * show from the network state and the local player's condition and health, then counts down and
 * fades the timed frag and message banners. The player, movement and shooting references come from
 * those classes' static current fields, and other scripts push feedback in through the public
 * display methods. Button handlers start or stop the Mirror client or host through
 * SeejNetworkManager.current.
 */
using Mirror;

using UnityEngine;
using UnityEngine.UI;

public class GameUI : MonoBehaviour
{
    #region Declarations

    /// <summary>
    /// The single live instance, assigned in Start, through which other scripts reach the UI.
    /// </summary>
    public static GameUI current;

    public Player player = null;
    public PlayerMove playerMov = null;
    public PlayerShoot playerShoot = null;

    [SerializeField] private Slider sensitivtySlider = null;

    [Header("UI Canvas Groups")]
    [SerializeField] private CanvasGroup mainmenuUIGroup = null;
    [SerializeField] private CanvasGroup gameUIGroup = null;
    [SerializeField] private CanvasGroup deathUIGroup = null;
    [SerializeField] private CanvasGroup scoreboardUIGroup = null;
    [SerializeField] private CanvasGroup reticle_hitGroup = null;
    [SerializeField] private CanvasGroup fragDisplayGroup = null;
    [SerializeField] private CanvasGroup gameMessageTextGroup = null;
    [SerializeField] private CanvasGroup LoadScreenGroup = null;
    [SerializeField] private CanvasGroup timerDisplayGroup = null;

    [Header("Main Menu UI")]
    public InputField nicknameInput = null;
    public InputField ipAdressInput = null;
    public Button connectButton = null;

    [Header("Server Hosting UI")]
    public InputField server_nameInput = null;
    public InputField server_MatchTimeInput = null;
    public InputField server_MaxPlayerInput = null;
    public InputField server_GravityScaleInput = null;
    public InputField server_PrimaryFireRateInput = null;
    public InputField server_AltFireRateInput = null;
    public InputField server_MaxJetpackFuelInput = null;
    public InputField server_MaxAccelInput = null;

    [Header("Base Game UI")]
    [SerializeField] private Image primaryFireRateMeter = null;
    /// <summary>
    /// Smoothed meter value that lags behind the real ratio and is eased toward it every frame in
    /// Handle_MainGameUI.
    /// </summary>
    private float primaryFireRateFillAmount = 0;
    [SerializeField] private Image altFireRateMeter = null;
    private float altFireRateFillAmount = 0;
    [SerializeField] private Image speedMeter = null;
    private float speedFillAmount = 0;
    [SerializeField] private Image jetMeter = null;
    private float jetFillAmount = 0;
    [SerializeField] private Image healthMeter = null;
    private float healthFillAmount = 0;
    public Image reticle = null;
    [SerializeField] private CanvasGroup hurtScreen = null;
    [SerializeField] private CanvasGroup pushScreen = null;
    [SerializeField] private Text text_fragDisplay = null;
    [SerializeField] private Text text_gameMessageDisplay = null;
    public Color reticle_basic;
    public Color reticle_red;

    /// <summary>
    /// Hold time left before the frag banner starts fading; FragDisplay and DeathDisplay set it to
    /// 3 and Update lowers it by 0.95 per second.
    /// </summary>
    private float fragDisplayTime;
    private float gameMessageDisplayTime;

    [Header("Timer UI")]
    public Text gameTimer = null;
    public Text text_warmupNotice = null;

    [Header("Death / Respawn Game UI")]
    [SerializeField] private Text respawnDisplay = null;

    [Header("Scoreboard Game UI")]
    [SerializeField] private MenuElement teamScoreDolly = null;
    [SerializeField] private Text text_redTeamPoints = null;
    [SerializeField] private Text text_blueTeamPoints = null;
    [SerializeField] private Text text_serverName = null;
    [SerializeField] private Text text_mapName = null;
    [SerializeField] private Text text_gameModeName = null;
    [SerializeField] private Text text_teamList = null;
    [SerializeField] private Text text_playerList = null;
    [SerializeField] private Text text_killList = null;
    [SerializeField] private Text text_deathList = null;


    [Header("Pause Menu UI")]
    [SerializeField] private MenuElement pauseMenu_element = null;
    [SerializeField] private Button resumeButton = null;
    [SerializeField] private Button quitButton = null;

    #endregion

    #region Runtime

    private void Start()
    {
        // Only the first instance becomes current and is kept across scene loads; any later copy
        // destroys its own GameObject and returns before it can overwrite the input defaults or
        // banner state.
        if (current == null)
        {
            DontDestroyOnLoad(this);
            current = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Default menu and hosting values are written once, when the surviving instance starts, so
        // the player can edit them before joining or hosting.
        nicknameInput.text = string.Empty;

        Application.targetFrameRate = 300;

        ipAdressInput.text = "localhost";

        server_nameInput.text = "SEEJ Server";
        server_MatchTimeInput.text = "150";
        server_MaxPlayerInput.text = "16";
        server_GravityScaleInput.text = "0.1";
        server_PrimaryFireRateInput.text = "1.95";
        server_AltFireRateInput.text = "4.25";
        server_MaxJetpackFuelInput.text = "3";
        server_MaxAccelInput.text = "3.65";

        // Banners begin invisible and only appear after FragDisplay, DeathDisplay or
        // GameMessageDisplay raises their alpha.
        gameMessageTextGroup.alpha = 0;
        fragDisplayGroup.alpha = 0;
    }

    void Update()
    {
        // With no active session, the cursor is freed and the pause menu is forced off on every
        // frame, so the main menu stays usable after a disconnect.
        if (SeejNetworkManager.current.isNetworkActive)
            mainmenuUIGroup.gameObject.SetActive(false);
        else
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            resumeButton.interactable = false;
            quitButton.interactable = false;
            pauseMenu_element.isEnabled = false;
            mainmenuUIGroup.gameObject.SetActive(true);
            Handle_MainMenuUI();
        }

        // Until a local player exists, the lookup repeats every frame and keeps the game groups
        // hidden.
        if (!player)
            Handle_LocateMainPlayer();
        else
        {
            // A living in-game player sees the HUD and a dead one sees the respawn screen; any
            // other condition hides the HUD.
            if (player.currentCondition == GameCondition.In_Game)
            {
                if (player.currentHealth > 0)
                    Handle_MainGameUI();
                else
                    Handle_DeathRespawnUI();
            }
            else
                gameUIGroup.alpha = 0;


            // Buffering shows only the load screen, while every other condition refreshes the
            // scoreboard and hides the load screen.
            if (player.currentCondition == GameCondition.Buffering)
                Handle_BufferingScreen();
            else
            {
                Handle_ScoreboardUI();
                LoadScreenGroup.alpha = 0;
            }

            // The slider value is copied to the look sensitivity every frame, and the pause menu
            // and its buttons follow PlayerLook's cursor-unlock flag.
            if (PlayerLook.current)
            {
                PlayerLook.current.mouseSensitivity = sensitivtySlider.value;

                if (!PlayerLook.current.unlockCursor)
                {
                    resumeButton.interactable = false;
                    quitButton.interactable = false;
                    pauseMenu_element.isEnabled = false;
                }
                else
                {
                    resumeButton.interactable = true;
                    quitButton.interactable = true;
                    pauseMenu_element.isEnabled = true;
                }
            }
        }

        // count down the frag display
        if (fragDisplayTime > 0)
        {
            // At 0.95 per second, the 3 set by FragDisplay lasts about 3.16 s before the fade
            // below begins.
            fragDisplayTime -= 0.95f * Time.deltaTime;
        }

        // and fade it aswell
        if (fragDisplayGroup.alpha > 0 && fragDisplayTime <= 0)
        {
            // The fade is exponential: each frame removes about 6.5 × deltaTime of the remaining
            // alpha, which is roughly 11% per frame at 60 fps.
            fragDisplayGroup.alpha = Mathf.Lerp(fragDisplayGroup.alpha, 0, 6.5f * Time.deltaTime);
        }

        // count down the info message display
        if (gameMessageDisplayTime > 0)
        {
            gameMessageDisplayTime -= 0.95f * Time.deltaTime;
        }

        // and fade it aswell
        if (gameMessageTextGroup.alpha > 0 && gameMessageDisplayTime <= 0)
        {
            gameMessageTextGroup.alpha = Mathf.Lerp(gameMessageTextGroup.alpha, 0, 6.5f * Time.deltaTime);
        }
    }

    void Handle_BufferingScreen()
    {
        LoadScreenGroup.alpha = 1;
    }

    #endregion

    #region Main Menu

    void Handle_MainMenuUI()
    {

        // Connect is clickable only while an address is typed.
        if (ipAdressInput.text == string.Empty)
            connectButton.interactable = false;
        else
            connectButton.interactable = true;
    }

    public void Join_Game()
    {
        SeejNetworkManager netManager = SeejNetworkManager.current;

        // The address has to be set before StartClient, which connects to it; the call is skipped
        // if a client is already running.
        netManager.networkAddress = ipAdressInput.text;

        if (!NetworkClient.active)
            netManager.StartClient();
    }

    public void Stop_Connection()
    {
        SeejNetworkManager netManager = SeejNetworkManager.current;

        if (NetworkClient.active)
            netManager.StopClient();
    }

    public void Disconnect_Session()
    {
        SeejNetworkManager netManager = SeejNetworkManager.current;

        // A host runs both server and client, so StopHost shuts both down; a plain connected
        // client stops only its client.
        if (NetworkServer.active && NetworkClient.isConnected)
        {
            netManager.StopHost();
        }
        else if (NetworkClient.isConnected)
        {
            netManager.StopClient();
        }

        // The pause menu is closed in both cases and also when nothing was connected.
        pauseMenu_element.isEnabled = false;
    }
    #endregion

    #region Pause Menu

    public void Resume()
    {
        pauseMenu_element.isEnabled = false;
        // Clearing the look flag makes the next Update disable the pause menu buttons as well.
        player.GetComponentInChildren<PlayerLook>().unlockCursor = false;
    }

    public void Host_Game()
    {
        SeejNetworkManager netManager = SeejNetworkManager.current;

        // Hosting is skipped on WebGL and whenever a client is already active.
        if (!NetworkClient.active)
            if (Application.platform != RuntimePlatform.WebGLPlayer)
                netManager.StartHost();
    }

    public void Exit_Game()
    {
        Application.Quit();
    }

    #endregion

    #region Game UI Handling

    void Handle_LocateMainPlayer()
    {
        player = Player.current;
        playerMov = PlayerMove.current;
        playerShoot = PlayerShoot.current;
        // Every group and banner is reset to hidden and empty, so nothing from an earlier session
        // shows while no player is found.
        gameUIGroup.alpha = 0;
        deathUIGroup.alpha = 0;
        scoreboardUIGroup.alpha = 0;
        fragDisplayGroup.alpha = 0;
        reticle_hitGroup.alpha = 0;
        LoadScreenGroup.alpha = 0;
        timerDisplayGroup.alpha = 0;
        text_fragDisplay.text = string.Empty;
        text_gameMessageDisplay.text = string.Empty;
        teamScoreDolly.isEnabled = false;
    }

    void Handle_MainGameUI()
    {
        gameUIGroup.alpha = 1;
        deathUIGroup.alpha = 0;

        // Primary Fire
        primaryFireRateFillAmount += (((playerShoot.buffer_primaryFireRate / playerShoot.primaryFireRate) - primaryFireRateFillAmount) * 0.2f);
        // The fill value eases toward buffer divided by rate by 20% of the gap per frame. From 0
        // toward a target of 1 it reads 0.2, 0.36 and 0.49 on successive frames. The step is per
        // frame, not scaled by deltaTime, so the easing speeds up at higher frame rates.
        primaryFireRateMeter.fillAmount = primaryFireRateFillAmount;

        // Alt Fire
        altFireRateFillAmount += (((playerShoot.buffer_altFireRate / playerShoot.altFireRate) - altFireRateFillAmount) * 0.2f);
        altFireRateMeter.fillAmount = altFireRateFillAmount;

        // Player speed meter
        speedFillAmount += (((playerMov.currentAcceleration / playerMov.maxAcceleration) - speedFillAmount) * 0.2f);
        speedMeter.fillAmount = speedFillAmount;

        // Jetpack Meter
        jetFillAmount += (((playerMov.currentJetFuel / playerMov.maxJetFuel) - jetFillAmount) * 0.2f);
        jetMeter.fillAmount = jetFillAmount;

        // The float cast makes the division fractional, so 50 of 100 health gives 0.5.
        healthFillAmount += ( ((float)player.currentHealth / player.maxHealth) - healthFillAmount) * 0.2f;
        healthMeter.fillAmount = healthFillAmount;

        // While isHurt holds, the overlay is pinned near 0.25 alpha. Once it clears, the decay
        // below empties it in about 0.26 s (0.25 / 0.95).
        if (player.isHurt)
        {
            hurtScreen.alpha = 0.25f;
        }

        if (hurtScreen.alpha > 0)
        {
            hurtScreen.alpha -= 0.95f * Time.deltaTime;
        }

        if (player.isPushed)
        {
            pushScreen.alpha = 0.25f;
        }

        if (pushScreen.alpha > 0)
        {
            pushScreen.alpha -= 0.95f * Time.deltaTime;
        }

        // The hit marker set to 1 by DisplayHitReticle fades out over about one second, at 0.98
        // per second.
        if (reticle_hitGroup.alpha > 0)
        {
            reticle_hitGroup.alpha -= 0.98f * Time.deltaTime;
        }

        // Cleared here so the respawn text does not linger once the player is alive again.
        respawnDisplay.text = string.Empty;
    }

    void Handle_DeathRespawnUI()
    {
        gameUIGroup.alpha = 0;
        deathUIGroup.alpha = 1;

        // The timer value is shown exactly as string.Format renders it.
        if (player.respawnTimer > 0)
            respawnDisplay.text = string.Format("Respawning in {0}...", player.respawnTimer);
        else
            respawnDisplay.text = "Respawning.";
    }

    #endregion

    #region Scoreboard UI Handling

    void Handle_ScoreboardUI()
    {
        // Nothing is shown until a map has set MapInfo.current.
        if (!MapInfo.current) return;

        // locate players present in tab menu
        Handle_LocatePlayers();

        timerDisplayGroup.alpha = 1;

        // A living player holds Tab to fade the scoreboard in, while a dead player always sees it;
        // both fades move 8.95 × deltaTime of the gap per frame.
        if (player.currentHealth > 0)
        {
            if (Input.GetKey(KeyCode.Tab))
                scoreboardUIGroup.alpha = Mathf.Lerp(scoreboardUIGroup.alpha, 1, 8.95f * Time.deltaTime);
            else
                scoreboardUIGroup.alpha = Mathf.Lerp(scoreboardUIGroup.alpha, 0, 8.95f * Time.deltaTime);
        }
        else
            scoreboardUIGroup.alpha = Mathf.Lerp(scoreboardUIGroup.alpha, 1, 8.95f * Time.deltaTime);


        text_serverName.text = GameManager.current.serverName;

        text_mapName.text = MapInfo.current.mapName
            ?? "";

        text_gameModeName.text = string.Format("{0}", MapInfo.current.map_gameMode);

        // The team score panel is enabled only for the two team modes.
        switch (GameManager.current.currentGameMode)
        {
            case GameMode.None:
                teamScoreDolly.isEnabled = false;
                break;
            case GameMode.Deathmatch:
                teamScoreDolly.isEnabled = false;
                break;
            case GameMode.Team_Deathmatch:
                teamScoreDolly.isEnabled = true;
                break;
            case GameMode.Capture_The_Flag:
                teamScoreDolly.isEnabled = true;
                break;
        }

        text_redTeamPoints.text = string.Format("{0}", GameManager.current.redPoints);
        text_blueTeamPoints.text = string.Format("{0}", GameManager.current.bluPoints);
    }


    /// <summary>
    /// Rebuilds four parallel text columns from scratch on each call: name, kills, deaths and team.
    /// The local player is always the first row, followed by every other Player in the scene. Each
    /// entry ends in " \n" so the rows line up across the columns.
    /// </summary>
    public void Handle_LocatePlayers()
    {
        text_playerList.text = string.Empty;
        text_killList.text = string.Empty;
        text_deathList.text = string.Empty;
        text_teamList.text = string.Empty;

        text_playerList.text = player.playerNickname + " \n";
        text_killList.text = string.Format("{0} \n", player.kills);
        text_deathList.text = string.Format("{0} \n", player.deaths);

        if (player.currentCondition == GameCondition.In_Game)
        {
            // Team names carry rich-text colour tags: red for Red and cyan for Blue.
            switch (player.currentTeam)
            {
                case Team.Neutral:
                    text_teamList.text = string.Format("{0} \n", player.currentTeam);
                    break;
                case Team.Red:
                    text_teamList.text = string.Format("<color=red>{0}</color> \n", player.currentTeam);
                    break;
                case Team.Blue:
                    text_teamList.text = string.Format("<color=cyan>{0}</color> \n", player.currentTeam);
                    break;
            }
        }

        // Spectating and buffering players get "Spectate" or a blank entry in the team column.
        if (player.currentCondition == GameCondition.Spectating)
            text_teamList.text = "Spectate \n";
        else if (player.currentCondition == GameCondition.Buffering)
            text_teamList.text = " \n";

        // The scene is searched on every call, which happens every frame from Handle_ScoreboardUI.
        Player[] players = FindObjectsOfType<Player>();

        foreach (Player playerObject in players)
            if (playerObject != null)
                if (playerObject != player)
                {
                    // name
                    text_playerList.text += playerObject.playerNickname + " \n";
                    text_killList.text += string.Format("{0} \n", playerObject.kills);
                    text_deathList.text += string.Format("{0} \n", playerObject.deaths);

                    if (playerObject.currentCondition == GameCondition.In_Game)
                    {
                        switch (playerObject.currentTeam)
                        {
                            case Team.Neutral:
                                text_teamList.text += string.Format("{0} \n", playerObject.currentTeam);
                                break;
                            case Team.Red:
                                text_teamList.text += string.Format("<color=red>{0}</color> \n", playerObject.currentTeam);
                                break;
                            case Team.Blue:
                                text_teamList.text += string.Format("<color=cyan>{0}</color> \n", playerObject.currentTeam);
                                break;
                        }
                    }

                    if (playerObject.currentCondition == GameCondition.Spectating)
                        text_teamList.text += "Spectate \n";
                    else if (playerObject.currentCondition == GameCondition.Buffering)
                        text_teamList.text += " \n";
                }

    }

    #endregion

    #region Feedback For Player Actions
    /// <summary>
    /// Shows the banner at full alpha with 3 units of hold time before Update fades it; a new call
    /// restarts both the alpha and the hold time.
    /// </summary>
    public void FragDisplay(string nickName)
    {
        text_fragDisplay.text = "You fragged " + nickName;
        fragDisplayGroup.alpha = 1;
        fragDisplayTime = 3;
    }

    public void DeathDisplay(string nickName)
    {
        text_fragDisplay.text = "You were fragged by " + nickName;
        fragDisplayGroup.alpha = 1;
        fragDisplayTime = 3;
    }

    /// <summary>
    /// A null message is shown as empty text, and the banner gets the same 3-unit hold as the frag
    /// banner.
    /// </summary>
    public void GameMessageDisplay(string message)
    {
        text_gameMessageDisplay.text = message ?? "";
        gameMessageTextGroup.alpha = 1;
        gameMessageDisplayTime = 3;
    }

    /// <summary>
    /// Set to full here and faded back down by Handle_MainGameUI.
    /// </summary>
    public void DisplayHitReticle()
    {
        reticle_hitGroup.alpha = 1;
    }

    #endregion
}
