/*
 * Drives a particle system from a Current's intensity. When no Current is assigned, it takes the
 * one on the parent, and it removes itself if none is found.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.RequireComponent (typeof(ParticleSystem))]
public class CurrentParticles : MonoBehaviour
{
    [DoNotSerialize]
    public Current current;

    private ParticleSystem myParticleSystem;

    public virtual void  Start ()
    {
        if (this.current == null) {
            if (this.transform.parent != null && this.transform.parent.GetComponent(typeof(Current)) != null) {
                this.current = (Current) this.transform.parent.GetComponent(typeof(Current));
            }
            else {
                Destroy(this);
                return;
            }
        }
        this.myParticleSystem = this.particleSystem;
    }

    public virtual void  Update ()
    {
        this.myParticleSystem.startSpeed = this.current.intensity * 0.6f;
        // Alpha reaches 1 at an absolute intensity of 20; an intensity of 10 gives alpha 0.5 and a
        // start speed of 6.
        float alpha = Mathf.Min(Mathf.Abs(this.current.intensity) / 20, 1);
        Color c = this.myParticleSystem.startColor;
        c.a = alpha;
        this.myParticleSystem.startColor = c;
    }

}
