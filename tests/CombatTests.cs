/*
 * Combat and movement are checked through scripted game sessions: Play.Host starts a game and runs
 * text commands such as wait, put, hold, press, join and show, and Program.Run feeds more commands
 * into that same session. The asserts then read player components, UI widgets reached through
 * Play.Field, and the text that show returns, and each command builds on the state the earlier
 * ones left.
 */
using UnityEngine;
using Xunit;

public class CombatTests
{
    /// <summary>
    /// Both are looked up on every access, so they follow the local player of whichever session is
    /// running.
    /// </summary>
    static PlayerShoot Shoot => Play.Me.GetComponent<PlayerShoot>();
    static PlayerMove Move => Play.Me.GetComponent<PlayerMove>();

    // Ann at the origin looking along +z, Bob (joined, past the spawn invincibility) at 0 1.2 z.
    static void Duel(string mode, float bobZ = 5)
    {
        // By default Bob stands 5 ahead of Ann, and the last wait runs one step after the
        // placements.
        Play.Host(mode, new string[0], "wait 100", "join Bob", "wait 100", "put me 0 1.2 0", "put Bob 0 1.2 " + bobZ, "wait 1");
    }

    [Fact]
    public void HoldingWSurfsFasterShiftCoastsAndAFallBelowTheMapTeleportsBack()
    {
        // Sixty waits of W must give a speed above 3 and carry Ann past z 5, and both the speed
        // meter and surfLoop track that speed.
        Play.Host("put me 0 1.2 0", "hold W", "wait 60");
        float speed = Move.currentAcceleration;
        Assert.True(speed > 3 && Play.Me.transform.position.z > 5);
        Assert.True(Play.Field<UnityEngine.UI.Image>(GameUI.current, "speedMeter").fillAmount > 0.5f);
        Assert.Matches(@"surfLoop=0\.[1-3]", Program.Run("show"));

        // W is still held, so the loss of more than 1 below the saved speed comes from Shift.
        Program.Run("hold LeftShift", "wait 30");
        Assert.True(Move.currentAcceleration < speed - 1);

        // The keys are released first so that no movement shifts the exact position checked next;
        // y -130 is below the map.
        Program.Run("release W", "release LeftShift", "put me 0 -130 0", "wait 1");
        Assert.Equal(new Vector3(0, 15.5f, 0), Play.Me.transform.position);
    }

    [Fact]
    public void TapJumpsAndLandsHoldingJetpacksOnFuelThatRefills()
    {
        // A tapped Space lifts Ann above 1.5, and 120 waits later she is back under 1.25 with her
        // fuel full at 3.
        Play.Host("wait 300", "put me 0 1.2 0", "press Space", "wait 10");
        Assert.True(Play.Me.transform.position.y > 1.5f);
        Program.Run("wait 120");
        Assert.True(Play.Me.transform.position.y < 1.25f);
        Assert.Equal(3, Move.currentJetFuel);

        Program.Run("hold Space", "wait 60");
        Assert.True(Move.currentJetFuel < 2 && Play.Me.transform.position.y > 10);
        Program.Run("release Space", "wait 250");
        Assert.Equal(3, Move.currentJetFuel);
    }

    [Fact]
    public void PrimaryAndAltFireSetOffTheirBlastsAndTheMetersRefill()
    {
        Play.Host("wait 1", "press Mouse0", "wait 20", "press Mouse1");
        DamageField primary = Play.Field<DamageField>(Shoot, "primaryBlast"), alt = Play.Field<DamageField>(Shoot, "altBlast");
        Assert.True(primary.gameObject.activeSelf && alt.gameObject.activeSelf);
        // Both blasts are live at once, but only the primary one carries damage.
        Assert.True(Play.Field<int>(primary, "damage") > 0);
        Assert.Equal(0, Play.Field<int>(alt, "damage"));
        // The expected line is built from the live PlayerShoot values, so show must print the
        // three buffers in this order, followed by three off flags.
        Assert.Contains("debug: " + Shoot.localShotBuffer + " " + Shoot.buffer_primaryFireRate + " " + Shoot.buffer_altFireRate + " off off off",
            Program.Run("wait 1", "show"));

        Program.Run("wait 300");
        Assert.False(primary.gameObject.activeSelf || alt.gameObject.activeSelf);
        Assert.Contains("primaryFireRateMeter=1.00 altFireRateMeter=1.00", Program.Run("show"));
    }

