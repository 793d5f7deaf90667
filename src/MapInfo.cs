/*
 * Per-map settings component: it holds spawn points, flag positions, the map name and game mode.
 * It registers itself as current once a network manager exists, then each frame turns the map
 * camera on only when offline and applies its fog settings.
 */
using UnityEngine;

public class MapInfo : MonoBehaviour
{
    public static MapInfo current;

    [Header("Spawn Points")]
    public Transform[] spawnPoints;
    public Transform[] redTeam_spawnPoints;
    public Transform[] bluTeam_spawnPoints;

    [Header("Camera Params")]
    public Color setColor;

    public string mapName = "New Map";
    public GameMode map_gameMode = GameMode.Deathmatch;
    public GameObject mapCam = null;
    public Transform redFlag_t = null;
    public Transform blueFlag_t = null;

    [Header("Fog Params")]
    [SerializeField] bool enableFog;
    [SerializeField] Color fogColor;
    [SerializeField] FogMode fogMode = FogMode.ExponentialSquared;
    [SerializeField] float fogAmount;

    void Start()
    {
        // On the server in Capture the Flag, both flags are moved to this map's flag markers, and
        // that spot is recorded as each flag's origin.
        if (!GameManager.current) return;

        if (map_gameMode == GameMode.Capture_The_Flag && GameManager.current.isServer)
        {
            GameManager.current.redFlagObj.transform.position = redFlag_t.position;
            GameManager.current.redFlagObj.originPos = GameManager.current.redFlagObj.transform.position;

            GameManager.current.bluFlagObj.transform.position = blueFlag_t.position;
            GameManager.current.bluFlagObj.originPos = GameManager.current.bluFlagObj.transform.position;
        }

    }

    void Update()
    {
        if (!SeejNetworkManager.current) return;
        // Registration is lazy, in Update, and waits until SeejNetworkManager.current exists.
        if (!current)
            current = this;

        // The map camera shows only while no network session is active.
        if (SeejNetworkManager.current.isNetworkActive)
            mapCam.SetActive(false);
        else
            mapCam.SetActive(true);

        // Fog settings are rewritten every frame, so this map's values override any others in the
        // scene.
        if (enableFog)
        {
            RenderSettings.fog = true;
            RenderSettings.fogDensity = fogAmount;
            RenderSettings.fogMode = fogMode;
            RenderSettings.fogColor = fogColor;
        }
        else
            RenderSettings.fog = false;
    }
}
