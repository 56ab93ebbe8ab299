/*
 * Switches a cocon segment on and off with its renderer's visibility. When it is seen, it gets the
 * Cocon tag, an enabled collider and HealthController, and a GlobalUpdater registration; when it
 * leaves view, all four are reverted.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.AddComponentMenu("Hero/Cocon segment")]
[ UnityEngine.RequireComponent (typeof(MeshRenderer))]
public class CoconSegment : MonoBehaviour
{
    public virtual void  Start ()
    {
        // Applies the out-of-view state at once to a renderer that starts hidden.
        if (this.renderer.enabled && !this.renderer.isVisible)
            this.OnBecameInvisible();
    }

    public virtual void  OnBecameInvisible ()
    {
        this.transform.tag = "Untagged";
        this.collider.enabled = false;
        ((HealthController) this.GetComponent(typeof(HealthController))).enabled = false;
        GlobalUpdater.UnregisterCocon(this.transform);
    }

    public virtual void  OnBecameVisible ()
    {
        this.transform.tag = "Cocon";
        this.collider.enabled = true;
        ((HealthController) this.GetComponent(typeof(HealthController))).enabled = true;
        GlobalUpdater.RegisterCocon(this.transform);
    }

}
