/*
 * Base for pickups that, while available, check a sphere centered 1.65 units above the pivot for
 * living, in-game players and pass each one to OnPickup. Subclasses decide what happens and set
 * canPickup to false. Init_Respawn then makes the pickup available again after respawnTime, and
 * the sprite stays hidden meanwhile if hideRendOnPickup is set.
 */
using UnityEngine;

public abstract class PickupEntity : MonoBehaviour
{
    public float pickupRadius = 4.5f, respawnTime = 3.5f;
    public int quantity = 3;
    public bool canPickup = true;
    public int entityID = 0;


    public SpriteRenderer pickupRend = null;
    public bool hideRendOnPickup = true;
    

    public virtual void Start()
    {
        
    }

    public virtual void Update()
    {
        if(canPickup)
        {
            Vector3 radiusPos = new Vector3(transform.position.x, transform.position.y+1.65f, transform.position.z);

            Collider[] hitEntities = Physics.OverlapSphere(radiusPos, pickupRadius, LayerMask.GetMask("Player"));

            if(hitEntities.Length != 0)
            {
                foreach(var withinRadius in hitEntities)
                {
                    if(withinRadius != null)
                    {
                        Player player = withinRadius.gameObject.GetComponent<Player>();

                        if(player.currentCondition == GameCondition.In_Game && player.currentHealth > 0)
                        {
                            // canPickup is not checked again inside this loop, so OnPickup is
                            // called for each qualifying player found this frame.
                            OnPickup(player);
                        }
                    }
                }
            }

            pickupRend.enabled = true;
        }
        else
        {
            if(hideRendOnPickup)
                pickupRend.enabled = false;
        }
    }

    public void Init_Respawn()
    {
        // A respawnTime of zero or less means the pickup never becomes available again.
        if(respawnTime > 0)
            StartCoroutine("RespawnPickup");
    }

    System.Collections.IEnumerator RespawnPickup()
    {
        yield return new WaitForSeconds(respawnTime);

        canPickup = true;
    }

    public abstract void OnPickup(Player p);
}
