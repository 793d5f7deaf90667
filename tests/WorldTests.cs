/*
 * These tests use the Play helpers to check map objects, audio, chat, menus and camera behaviour
 * in a booted scene. Client and Chat log Ann in by joining or hosting, wait, then press Return to
 * open the chat input before the extra lines run. Sound looks up an AudioManager entry by name,
 * and First throws if no entry has that name.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class WorldTests
{
    // Ann joins as a client, or hosts, and opens the chat.
    static string Client(params string[] lines) => Chat("Join_Game", lines);

    /// <summary>
    /// Forty waits pass before Return opens the chat. Twenty more pass before the given lines run.
    /// </summary>
    static string Chat(string click, params string[] lines) =>
        Play.Boot("Deathmatch", new[] { "type nicknameInput Ann", "click " + click, "wait 40", "press Return", "wait 20" }.Concat(lines).ToArray());

    static AudioSource Sound(string name) => AudioManager.instance.sounds.First(s => s.name == name).source;

    [Fact]
    public void JumpPadLaunchesPlayerWhoStepsOnIt()
    {
        // The point 0 1 -25 is on the jump pad. After 15 waits the player must be above y 4 and
        // have moved forward past z -23.
        Play.Host("put me 0 1 -25", "wait 15");
        Assert.True(Play.Me.transform.position.y > 4);
        Assert.True(Play.Me.transform.position.z > -23);
    }

    [Fact]
    public void JumpPadSkipsADeadPlayerAndLaunchesTheNext()
    {
        // Setting Ann's health to 0 makes her a dead player on the pad. Bob, placed beside her,
        // must still be launched.
        Play.Host("join Bob");
        Play.Me.currentHealth = 0;
        Program.Run("wait 1", "put me 0 1.2 -25", "put Bob 1 1.2 -25", "wait 15");
        Assert.True(Play.Get("Bob").transform.position.y > 4);
    }

    /// <summary>
    /// The theory runs as client and as host. Typing must show "typing" and play the "type" clip,
    /// and Return must then send the text under the nickname.
    /// </summary>
    [Theory]
    [InlineData("Join_Game")]
    [InlineData("Host_Game")]
    public void EnterTypesAndSendsNicknameAndTextWithTypingSound(string click)
    {
        Assert.Contains("typing)", Chat(click, "type chat hello", "show"));
        Assert.Equal("type", ChatBehaviour.current.aSrc.lastClip.name);
        Assert.Contains("chat: Ann: hello (", Program.Run("press Return", "show"));
    }

    [Fact]
    public void VoxCommandPlaysItsSound()
    {
        // Sending "!gg" shows a voxGG message line in the output.
        Assert.Contains(" voxGG message", Client("type chat !gg", "press Return", "show"));
    }

    [Theory]
    [InlineData("2<3")]
    [InlineData("3>2")]
    public void ChatRefusesTextWithAngleBrackets(string text)
    {
        string s = Client("type chat " + text, "press Return", "show");
        Assert.Contains("chat: Message contains bad characters (", s);
    }

    [Fact]
    public void ChatKeepsAtMostSixLinesAndShowsServerMessagesInYellow()
    {
        Play.Host("wait 1");
        // Seven server messages are sent, but only m2 to m7 remain. Each stays on its own line
        // inside yellow rich-text color tags.
        for (int i = 1; i <= 7; i++)
            GameManager.current.Init_ServerMessage("m" + i);
        Assert.Equal(string.Concat(Enumerable.Range(2, 6).Select(i => "\n<color=yellow>m" + i + "</color>")),
            Play.Field<Text>(ChatBehaviour.current, "chatText").text);
    }

    [Fact]
    public void NHidesAndShowsTheChatBox()
    {
        // The first N hides the box. After 15 waits, a second N shows it again.
        Assert.Contains("box hidden", Play.Host("press N", "show"));
        Assert.DoesNotContain("box hidden", Program.Run("wait 15", "press N", "show"));
    }

    [Fact]
    public void MapCameraShowsOnlyOnTheMenuWithFogAndPlayersSpawnAtMapPoints()
    {
        // Before hosting, the main camera is MapCamera and fog is on. After hosting, the main
        // camera sits under the Player object.
        Play.Boot("Deathmatch", "wait 1");
        Assert.Equal("MapCamera", Camera.main.name);
        Assert.True(RenderSettings.fog);
        Program.Run("click Host_Game", "wait 2");
        Assert.Equal("Player", Camera.main.transform.root.name);
        // The player must spawn within half a unit of one of the map's spawn points.
        Assert.Contains(MapInfo.current.spawnPoints, p => Vector3.Distance(p.position, Play.Me.transform.position) < 0.5f);
    }

    [Fact]
    public void MenuMusicPlaysUntilHostingStopsAllLoopsAndStopEndsASoundByName()
    {
        Play.Boot("Deathmatch");
        Assert.True(Sound("menuMusic").isPlaying);
        // Hosting stops the menu music and plays the click sound. Stop("click") then ends that
        // click by name.
        Program.Run("click Host_Game");
        Assert.False(Sound("menuMusic").isPlaying);
        Assert.True(Sound("click").isPlaying);
        AudioManager.instance.Stop("click");
        Assert.False(Sound("click").isPlaying);
    }

    [Fact]
    public void AudioManagerWarnsForAnUnknownName()
    {
        Play.Boot("Deathmatch");
        // Console output is captured and restored before the assert. Play and Stop each write the
        // same warning once, so two identical lines are expected.
        StringWriter log = new StringWriter();
        TextWriter console = Console.Out;
        Console.SetOut(log);
        AudioManager.instance.Play("nope");
        AudioManager.instance.Stop("nope");
        Console.SetOut(console);
        string warning = "Warning: Sound: nope not found!" + Environment.NewLine;
        Assert.Equal(warning + warning, log.ToString());
    }

    [Fact]
    public void PauseMenuSlidesInWhenEnabled()
    {
        Play.Host("wait 1");
        RectTransform menu = (RectTransform)Play.Field<MenuElement>(GameUI.current, "pauseMenu_element").transform;
        // The pause menu starts hidden at x -800. Thirty waits after Escape, it must have slid to
        // within 10 units of 0.
        Assert.Equal(-800, menu.anchoredPosition.x);
        Program.Run("press Escape", "wait 30");
        Assert.True(menu.anchoredPosition.x > -10);
    }

    [Fact]
    public void BlastScaleGrowsAndReplaysOnEachShot()
    {
        // Twenty waits after a shot, the blast has grown past scale 5. A second shot after 120
        // waits restarts it below 2.5.
        Play.Host("press Mouse0", "wait 20");
        Transform blast = Play.Field<DamageField>(Play.Me.GetComponent<PlayerShoot>(), "primaryBlast").transform;
        Assert.True(blast.localScale.x > 5);
        Program.Run("wait 120", "press Mouse0");
        Assert.True(blast.localScale.x < 2.5f);
    }

    [Fact]
    public void BillboardFacesTheViewingCamera()
    {
        // After a 45-degree turn, the pickup sprite's forward axis must match the camera's forward
        // axis, which means a dot product above 0.99.
        Play.Host("mouse 45 0", "wait 2");
        Transform sprite = UnityEngine.Object.FindObjectOfType<HealthPickup>().pickupRend.transform;
        Assert.True(Vector3.Dot(sprite.forward, Camera.main.transform.forward) > 0.99f);
    }

    [Fact]
    public void CameraFunctionFollowsFocusedPlayerAndResetsToItsHeading()
    {
        Play.Host("mouse 45 0", "wait 1");
        CameraFunction cam = CameraFunction.current;
        // rotX is changed by hand so CameraReset can be seen to set it back to 0. Meanwhile, 60
        // waits let the camera move onto the player.
        cam.rotX = 30;
        Program.Run("wait 60");
        Assert.True(Vector3.Distance(cam.transform.position, Play.Me.transform.position) < 0.5f);
        cam.CameraReset();
        Assert.Equal(Play.Me.transform.eulerAngles.y, cam.rotY);
        Assert.Equal(0, cam.rotX);
    }
}
