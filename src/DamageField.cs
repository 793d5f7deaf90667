/*
 * Hurts or shoves players inside a sphere for a short time after being enabled, then deactivates
 * itself. Each frame it finds colliders on the Player layer. For players whose object reports
 * isServer, it either deals damage with knockback or, when damage is zero or less, applies a
 * one-time push. playerParent is the owner: its team decides who can be hit, and it hears the hit
 * sound.
 */
using UnityEngine;

public class DamageField : MonoBehaviour
{
    public Player playerParent = null;

    [SerializeField] private int damage = 1;

    [SerializeField] private float dissipateTimer = 0.95f, collideRadius = 3.5f;

    void OnEnable()
    {
        StartCoroutine("DissipateTimer");
    }

    System.Collections.IEnumerator DissipateTimer()
    {
        yield return new WaitForSeconds(dissipateTimer);

        gameObject.SetActive(false);
    }

    void Update()
    {
        // If the network is inactive or no owner is set, the field shuts itself off at once and
        // cancels the pending timer.
        if(!(SeejNetworkManager.current.isNetworkActive && playerParent != null))
        {
            StopAllCoroutines();

            gameObject.SetActive(false);

            return;
        }

        Collider[] hitEntities = Physics.OverlapSphere(transform.position, collideRadius, LayerMask.GetMask("Player"));

        if(hitEntities.Length != 0)
        {
            foreach(var withinRange in hitEntities)
            {
                if(withinRange != null)
                {
                    Player otherPlayer = withinRange.GetComponent<Player>();

                    if(otherPlayer.currentHealth > 0 && otherPlayer.isServer)
                    {
                        if(otherPlayer.currentCondition != GameCondition.In_Game)
                            continue;

                        if(damage > 0)
                        {
                            ApplyDamageToPlayer(otherPlayer);
                        }
                        else
                        {
                            // isPushed keeps a player from being pushed again on every frame they
                            // stay in range.
                            if(otherPlayer.isPushed)
                                continue;

                            otherPlayer.NetworkisPushed = true;

                            otherPlayer.GetComponent<PlayerMove>().Target_ApplyForce(Random.Range(28.5f, 30.5f), Random.Range(45.5f, 50.5f), transform.forward);
                        }
                    }
                }
            }
        }
    }

    private void ApplyDamageToPlayer(Player p)
    {
        if(!p.isServer)
            return;

        if(p.currentCondition != GameCondition.In_Game)
            return;

        if(p.currentHealth <= 0)
            return;

        // isHurt prevents repeated damage on each frame the player overlaps the field.
        if(p.isHurt)
            return;

        if(damage <= 0)
            return;

        void DamagePlayer()
        {
            p.player_damageTagged = playerParent;

            if(!p.isInvincible)
                p.NetworkcurrentHealth -= damage;

            if(p != playerParent)
                playerParent.Target_HitSound();

            p.GetComponent<PlayerMove>().Target_ApplyForce(Random.Range(33.5f, 35.5f), Random.Range(43.5f, 45.5f), transform.forward);

            p.NetworkisHurt = true;
        }

        // Neutral targets are always hit. Otherwise a target is hit if it is the owner or is on a
        // different team from the owner, so the owner's teammates are spared.
        if(p.currentTeam == Team.Neutral)
            DamagePlayer();
        else
        {
            if(playerParent != p && playerParent.currentTeam != p.currentTeam)
                DamagePlayer();

            if(playerParent == p)
                DamagePlayer();
        }
    }
}
