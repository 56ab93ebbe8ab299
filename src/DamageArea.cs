/*
 * Hurts objects inside a trigger. The player takes damage in discrete hits spaced by
 * damageInterval, while followers, when damageFollowers is set, lose the same rate continuously,
 * scaled by frame time. Leaving the trigger toward the side its right axis points to kills the
 * player, and followers too when enabled.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.AddComponentMenu("Hero/Damage area")]
public class DamageArea : MonoBehaviour
{
    [DoNotSerialize]
    public bool damageFollowers;

    [DoNotSerialize]
    public bool killOnExitOnWrongSide;

    [DoNotSerialize]
    public float damage;

    [DoNotSerialize]
    public float damageInterval;

    private float lastTimeDmgWasDealt;

    private float damagePerSecond;

    [ System.NonSerialized]
    private static int playerLayerID;

    public DamageArea () {
        this.killOnExitOnWrongSide = true;
        this.damage = 2;
        this.damageInterval = 1;
    }

    public virtual void  Start ()
    {
        DamageArea.playerLayerID = LayerMask.NameToLayer("Player");
        // A damage of 2 every 1 second gives 2 per second for the continuous case.
        this.damagePerSecond = this.damage * (1f / this.damageInterval);
    }

    public virtual void  OnTriggerStay (Collider other)
    {
        if (!this.CanDealDamage(other)) {
            return;
        }
        HealthController healthComponent = (HealthController) other.GetComponent(typeof(HealthController));
        if (healthComponent != null) {
            if (this.IsPlayer(other)) {
                healthComponent.ApplyDamage(this.damage, this.transform, 0, false);
                this.lastTimeDmgWasDealt = Time.time;
            }
            else {
                healthComponent.ApplyDamage(this.damagePerSecond * Time.deltaTime, this.transform, 0, false);
            }
        }
    }

    public virtual void  OnTriggerExit (Collider other)
    {
        if (!this.killOnExitOnWrongSide) {
            return;
        }
        bool killObject = this.IsPlayer(other) || this.damageFollowers && this.IsFollower(other);
        if (killObject) {
            // An angle under 90 degrees between right and the offset to the object means the
            // object left on the right side.
            if (Vector3.Angle(this.transform.right, other.transform.position - this.transform.position) < 90) {
                HealthController hController = (HealthController) other.GetComponent(typeof(HealthController));
                if (hController != null) {
                    // Infinite damage kills outright.
                    hController.ApplyDamage(float.PositiveInfinity, this.transform, 0, false);
                }
            }
        }
    }

    public virtual bool CanDealDamage (Collider other)
    {
        // Players need the interval to have passed since their last hit; followers need only
        // damageFollowers.
        return this.IsPlayer(other) && this.lastTimeDmgWasDealt + this.damageInterval < Time.time || this.damageFollowers && this.IsFollower(other);
    }

    public virtual bool IsPlayer (Collider other)
    {
        return other.gameObject.layer == DamageArea.playerLayerID;
    }

    public virtual bool IsFollower (Collider other)
    {
        return other.tag == "Follower";
    }

}
