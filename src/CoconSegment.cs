using UnityEngine;

[ System.Serializable]
[ UnityEngine.AddComponentMenu("Hero/Cocon segment")]
[ UnityEngine.RequireComponent (typeof(MeshRenderer))]
public class CoconSegment : MonoBehaviour
{
    public CoconSegment () {
    }

    /// <summary>
    /// If the renderer starts enabled but off screen, the segment is switched off at once, because
    /// OnBecameInvisible would not fire for an object that was never visible.
    /// </summary>
    public virtual void  Start ()
    {
        if (((Renderer)this.renderer).enabled && !((Renderer)this.renderer).isVisible)
            this.OnBecameInvisible();
    }

    public virtual void  OnBecameInvisible ()
    {
        ((Component)this).transform.tag = "Untagged";
        ((Collider)((Component)this).collider).enabled = false;
        ((Behaviour) ((HealthController) ((Component)this).GetComponent(typeof(HealthController)))).enabled = false;
        // Visibility toggles tag, collider, health and registration together; OnBecameVisible must
        // reverse each of them.
        GlobalUpdater.UnregisterCocon(((Component)this).transform);
    }

    public virtual void  OnBecameVisible ()
    {
        ((Component)this).transform.tag = "Cocon";
        ((Collider)((Component)this).collider).enabled = true;
        ((Behaviour) ((HealthController) ((Component)this).GetComponent(typeof(HealthController)))).enabled = true;
        GlobalUpdater.RegisterCocon(((Component)this).transform);
    }

}
