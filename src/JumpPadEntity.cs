/*
 * Launches players within a radius, using the configured upward and forward forces along the pad's
 * facing.
 */
using UnityEngine;

public class JumpPadEntity : MonoBehaviour
{
    [SerializeField] private float collisionRadius = 1f;
    [SerializeField] private float upwardForce = 1f, forwardForce = 1f;
    /// <summary>
    /// A single cooldown is shared by every player on this pad. It drains at 1.2 per second, so the
    /// 1.55 reset gives about 1.3 seconds between launches.
    /// </summary>
    private float jumpBuffer = 0f;

    void Start()
    {
        
    }

    void Update()
    {
        if(jumpBuffer > 0)
            jumpBuffer -= 1.2f * Time.deltaTime;

        if(jumpBuffer < 0)
            jumpBuffer = 0f;

        Collider[] hitEntities = Physics.OverlapSphere(transform.position, collisionRadius, LayerMask.GetMask("Player"));

        if(hitEntities.Length != 0)
        {
            foreach(var withinRadius in hitEntities)
            {
                if(withinRadius != null)
                {
                    Player player = withinRadius.gameObject.GetComponent<Player>();

                    // Only players whose object reports isServer are launched. At most one player
                    // is launched per frame, because the cooldown is set right after the first
                    // launch.
                    if(player.isServer && jumpBuffer <= 0)
                    {
                        if(player.currentHealth <= 0)
                            continue;

                        if(player.currentCondition != GameCondition.In_Game)
                            continue;

                        PlayerMove playerMove = player.GetComponent<PlayerMove>();

                        playerMove.Target_ApplyForce(upwardForce, forwardForce, transform.forward);

                        jumpBuffer = 1.55f;
                    }
                }
            }
        }
    }
}
