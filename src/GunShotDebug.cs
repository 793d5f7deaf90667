/*
 * Debug readout that shows the local player's PlayerShoot state every frame: the shot buffer and
 * both fire-rate buffers as text, plus the three shoot flags as indicator objects that are
 * switched on or off.
 */
using UnityEngine;
using UnityEngine.UI;

public class GunShotDebug : MonoBehaviour
{

    [SerializeField] private Text text_localShootBuffer = null;
    [SerializeField] private Text text_primaryFireRate = null;
    [SerializeField] private Text text_altFireRate = null;

    [SerializeField] GameObject boolCheck_canShootGeneral;
    [SerializeField] GameObject boolCheck_canShootPrimary;
    [SerializeField] GameObject boolCheck_canShootAlt;

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        // Nothing updates until a local player exists.
        if (!Player.current) return;
        PlayerShoot shootComp = Player.current.GetComponent<PlayerShoot>();

        text_localShootBuffer.text = shootComp.localShotBuffer.ToString();
        text_primaryFireRate.text = shootComp.buffer_primaryFireRate.ToString();
        text_altFireRate.text = shootComp.buffer_altFireRate.ToString();

        // Each indicator object is active exactly while its flag is true.
        boolCheck_canShootGeneral.SetActive(shootComp.canShoot);
        boolCheck_canShootPrimary.SetActive(shootComp.canShootPrimary);
        boolCheck_canShootAlt.SetActive(shootComp.canShootAlt);

    }
}
