/*
 * Turns mouse motion into a first-person view for the local player only. Vertical motion tilts
 * this camera object about its local X axis, kept within plus or minus pitchClamp degrees, and
 * horizontal motion turns the parent body about its own up axis. Escape toggles a freed, visible
 * cursor, and the view does not turn while it is freed; PlayerShoot reads current and unlockCursor
 * to hold fire.
 */
using UnityEngine;

public class PlayerLook : MonoBehaviour
{
    #region Variables

    public static PlayerLook current;

    public float mouseSensitivity = 2f;
    public bool unlockCursor = false;

    [SerializeField] private float pitchClamp = 85f;

    private Transform playerBody = null;
    private float pitch = 0f;

    #endregion

    #region Unity Callbacks

    private void Start()
    {
        // The camera object must sit directly under the object that carries the Player component.
        playerBody = transform.parent;

        // Only the local player's camera reads the mouse.
        if (playerBody.GetComponent<Player>().isLocalPlayer)
            current = this;
    }

    private void Update()
    {
        if (current != this)
            return;

        if (Input.GetKeyDown(KeyCode.Escape))
            unlockCursor = !unlockCursor;

        if (unlockCursor)
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
            return;
        }

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        float mouseX = Input.GetAxis("Mouse X") * mouseSensitivity;
        float mouseY = Input.GetAxis("Mouse Y") * mouseSensitivity;

        // Moving the mouse up lowers the pitch angle, which looks up.
        pitch = Mathf.Clamp(pitch - mouseY, -pitchClamp, pitchClamp);

        transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
        playerBody.Rotate(Vector3.up * mouseX);
    }

    #endregion
}
