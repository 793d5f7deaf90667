/*
 * Each test boots a fresh run of the scene through Play.Boot or Play.Host and continues the same
 * session with Program.Run. It then checks the result in one of three ways: the text those calls
 * return, the Mirror NetworkServer and NetworkClient flags, or private UI fields read by
 * reflection through Play.Field.
 */
using Mirror;
using UnityEngine;
using Xunit;

public class SessionTests
{
    /// <summary>
    /// The getter reads GameUI.current on every access, so it always refers to the UI of the latest
    /// boot.
    /// </summary>
    static GameUI UI => GameUI.current;

    /// <summary>
    /// A bare "type ipAdressInput" leaves the address empty, which disables the button, and
    /// clicking it prints "button disabled". Typing "x" enables the button, and the click then
    /// prints nothing.
    /// </summary>
    [Theory]
    [InlineData("type ipAdressInput", false, "button disabled\n")]
    [InlineData("type ipAdressInput x", true, "")]
    public void ConnectIsDisabledOnlyForAnEmptyAddress(string address, bool enabled, string click)
    {
        Play.Boot("Deathmatch", address, "wait 1");
        Assert.Equal(enabled, UI.connectButton.interactable);
        Assert.Equal(click, Program.Run("click Join_Game"));
    }

    [Fact]
    public void HostingStartsTheGameWithTheHostingFormValues()
    {
        // Play.Host types these form lines before Ann's nickname and the Host_Game click, so they
        // replace the form's defaults.
        string show = Play.Host("Deathmatch", new[]
        {
            "type server_nameInput Friday Cup", "type server_MatchTimeInput 90", "type server_MaxPlayerInput 4",
            "type server_GravityScaleInput 0.5", "type server_PrimaryFireRateInput 1.5", "type server_AltFireRateInput 3",
            "type server_MaxJetpackFuelInput 6", "type server_MaxAccelInput 5"
        }, "wait 5", "show");
        PlayerMove move = Play.Me.GetComponent<PlayerMove>();
        PlayerShoot shoot = Play.Me.GetComponent<PlayerShoot>();
        Assert.True(NetworkServer.active && Play.Me.isLocalPlayer);
        Assert.Equal(GameCondition.In_Game, Play.Me.currentCondition);
        Assert.Equal("Friday Cup", GameManager.current.serverName);
        // A 90-second match time is shown as 1:30 in the show output.
        Assert.Contains("gameTimer: 1:30", show);
        Assert.Equal(4, SeejNetworkManager.current.maxPlayers);
        // The expected values follow the order of the form lines: gravity, primary fire rate, alt
        // fire rate, jetpack fuel and acceleration.
        Assert.Equal(new[] { 0.5f, 1.5f, 3f, 6f, 5f },
            new[] { move.gravityScale, shoot.primaryFireRate, shoot.altFireRate, move.maxJetFuel, move.maxAcceleration });
    }

    [Fact]
    public void StopConnectionCancelsWhileConnectingAndAJoinSpawnsTheLocalPlayerAsAClient()
    {
        // Ten waits are not enough to connect, so the client is active but not yet connected.
        Play.Boot("Deathmatch", "type nicknameInput Cat", "type ipAdressInput 127.0.0.1", "click Join_Game", "wait 10");
        Assert.True(NetworkClient.active && !NetworkClient.isConnected);
        // Stopping while the client is still connecting leaves no active client and no local
        // player.
        Program.Run("click Stop_Connection", "wait 40");
        Assert.False(NetworkClient.active);
        Assert.Null(Play.Me);

        // The second join reuses the address and nickname already typed. After 31 waits it
        // connects as a client only.
        Program.Run("click Join_Game", "wait 31");
        Assert.True(NetworkClient.isConnected && !NetworkServer.active && Play.Me.isClientOnly);
        Assert.Equal("127.0.0.1", SeejNetworkManager.current.networkAddress);
        Assert.Equal("Cat", Play.Me.playerNickname);
    }

    /// <summary>
    /// The theory runs once as host and once as client. Both paths must leave neither the server
    /// nor the client active after Disconnect_Session.
    /// </summary>
    [Theory]
    [InlineData("click Host_Game")]
    [InlineData("click Join_Game")]
    public void DisconnectInThePauseMenuBringsBackTheMainMenuWhereExitQuits(string start)
    {
        Play.Boot("Deathmatch", "type nicknameInput Ann", start, "wait 35", "press Escape", "wait 1", "click Disconnect_Session", "wait 1");
        Assert.False(NetworkServer.active || NetworkClient.active);
        Assert.True(Play.Field<CanvasGroup>(UI, "mainmenuUIGroup").gameObject.activeSelf);
        Assert.Contains("playing:menuMusic", Program.Run("show"));

        Program.Run("click Exit_Game");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void MouseTurnsTheViewAtTheSliderSensitivityAndEscapePauses()
    {
        // Each mouse unit turns by the slider value of 3. Ten units across give a yaw of 30, and
        // five units up give a pitch of -15, which reads back as 345 on Unity's 0 to 360 scale.
        Play.Host("type sensitivtySlider 3", "wait 1", "mouse 10 0", "mouse 0 5");
        Assert.Equal(30, Play.Me.transform.eulerAngles.y, 3);
        Assert.Equal(345, Play.Me.cameraObject.transform.eulerAngles.x, 3);

        // While the game is paused, mouse movement is ignored, so the yaw stays at 30.
        Program.Run("press Escape", "wait 1", "mouse 10 0");
        Assert.True(PlayerLook.current.unlockCursor && Play.Field<MenuElement>(UI, "pauseMenu_element").isEnabled);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.Equal(30, Play.Me.transform.eulerAngles.y, 3);

        Program.Run("click Resume", "wait 1");
        Assert.False(PlayerLook.current.unlockCursor || Play.Field<MenuElement>(UI, "pauseMenu_element").isEnabled);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
    }

    [Fact]
    public void BufferingShowsTheLoadScreenAndClearsTheChat()
    {
        // Six hundred waits give the chat time to collect messages, so clearing it can be
        // observed.
        Play.Host("wait 600");
        Assert.NotEmpty(ChatBehaviour.current.messages);

        // The condition is set directly, skipping any network step. One wait lets the scene react.
        Play.Me.currentCondition = GameCondition.Buffering;
        string show = Program.Run("wait 1", "show");
        Assert.Equal(1, Play.Field<CanvasGroup>(UI, "LoadScreenGroup").alpha);
        Assert.Empty(ChatBehaviour.current.messages);
        Assert.Contains("chat:  (", show);
    }
}
