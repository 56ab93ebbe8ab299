/*
 * Destroys its GameObject once delay seconds have passed since Start.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.AddComponentMenu("Hero/Delayed destroy")]
public class DelayedDestroy : MonoBehaviour
{
    [DoNotSerialize]
    public float delay;

    private float timeCreated;

    public DelayedDestroy () {
        this.delay = 1;
    }

    public virtual void  Start ()
    {
        this.timeCreated = Time.time;
    }

    public virtual void  Update ()
    {
        // Waits while the time is at or before the deadline, so destruction happens on the first
        // frame strictly after it.
        if (this.timeCreated + this.delay >= Time.time) {
            return;
        }
        if (this.gameObject != null) {
            Destroy(this.gameObject);
        }
    }

}
