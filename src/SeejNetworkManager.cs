/*
 * Carries the match settings for a hosted game. Starting a server replaces them with values parsed
 * from GameUI's hosting inputs. Each player spawned for a connection gets the movement and
 * fire-rate values before it is added. Awake sets current to the manager singleton, typed as this
 * class.
 */
using System.Globalization;
using Mirror;
using UnityEngine;

public class SeejNetworkManager : NetworkManager
{
    #region Declarations

    public static SeejNetworkManager current;

    // Defaults match GameUI's hosting form: a joining client keeps them, having no form read.
    [Header("Hosting Settings")]
    public string serverName = "SEEJ Server";
    public float matchTime = 150f;
    public int maxPlayers = 16;
    public float gravityScale = 0.1f, primaryFireRate = 1.95f, altFireRate = 4.25f, maxJetFuel = 3f, maxAcceleration = 3.65f;

    #endregion

    #region Network Callbacks

    public override void Awake()
    {
        base.Awake();

        // A later copy destroys itself in base.Awake; current always names the surviving one.
        current = (SeejNetworkManager)singleton;
    }

    public override void OnStartServer()
    {
        base.OnStartServer();

        GameUI ui = GameUI.current;
        CultureInfo c = CultureInfo.InvariantCulture;

        serverName = ui.server_nameInput.text;
        // Parsed with the invariant culture, so a decimal point is expected whatever the machine's
        // locale. Text that is not a number makes Parse throw, and the settings after it keep
        // their previous values.
        matchTime = float.Parse(ui.server_MatchTimeInput.text, c);
        maxPlayers = int.Parse(ui.server_MaxPlayerInput.text, c);
        gravityScale = float.Parse(ui.server_GravityScaleInput.text, c);
        primaryFireRate = float.Parse(ui.server_PrimaryFireRateInput.text, c);
        altFireRate = float.Parse(ui.server_AltFireRateInput.text, c);
        maxJetFuel = float.Parse(ui.server_MaxJetpackFuelInput.text, c);
        maxAcceleration = float.Parse(ui.server_MaxAccelInput.text, c);
    }

    public override void OnServerAddPlayer(NetworkConnectionToClient conn)
    {
        GameObject player = Instantiate(playerPrefab);

        // Set on the new instance before AddPlayerForConnection, so the values are in place before
        // the object is added for its connection.
        PlayerMove move = player.GetComponent<PlayerMove>();
        move.gravityScale = gravityScale;
        move.maxJetFuel = maxJetFuel;
        move.maxAcceleration = maxAcceleration;

        PlayerShoot shoot = player.GetComponent<PlayerShoot>();
        shoot.primaryFireRate = primaryFireRate;
        shoot.altFireRate = altFireRate;

        NetworkServer.AddPlayerForConnection(conn, player);
    }

    #endregion
}
