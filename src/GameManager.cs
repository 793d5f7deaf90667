/*
 * Runs the match on the server and shows its clock on every peer. Each server Update copies the
 * map's mode and advances the match: a warm-up countdown, then flag captures and the match clock.
 * At zero, End_Match announces a result, clears points, kills, deaths and displaced flags, and
 * restarts warm-up. Every Update, server or not, writes the synced timers into GameUI.current.
 * Flag carriers are assigned outside this class, and Handle_FlagCapture scores and clears them.
 */
using Mirror;
using UnityEngine;

public class GameManager : NetworkBehaviour
{
    #region Declarations

    /// <summary>
    /// Set in Awake; a later instance replaces it.
    /// </summary>
    public static GameManager current;

    [SyncVar] public string serverName;
    [SyncVar] public GameMode currentGameMode = GameMode.None;
    [SyncVar] public bool gameMode_started = false;

    [Header("Team Points")]
    [SyncVar] public int redPoints = 0;
    [SyncVar] public int bluPoints = 0;

    [Header("Capture The Flag")]
    public TeamFlagPickup redFlagObj = null, bluFlagObj = null;
    public Player redFlagCarrier = null, bluFlagCarrier = null;
    /// <summary>
    /// A carrier within 6 units of its own team's home flag scores.
    /// </summary>
    [SerializeField] private float captureRadius = 6f;

    [Header("Match")]
    [SerializeField] private float warmupTime = 10f;
    /// <summary>
    /// Both timers are synced so clients display the server's countdown.
    /// </summary>
    [SyncVar] private float warmupTimer = 0f;
    [SyncVar] private float matchTimer = 0f;

    [Header("Announcer")]
    public AudioSource aSrc = null;
    public AnnouncerSFX[] announcerSFX;

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        current = this;
    }

    public override void OnStartServer()
    {
        // Seeded from the network manager's settings when the server starts.
        serverName = SeejNetworkManager.current.serverName;
        warmupTimer = warmupTime;
        matchTimer = SeejNetworkManager.current.matchTime;
    }

    private void Update()
    {
        if (isServer && MapInfo.current)
        {
            currentGameMode = MapInfo.current.map_gameMode;
            Handle_Match();
        }

        // The synced timer holds the full match time while warming up.
        int seconds = Mathf.CeilToInt(matchTimer);
        // Rounds up, so 61.2 s shows "1:02" and 0.3 s shows "0:01".
        GameUI.current.gameTimer.text = string.Format("{0}:{1:00}", seconds / 60, seconds % 60);
        GameUI.current.text_warmupNotice.text = gameMode_started ? string.Empty : "Warm-up: " + Mathf.CeilToInt(warmupTimer);
    }

    #endregion

    #region Match Flow

    [Server]
    void Handle_Match()
    {
        if (!gameMode_started)
        {
            // During warm-up the match clock is frozen and no captures are checked.
            warmupTimer -= Time.deltaTime;

            if (warmupTimer <= 0)
            {
                gameMode_started = true;
                Init_ServerMessage("Match started!");
            }

            return;
        }

        // Captures are checked before the clock, so one made on the final frame still counts.
        Handle_FlagCapture();

        matchTimer -= Time.deltaTime;

        if (matchTimer <= 0)
            End_Match();
    }

    [Server]
    void End_Match()
    {
        Player[] players = FindObjectsOfType<Player>();
        string result;

        // Deathmatch ranks players by kills; every other mode, None included, compares red and
        // blue points.
        if (currentGameMode == GameMode.Deathmatch)
        {
            Player best = null;
            bool tie = false;

            // With kills 5, 5, 7 the two 5s set tie, then 7 takes the lead and clears it, so the 7
            // wins; 5, 3, 5 ends in a draw; no players gives "Draw!".
            foreach (Player p in players)
            {
                if (!best || p.kills > best.kills)
                {
                    best = p;
                    tie = false;
                }
                else if (p.kills == best.kills)
                    tie = true;
            }

            result = (!best || tie) ? "Draw!" : best.playerNickname + " wins!";
        }
        else if (redPoints == bluPoints)
            result = "Draw!";
        else
            result = (redPoints > bluPoints ? "<color=red>Red</color>" : "<color=cyan>Blue</color>") + " team wins!";

        Init_ServerMessage("Match over! " + result);

        redPoints = 0;
        bluPoints = 0;

        foreach (Player p in players)
        {
            p.kills = 0;
            p.deaths = 0;
        }

        // Only flags that are carried or lying away from home are reset.
        foreach (TeamFlagPickup flag in new[] { redFlagObj, bluFlagObj })
            if (flag.flagTaken || flag.strayFlag)
                flag.ResetFlag();

        // Returns to warm-up with fresh timers, so the next match begins automatically.
        gameMode_started = false;
        warmupTimer = warmupTime;
        matchTimer = SeejNetworkManager.current.matchTime;
    }

    #endregion

    #region Teams / Flags

    // Reads the map directly: an entering player may ask before Update has copied the mode.
    public Team Get_Team()
    {
        GameMode mode = MapInfo.current.map_gameMode;

        // Free-for-all modes get no team.
        if (mode != GameMode.Team_Deathmatch && mode != GameMode.Capture_The_Flag)
            return Team.Neutral;

        int red = 0, blue = 0;

        foreach (Player p in FindObjectsOfType<Player>())
        {
            if (p.currentTeam == Team.Red)
                red++;
            else if (p.currentTeam == Team.Blue)
                blue++;
        }

        // Joins the smaller team, with ties going to Red: red 2 and blue 1 gives Blue, while 1 and
        // 1 gives Red.
        return blue < red ? Team.Blue : Team.Red;
    }

    // redFlagCarrier is a Blue player carrying the Red flag, who scores at the Blue flag.
    [Server]
    void Handle_FlagCapture()
    {
        // Blue scores when the red flag's carrier reaches the blue flag while it sits at home.
        if (AtHomeFlag(redFlagCarrier, bluFlagObj))
        {
            bluPoints++;
            Capture(redFlagCarrier, redFlagObj, "<color=cyan>Blue</color>", "blueScores");
            redFlagCarrier = null;
        }

        if (AtHomeFlag(bluFlagCarrier, redFlagObj))
        {
            redPoints++;
            Capture(bluFlagCarrier, bluFlagObj, "<color=red>Red</color>", "redScores");
            bluFlagCarrier = null;
        }
    }

    [Server]
    void Capture(Player carrier, TeamFlagPickup carriedFlag, string team, string announcerTag)
    {
        Init_ServerMessage(team + " team captured the flag!");
        Rpc_PlayAnnouncer(announcerTag);
        carrier.holdingFlag = false;
        // The carried flag returns to its own home point.
        carriedFlag.ResetFlagPosition();
    }

    bool AtHomeFlag(Player carrier, TeamFlagPickup homeFlag)
    {
        // The null test comes first, so a missing carrier never reaches its transform.
        return carrier && !homeFlag.flagTaken && !homeFlag.strayFlag
            && Vector3.Distance(carrier.transform.position, homeFlag.transform.position) <= captureRadius;
    }

    #endregion

    #region Messages / Announcer

    [Server]
    public void Init_ServerMessage(string text)
    {
        NetworkServer.SendToAll(new ServerMessage { servMsg = text });
    }

    [ClientRpc]
    public void Rpc_PlayAnnouncer(string soundTag)
    {
        // An unknown tag plays nothing.
        AnnouncerSFX sfx = System.Array.Find(announcerSFX, a => a.soundTag == soundTag);

        if (sfx != null)
            aSrc.PlayOneShot(sfx.soundClip);
    }

    #endregion
}
