/*
 * Turns this object each frame to match a camera, either taking the camera's full orientation or,
 * when ignoreY is set, only its horizontal heading.
 */
using Mirror;
using UnityEngine;

public class Billboard : MonoBehaviour
{
    public Camera m_Camera = null;

    [SerializeField] private bool findMainCamera = false, ignoreY = false;

    void Start()
    {
        if(findMainCamera)
        m_Camera = Camera.main;
    }

    void LateUpdate()
    {
        // If Camera.main was unavailable at Start, the local player's camera is picked up here
        // later; until a local player exists, nothing rotates.
        if(!m_Camera && findMainCamera)
        {
            if(Player.current)
                m_Camera = Player.current.cameraObject.GetComponent<Camera>();
            else
                return;
        }

        if(ignoreY)
        {
            Vector3 forward = Camera.main.transform.forward;

            forward.y = 0;

            transform.rotation = Quaternion.LookRotation(forward);
        }
        else
        {
            if(m_Camera == null)
                return;

            var targetPos = transform.position + m_Camera.transform.rotation * Vector3.forward;

            transform.LookAt(targetPos, m_Camera.transform.rotation * Vector3.up);
        }         
    }
}