    [Theory]
    [InlineData("press Mouse0", "wait 30")]
    [InlineData("press Return", "wait 2")]
    [InlineData("press Escape", "wait 1")]
    public void NoShotBeforeTheBufferIsFullWhileTypingInChatOrPaused(string first, string then)
    {
        // The last Mouse0 press comes right after a shot, while typing in chat or while paused,
        // and a primary buffer still above 0.4 is taken as that press not firing.
        Play.Host("wait 1", first, then, "press Mouse0");
        Assert.True(Shoot.buffer_primaryFireRate > 0.4f);
    }

    [Theory]
    [InlineData("press Mouse0", 75, false)]
    [InlineData("press Mouse1", 100, true)]
    public void BlastsHurtOrPushAPlayerInTheirRadiusAndKnockThemBack(string fire, int health, bool pushed)
    {
        Duel("Deathmatch");
        Player bob = Play.Get("Bob");
        // Primary fire costs Bob 25 and plays the hit sound, while alt fire leaves his health
        // alone and sets isPushed instead.
        Assert.Equal(health < 100, Program.Run(fire, "wait 1", "show").Contains("sound: hit pushJump"));
        Assert.Equal(health, bob.currentHealth);
        Assert.Equal(health < 100, bob.isHurt);
        Assert.Equal(pushed, bob.isPushed);
        Assert.Equal(100, Play.Me.currentHealth);
        Assert.Equal(health < 100, Play.Field<CanvasGroup>(GameUI.current, "reticle_hitGroup").alpha > 0);
        Program.Run("wait 30");
        Assert.True(Vector3.Distance(bob.transform.position, new Vector3(0, 1.2f, 5)) > 2);
    }

    [Fact]
    public void ABlastStaysWhereItGoesOffWhenTheShooterMoves()
    {
        Duel("Deathmatch");
        // Ann moves beside Cid before the blast resolves, and Bob hurt with Cid unhurt means the
        // blast stayed where it was fired.
        Program.Run("join Cid", "put Cid 8 1.2 5", "press Mouse0", "put me 8 1.2 0", "wait 2");
        Assert.True(Play.Get("Bob").isHurt);
        Assert.False(Play.Get("Cid").isHurt);
    }

