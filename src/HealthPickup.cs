/*
 * On the server, adds quantity to the health of an in-game, living player who is below max health.
 * It then notifies clients of this pickup by entityID and turns further pickups off.
 */
using UnityEngine;

public class HealthPickup : PickupEntity
{
    public override void Start()
    {
        base.Start();
    }

    public override void Update()
    {
        base.Update();
    }

    public override void OnPickup(Player p)
    {
        if(!p.isServer)
            return;

        if(p.currentCondition != GameCondition.In_Game)
            return;

        if(p.currentHealth >= p.maxHealth)
            return;

        if(p.currentHealth <= 0)
            return;

        p.Rpc_PickupEntity(entityID);

        p.NetworkcurrentHealth += quantity;

        canPickup = false;
    }
}
