/*
 * Deals a fixed amount of damage to a colliding object's HealthController, with a cooldown. It can
 * also play a sound, spawn an effect at this object's position, and destroy itself.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.AddComponentMenu("Hero/Damage on contact")]
public class DamageOnContact : MonoBehaviour
{
    [DoNotSerialize]
    public float damage;

    [DoNotSerialize]
    public float cooldown;

    [DoNotSerialize]
    public bool destroyAfter;

    [DoNotSerialize]
    public HealthController particularObjectToDamage;

    [DoNotSerialize]
    public GameObject effectPrefab;

    [DoNotSerialize]
    public AudioClip damageSound;

    /// <summary>
    /// Shared by all colliders, so one hit puts every target on cooldown; starting at negative
    /// infinity lets the first contact always hit.
    /// </summary>
    private float lastTimeDamagePerformed;

    public DamageOnContact () {
        this.damage = 5;
        this.cooldown = 5;
        this.lastTimeDamagePerformed = float.NegativeInfinity;
    }

    public virtual void  OnCollisionEnter (Collision collis)
    {
        if (!(this.lastTimeDamagePerformed + this.cooldown <= Time.time)) {
            return;
        }
        HealthController healthComponent = (HealthController) collis.gameObject.GetComponent(typeof(HealthController));
        if (healthComponent == null) {
            return;
        }
        // When set, only that HealthController can be hurt.
        if (this.particularObjectToDamage != null && healthComponent != this.particularObjectToDamage) {
            return;
        }
        healthComponent.ApplyDamage(this.damage, this.transform, 0, false);
        if (this.damageSound != null) {
            AudioSource.PlayClipAtPoint(this.damageSound, this.transform.position);
        }
        if (this.effectPrefab != null) {
            Instantiate(this.effectPrefab, this.transform.position, this.transform.rotation);
        }
        if (this.destroyAfter) {
            Destroy(this.gameObject);
        }
        // Still runs after Destroy, since destruction takes effect later in the frame.
        this.lastTimeDamagePerformed = Time.time;
    }

}
