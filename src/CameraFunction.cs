/*
 * Drives a single persistent camera rig that follows a focused player's transform with smoothing.
 * The first instance becomes the static current and survives scene loads, and later ones destroy
 * themselves. Update copies the focused player into the follow target, and LateUpdate then eases
 * the rig's position toward that target plus positionAdjust. Rotation state is kept in rotX and
 * rotY, which start from the rig's initial rotation.
 */
using UnityEngine;

public class CameraFunction : MonoBehaviour
{
    [Header("Transform Key")]
    public Transform _CameraFollowObj = null;

    public GameObject focusedPlayer = null;

    public Camera cam = null, UICam = null;

    public Vector3 positionAdjust = Vector3.zero;

    [SerializeField] private float step = 0f, clampAngle = 80.0f;
    public float inputSensitivity = 0f;

    private float finalInputX = 0.0f;
    private float finalInputZ = 0.0f; 

    public float rotX = 0.0f, rotY = 0.0f;

    public Vector3 rotationVector;
    private Quaternion localRotation;

    public bool unlockedCamera = false;

    public static CameraFunction current = null;

    void Awake()
    {
        if (current == null)
        {
            DontDestroyOnLoad(gameObject);

            current = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        Vector3 rotation = transform.localRotation.eulerAngles;

        rotY = rotation.y;
        rotX = rotation.x;
    }

    void Update()
    {
        // With no follow target, the rig is snapped back to identity rotation every frame.
        if(_CameraFollowObj == null)
        {
            transform.rotation = Quaternion.Euler(Vector3.zero);
        }

        if(focusedPlayer == null)
        {
            return;
        }
        else
            _CameraFollowObj = focusedPlayer.transform;
    }

    public void CameraReset()
    {
        // Resetting aims the rig along the player's yaw and levels the pitch; focusedPlayer must
        // be non-null here.
        rotY = focusedPlayer.transform.eulerAngles.y;
        rotX = 0f;
    }

    void Handle_CameraControl()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (unlockedCamera == false)
            {
                Cursor.lockState = CursorLockMode.None;

                Cursor.visible = true;

                unlockedCamera = true;
            }
            else
            {
                Cursor.lockState = CursorLockMode.Locked;

                Cursor.visible = false;

                unlockedCamera = false;
            }
        }

        if (unlockedCamera == true)
            return;
        else
        {
            Cursor.lockState = CursorLockMode.Locked;

            Cursor.visible = false;
        }

        rotX += finalInputZ * inputSensitivity * Time.deltaTime; 
        rotY += finalInputX * inputSensitivity * Time.deltaTime;

        // Pitch is limited to plus or minus clampAngle, so with the default of 80 the camera stops
        // short of straight up or down. Yaw is not limited.
        rotX = Mathf.Clamp(rotX, -clampAngle, clampAngle); 

        rotationVector = new Vector3(rotX, rotY, 0);

        localRotation = Quaternion.Euler(rotationVector); 

        if(_CameraFollowObj != null)
            transform.rotation = Quaternion.Lerp(transform.rotation, localRotation, 50.5f * Time.deltaTime);
    }

    void LateUpdate()
    {
        if(_CameraFollowObj != null)
        {
            FollowTargetObj();
        }
    }

    private void FollowTargetObj()
    {
        // The lerp factor is step * deltaTime. A step of 0 keeps the rig still, and a factor of 1
        // or more snaps it straight to the target, because Vector3.Lerp clamps t to the range 0 to
        // 1.
        transform.position = Vector3.Lerp(transform.position, _CameraFollowObj.position + positionAdjust, step * Time.deltaTime); 
    }
}
