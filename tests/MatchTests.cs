/*
 * Match rules are checked through scripted sessions: Play.Host takes a mode, setup-form inputs
 * such as the match time, and commands, and Program.Run continues the same session. Ctf and
 * AnnDropsBlueFlagAt build the shared flag setups, and Put turns a position into a put command,
 * while results are read from GameManager.current, the flags, the players and the show text.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

public class MatchTests
{
    // Ann (Red) and Bob (Blue) in Capture the Flag, past the warm-up.
    static void Ctf(params string[] lines) =>
        Play.Host("Capture_The_Flag", new string[0], new[] { "join Bob", "wait 600" }.Concat(lines).ToArray());

    // Ann takes the Blue flag, carries it to z and dies there: the flag is thrown forward.
    static TeamFlagPickup AnnDropsBlueFlagAt(int z)
    {
        // The point 40 1.2 0 is the Blue flag's home, so touching it takes the flag, and the waits
        // after health reaches zero let the death and the throw play out.
        Ctf("put me 40 1.2 0", "wait 2", "put me 40 1.2 " + z, "wait 1");
        Play.Me.currentHealth = 0;
        Program.Run("wait 2");
        return GameManager.current.bluFlagObj;
    }

    /// <summary>
    /// Invariant formatting keeps a dot as the decimal separator whatever the culture, so
    /// coordinates such as 40.5 reach the command intact.
    /// </summary>
    static void Put(string who, Vector3 p) => Program.Run(FormattableString.Invariant($"put {who} {p.x} {p.y} {p.z}"));

    [Fact]
    public void TabShowsScoreboardWithPlayersScoresServerMapModeAndTeamPoints()
    {
        Play.Host("Team_Deathmatch", new string[0], "join Bob");
        Play.Get("Bob").kills = 3;
        Play.Get("Bob").deaths = 1;
        GameManager.current.bluPoints = 2;
        // Thirty waits of Tab fade the scoreboard in, and each list shows Red's column, then the
        // separator, then Blue's.
        string s = Program.Run("hold Tab", "wait 30", "show");
        Assert.True(Play.Field<CanvasGroup>(GameUI.current, "scoreboardUIGroup").alpha > 0.9f);
        Assert.Contains("teamScore=on", s);
        Assert.Contains("text_blueTeamPoints: 2\ntext_serverName: SEEJ Server\ntext_mapName: Arena\ntext_gameModeName: Team_Deathmatch\n"
            + "text_teamList: <color=red>Red</color>  | <color=cyan>Blue</color>\ntext_playerList: Ann  | Bob\ntext_killList: 0  | 3\ntext_deathList: 0  | 1\n", s);
    }

    [Fact]
    public void MatchWarmsUpThenCountsDownThenEndsAndResets()
    {
        Play.Host("Deathmatch", new[] { "type server_MatchTimeInput 3" });
        // A client's own settings keep the form's default; the timer shows the server's synced one.
        SeejNetworkManager.current.matchTime = 150;
        // The warm-up counts down from 10 with the timer at 0:03, and 660 waits later the match
        // has started and the timer reads 0:02.
        string s = Program.Run("show");
        Assert.Contains("gameTimer: 0:03\ntext_warmupNotice: Warm-up: 10\n", s);
        s = Program.Run("wait 660", "show");
        Assert.Contains("gameTimer: 0:02\n", s);
        Assert.Contains("Match started!", s);
        // Two kills make Ann the winner, and the reset then sets kills back to zero and restarts
        // the warm-up.
        Play.Me.kills = 2;
        s = Program.Run("wait 130", "show");
        Assert.Contains("Match over! Ann wins!", s);
        Assert.Contains("text_warmupNotice: Warm-up: 10\n", s);
        Assert.Equal(0, Play.Me.kills);
    }

    [Theory]
    [InlineData("Deathmatch", "Bob wins!")]
    [InlineData("Team_Deathmatch", "<color=red>Red</color> team wins!")]
    public void MatchEndCrownsTopFraggerInDeathmatchButTopTeamByPoints(string mode, string result)
    {
        Play.Host(mode, new[] { "type server_MatchTimeInput 1" }, "join Bob");
        // Bob leads on kills but Red leads on points, so each mode crowns a different winner.
        Play.Get("Bob").kills = 1;
        GameManager.current.redPoints = 1;
        Assert.Contains("Match over! " + result, Program.Run("wait 700", "show"));
    }

    [Fact]
    public void TeamDeathmatchPutsPlayersOnTeamsAndAFragScoresForTheTeam()
    {
        Play.Host("Team_Deathmatch", new string[0], "join Bob");
        Player bob = Play.Get("Bob");
        // Ann, who is in first, goes to Red and Bob to Blue, and crediting Ann with Bob's death
        // scores for Red only.
        Assert.Equal(Team.Red, Play.Me.currentTeam);
        Assert.Equal(Team.Blue, bob.currentTeam);
        bob.player_damageTagged = Play.Me;
        bob.currentHealth = 0;
        Program.Run("wait 2");
        Assert.Equal(1, GameManager.current.redPoints);
        Assert.Equal(0, GameManager.current.bluPoints);
    }

    [Theory]
    [InlineData("Capture_The_Flag", Team.Blue)]
    [InlineData("Deathmatch", Team.Neutral)]
    public void EnteringPlayerJoinsTheSmallerTeamInTeamModes(string mode, Team team)
    {
        Play.Host(mode, new string[0], "join Bob");
        // With Bob moved to Red, Blue is the smaller team for Cy in Capture the Flag, while
        // Deathmatch leaves him Neutral.
        Play.Get("Bob").currentTeam = Team.Red;
        Program.Run("join Cy");
        Assert.Equal(team, Play.Get("Cy").currentTeam);
    }

    [Fact]
    public void EnemyTakesFlagAndScoresAtOwnFlagAtHome()
    {
        // Ann takes the Blue flag at its home and carries it to 0 1.2 0; at -40 1.2 0, where Red's
        // own flag sits, she scores and the Blue flag goes home.
        Ctf("put me 40 1.2 0", "wait 2", "put me 0 1.2 0", "wait 1");
        string s = Program.Run("show");
        Assert.Contains("<color=cyan>Blue</color> flag picked up by Ann!", s);
        Assert.Contains("announcer:announcer_blueFlagTaken", s);
        Assert.Contains("flag Blue (0.0, 1.2, 0.0) taken by Ann", s);
        s = Program.Run("put me -40 1.2 0", "wait 2", "show");
        Assert.Equal(1, GameManager.current.redPoints);
        Assert.Contains("announcer:announcer_redScores", s);
        Assert.Contains("flag Blue (40.0, 1.2, 0.0) home", s);
    }

    [Fact]
    public void MatchEndSendsACarriedFlagHome()
    {
        // A match time of 1 ends the match while Ann carries the Blue flag, after which the flag
        // is home and she no longer holds it.
        Play.Host("Capture_The_Flag", new[] { "type server_MatchTimeInput 1" }, "join Bob", "wait 600", "put me 40 1.2 0", "wait 2");
        TeamFlagPickup flag = GameManager.current.bluFlagObj;
        Assert.True(flag.flagTaken);
        Program.Run("put me 0 1.2 0", "wait 70");
        Assert.False(flag.flagTaken || Play.Me.holdingFlag);
        Assert.Equal(flag.originPos, flag.transform.position);
    }

    [Fact]
    public void NoFlagIsTakenDuringWarmUp()
    {
        // There is no wait 600 here, so Ann reaches the flag while the warm-up is still running.
        Play.Host("Capture_The_Flag", new string[0], "join Bob", "put me 40 1.2 0", "wait 30");
        Assert.False(GameManager.current.bluFlagObj.flagTaken);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void NoCaptureWhileOwnFlagIsTakenOrDropped(bool dropped)
    {
        // Ann holds Blue's flag while Bob holds Red's, and in the dropped case Bob dies so that
        // Red's flag lies stray instead.
        Ctf("put me 40 1.2 0", "put Bob -40 1.2 0", "wait 2");
        TeamFlagPickup red = GameManager.current.redFlagObj;
        if (dropped)
        {
            Play.Get("Bob").currentHealth = 0;
            Program.Run("wait 2");
        }
        Assert.True(dropped ? red.strayFlag : red.flagTaken);
        // Put moves Ann to where the Red flag is now, not to its home.
        Put("me", red.transform.position);
        Program.Run("wait 1");
        Assert.Equal(0, GameManager.current.redPoints);
    }

    [Fact]
    public void DeadCarrierThrowsFlagAndAllyReturnsItButTouchingItAtHomeChangesNothing()
    {
        TeamFlagPickup flag = AnnDropsBlueFlagAt(0);
        Assert.Contains("<color=cyan>Blue</color> flag dropped!", Program.Run("wait 80", "show"));
        Assert.True(flag.strayFlag);
        // Bob, Blue's ally, touches the stray flag and returns it, and standing at its home
        // afterwards must not return it a second time.
        Put("Bob", flag.transform.position + Vector3.up);
        string s = Program.Run("wait 2", "put Bob 40 1.2 0", "wait 90", "show");
        Assert.Contains("flag Blue (40.0, 1.2, 0.0) home", s);
        Assert.Contains("announcer:announcer_blueFlagReturned", s);
        Assert.Single(Regex.Matches(s, "flag returned"));
    }

    [Fact]
    public void DroppedFlagReturnsHomeByItselfAfterTenSeconds()
    {
        TeamFlagPickup flag = AnnDropsBlueFlagAt(0);
        Program.Run("wait 560");
        Assert.True(flag.strayFlag);
        Program.Run("wait 60");
        Assert.Equal(flag.originPos, flag.transform.position);
    }

    [Fact]
    public void FlagThrownOffTheMapReturnsHomeWhenFallenOut()
    {
        // Thrown past the map at z 100, the flag falls out and is home within 180 waits.
        TeamFlagPickup flag = AnnDropsBlueFlagAt(100);
        Program.Run("wait 180");
        Assert.Equal(flag.originPos, flag.transform.position);
    }

    [Fact]
    public void FlagIndicatorGrowsWithDistance()
    {
        Ctf();
        Assert.True(GameManager.current.bluFlagObj.flagIndicator.localScale.x > 3f);
        Assert.True(GameManager.current.redFlagObj.flagIndicator.localScale.x < 1.5f);
    }

    [Fact]
    public void FlagsAreHiddenOutsideCaptureTheFlag()
    {
        Play.Host("wait 2");
        Assert.False(GameManager.current.redFlagObj.pickupRend.gameObject.activeSelf);
        Assert.False(GameManager.current.bluFlagObj.flagIndicator.gameObject.activeSelf);
    }

    [Fact]
    public void PlayerJoiningBeyondMaxPlayersSpectates()
    {
        // Play.Boot fills in the menu form itself, and with a limit of 1, Bob joins as a spectator
        // and is listed as Spectate.
        string s = Play.Boot("Team_Deathmatch", "type server_MaxPlayerInput 1", "type nicknameInput Ann", "click Host_Game", "join Bob", "show");
        Assert.Equal(GameCondition.Spectating, Play.Get("Bob").currentCondition);
        Assert.Contains("text_teamList: <color=red>Red</color>  | Spectate", s);
    }

    [Fact]
    public void SpectatorFliesWithTheFreeCamera()
    {
        // A limit of 0 leaves even Ann spectating, and holding W flies her free camera past z 40.
        Play.Host("Deathmatch", new[] { "type server_MaxPlayerInput 0" }, "hold W", "wait 30");
        Assert.Equal(GameCondition.Spectating, Play.Me.currentCondition);
        Assert.True(Play.Me.transform.position.z > 40);
    }

    [Fact]
    public void AnnouncerPlaysTheClipWithThatTag()
    {
        Play.Host("wait 1");
        // An unknown tag plays nothing, while a known tag plays the clip named announcer_ followed
        // by that tag.
        GameManager.current.Rpc_PlayAnnouncer("nope");
        Assert.Null(GameManager.current.aSrc.lastClip);
        GameManager.current.Rpc_PlayAnnouncer("redScores");
        Assert.Equal("announcer_redScores", GameManager.current.aSrc.lastClip.name);
    }
}