    // Cid fires at Bob and leaves in the same frame.
    [Fact]
    public void ABlastWhoseShooterLeftHurtsNobody()
    {
        Duel("Deathmatch");
        Program.Run("join Cid");
        Player cid = Play.Get("Cid");
        // Cmd_Shoot is non-public, so reflection calls it on Cid's PlayerShoot, aimed at Bob's
        // position.
        typeof(PlayerShoot).GetMethod("Cmd_Shoot", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
            .Invoke(cid.GetComponent<PlayerShoot>(), new object[] { true, Play.Get("Bob").transform.position, Quaternion.identity });
        Object.DestroyImmediate(cid.gameObject);
        Program.Run("wait 1");
        Assert.Equal(100, Play.Get("Bob").currentHealth);
    }

    // Pushed mid-jump, Ann is thrown as far as from standing: the knockback restarts the one jump loop.
    [Fact]
    public void AKnockbackDuringAJumpStartsOneFreshArc()
    {
        // This run measures how far one alt blast throws Ann from standing, and the second run
        // fires the same blast 4 waits into a jump.
        Play.Host("wait 300", "put me 0 1.2 0", "mouse 0 -30", "wait 5", "press Mouse1", "wait 20");
        float fromStanding = Play.Me.transform.position.z;
        Play.Host("wait 300", "put me 0 1.2 0", "mouse 0 -30", "press Space", "wait 4", "press Mouse1", "wait 20");
        Assert.Equal(fromStanding, Play.Me.transform.position.z, 0.3f);
    }

    [Fact]
    public void APushBlastSkipsAPlayerAlreadyPushedAndPushesTheNext()
    {
        Duel("Deathmatch");
        Program.Run("join Cid", "put Cid 1 1.2 5.5");
        // Bob is already marked pushed, so the blast passes him by and pushes Cid instead.
        Play.Get("Bob").isPushed = true;
        Program.Run("press Mouse1", "wait 1");
        Assert.True(Play.Get("Cid").isPushed);
    }

    // Bob at z 2.5 stands so close that the blast on him also catches Ann.
    [Theory]
    [InlineData(5f, Team.Blue, 75, 100)]
    [InlineData(5f, Team.Red, 100, 100)]
    [InlineData(2.5f, Team.Red, 100, 75)]
    public void InTeamModesABlastHurtsTheOtherTeamAndOneselfButNotTeammates(float bobZ, Team bobTeam, int bobHealth, int myHealth)
    {
        Duel("Team_Deathmatch", bobZ);
        Assert.Equal(Team.Red, Play.Me.currentTeam);
        // Bob's team, set after Ann has started on Red, picks the case: a Blue Bob loses 25, while
        // a Red Bob keeps 100.
        Play.Get("Bob").currentTeam = bobTeam;
        Program.Run("press Mouse0", "wait 1");
        Assert.Equal(bobHealth, Play.Get("Bob").currentHealth);
        Assert.Equal(myHealth, Play.Me.currentHealth);
    }

    [Fact]
    public void AFraggedPlayerSeesTheRespawnCountdownAndRespawnsWithFullHealth()
    {
        Duel("Deathmatch");
        // Setting player_damageTagged before health reaches zero credits Bob with the frag.
        Play.Me.player_damageTagged = Play.Get("Bob");
        Play.Me.currentHealth = 0;
        string show = Program.Run("wait 2", "show");
        Assert.Equal(1, Play.Get("Bob").kills);
        Assert.Equal(1, Play.Me.deaths);
        Assert.Contains("text_fragDisplay: You were fragged by Bob", show);
        Assert.Contains("respawnDisplay: Respawning in 3...", show);
        Assert.Contains("deathUIGroup=1.00", show);

        // Once the countdown is over, Ann is back in game at full health and stands exactly on a
        // spawn point.
        Program.Run("wait 200");
        Assert.Equal(100, Play.Me.currentHealth);
        Assert.Equal(GameCondition.In_Game, Play.Me.currentCondition);
        Assert.Contains(Play.Me.transform.position, System.Array.ConvertAll(MapInfo.current.spawnPoints, p => p.position));
    }

    [Theory]
    [InlineData("Team_Deathmatch", 1)]
    [InlineData("Deathmatch", 0)]
    public void AFragScoresATeamPointOnlyInTeamDeathmatch(string mode, int redPoints)
    {
        Duel(mode);
        Play.Me.currentTeam = Team.Red;
        // At 25 health, one primary blast, which costs 25 in the other tests, frags Bob.
        Play.Get("Bob").currentHealth = 25;
        string show = Program.Run("press Mouse0", "wait 2", "show");
        Assert.Equal(1, Play.Me.kills);
        Assert.Equal(1, Play.Get("Bob").deaths);
        Assert.Contains("text_fragDisplay: You fragged Bob", show);
        Assert.Equal(redPoints, GameManager.current.redPoints);
    }

    [Fact]
    public void KillingOneselfCountsADeathButNoKill()
    {
        // The mouse 0 -50 command turns the view so that Ann's own blast catches her, and at 25
        // health that hit is fatal.
        Play.Host("wait 100", "put me 0 1.2 0", "mouse 0 -50");
        Play.Me.currentHealth = 25;
        Program.Run("press Mouse0", "wait 2");
        Assert.Equal(1, Play.Me.deaths);
        Assert.Equal(0, Play.Me.kills);
    }

    [Fact]
    public void AHealthPickupHealsAHurtPlayerHidesAndComesBack()
    {
        Play.Host("wait 100");
        Play.Me.currentHealth = 50;
        // From 50 health, the pickup heals 25, bringing Ann to 75.
        Program.Run("put me 0 1.2 25", "wait 1");
        HealthPickup pickup = Object.FindObjectOfType<HealthPickup>();
        Assert.Equal(75, Play.Me.currentHealth);
        Assert.False(pickup.canPickup);
        // The renderer stays off after Ann walks away, and 210 waits later the pickup is back.
        Program.Run("put me 0 1.2 0", "wait 1");
        Assert.False(pickup.pickupRend.enabled);

        Program.Run("wait 210");
        Assert.True(pickup.canPickup && pickup.pickupRend.enabled);
    }
}
