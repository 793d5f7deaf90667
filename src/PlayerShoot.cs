/*
 * Gates and fires a player's two blasts. Each frame both fire-rate timers refill toward their full
 * rate, and Refresh_ShootFlags turns the timers, the shot pause, health and game condition into
 * the shoot flags. For the local player, a left or right click then calls Fire, which raycasts
 * from the camera, empties the used timer, starts the shot pause and passes the hit point to
 * Cmd_Shoot. Cmd_Shoot forwards to Rpc_Shoot, which moves the matching DamageField there and
 * re-enables it.
 */
using Mirror;
using UnityEngine;

public class PlayerShoot : NetworkBehaviour
{
    #region Variables

    public static PlayerShoot current;

    private Player player = null;

    [Header("Fire Rates")]
    [SyncVar]
    public float primaryFireRate = 1.95f;
    [SyncVar]
    public float altFireRate = 4.25f;
    /// <summary>
    /// Seconds since each fire was last used, capped at its rate. A fire is ready only when its
    /// buffer has reached the full rate, so with the default primary rate of 1.95 the primary is
    /// ready again 1.95 s after a primary shot.
    /// </summary>
    public float buffer_primaryFireRate = 0f;
    public float buffer_altFireRate = 0f;

    public float localShotBuffer = 0f;
    [SerializeField] private float shotPause = 0.25f;

    public bool canShoot = false;
    public bool canShootPrimary = false;
    public bool canShootAlt = false;

    [Header("Blasts")]
    [SerializeField] private DamageField primaryBlast = null, altBlast = null;
    [SerializeField] private float shotRange = 250f;

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        player = GetComponent<Player>();
    }

    private void Start()
    {
        if (isLocalPlayer)
        {
            current = this;
        }

        // Both fires start charged.
        buffer_primaryFireRate = primaryFireRate;
        buffer_altFireRate = altFireRate;
    }

    private void Update()
    {
        if (localShotBuffer > 0f)
            localShotBuffer = Mathf.Max(localShotBuffer - Time.deltaTime, 0f);

        buffer_primaryFireRate = Mathf.Min(buffer_primaryFireRate + Time.deltaTime, primaryFireRate);
        buffer_altFireRate = Mathf.Min(buffer_altFireRate + Time.deltaTime, altFireRate);

        Refresh_ShootFlags();

        if (!isLocalPlayer || !canShoot)
            return;

        // No shot while typing in chat or while the cursor is freed for the pause menu.
        if (ChatBehaviour.current.focusedInChat || PlayerLook.current.unlockCursor)
            return;

        // Because of the else, only the primary fires when both buttons go down in the same frame.
        if (Input.GetKeyDown(KeyCode.Mouse0) && canShootPrimary)
            Fire(true);
        else if (Input.GetKeyDown(KeyCode.Mouse1) && canShootAlt)
            Fire(false);
    }

    #endregion

    #region Shooting

    void Refresh_ShootFlags()
    {
        canShoot = localShotBuffer <= 0f && player.currentHealth > 0 && player.currentCondition == GameCondition.In_Game;
        canShootPrimary = buffer_primaryFireRate >= primaryFireRate;
        canShootAlt = buffer_altFireRate >= altFireRate;
    }

    void Fire(bool primary)
    {
        Transform cam = player.cameraObject.transform;

        // The blast lands on the first Ground or Player surface along the view, else at the range's end.
        Vector3 point = cam.position + cam.forward * shotRange;

        if (Physics.Raycast(cam.position, cam.forward, out RaycastHit hit, shotRange, LayerMask.GetMask("Ground", "Player")))
            point = hit.point;

        if (primary)
            buffer_primaryFireRate = 0f;
        else
            buffer_altFireRate = 0f;

        // Any shot blocks both fires for shotPause seconds (0.25 by default). For example, after a
        // primary shot a fully charged alt still waits 0.25 s.
        localShotBuffer = shotPause;
        Refresh_ShootFlags();

        Cmd_Shoot(primary, point, Quaternion.LookRotation(cam.forward));
    }

    [Command]
    void Cmd_Shoot(bool primary, Vector3 point, Quaternion rot)
    {
        Rpc_Shoot(primary, point, rot);
    }

    [ClientRpc]
    void Rpc_Shoot(bool primary, Vector3 point, Quaternion rot)
    {
        // Each player has one object per blast, so a new shot of the same kind moves the blast
        // that is still showing.
        DamageField blast = primary ? primaryBlast : altBlast;

        // Off the shooter's transform, the blast stays where it goes off.
        blast.transform.SetParent(null);
        blast.transform.position = point;
        blast.transform.rotation = rot;
        blast.playerParent = player;

        // Reactivating restarts the blast's dissipate timer in its OnEnable.
        blast.gameObject.SetActive(false);
        blast.gameObject.SetActive(true);
    }

    #endregion
}
