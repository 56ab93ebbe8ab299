/*
 * Models a trigger volume that pushes bodies along its up axis, with an intensity that either
 * stays at intensityA or cycles between intensityA and intensityB. Bodies carrying a
 * CurrentHandler register with it on trigger enter and unregister on exit. The handler,
 * CurrentParticles and CurrentSound all read the public intensity field, which Update refreshes
 * every frame.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.AddComponentMenu("Hero/Current")]
public class Current : MonoBehaviour
{
    [DoNotSerialize]
    public float intensityA;

    [DoNotSerialize]
    public float intensityB;

    [DoNotSerialize]
    public float durationA;

    [DoNotSerialize]
    public float durationB;

    [DoNotSerialize]
    public float transitionDuration;

    [DoNotSerialize]
    public bool ignoreMass;

    [DoNotSerialize]
    public bool testVisibility;

    [DoNotSerialize]
    [ UnityEngine.HideInInspector]
    public float intensity;

    private float actTime;

    private float periodTime;

    [ System.NonSerialized]
    private static int terrainLayerMask;

    public Current () {
        this.intensityA = 25;
        this.durationB = 4;
        this.transitionDuration = 2;
    }

    public virtual void  Start ()
    {
        // Flattens the volume onto the z=0 plane and gives it a z scale of 3.
        Vector3 position = this.transform.position;
        position.z = 0;
        this.transform.position = position;
        Vector3 localScale = this.transform.localScale;
        localScale.z = 3;
        this.transform.localScale = localScale;
        Current.terrainLayerMask = 1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Rocks");
        this.intensity = this.intensityA;
        // One cycle holds A, blends to B, holds B, then blends back to A.
        this.periodTime = this.durationA + this.transitionDuration + this.durationB + this.transitionDuration;
    }

    public virtual void  OnEnable ()
    {
        this.intensity = this.intensityA;
        this.periodTime = this.durationA + this.transitionDuration + this.durationB + this.transitionDuration;
        this.actTime = 0;
    }

    public virtual void  OnTriggerEnter (Collider other)
    {
        CurrentHandler ch = (CurrentHandler) other.GetComponent(typeof(CurrentHandler));
        if (ch != null) {
            ch.RegisterCurrent(this);
        }
    }

    public virtual void  OnTriggerExit (Collider other)
    {
        CurrentHandler ch = (CurrentHandler) other.GetComponent(typeof(CurrentHandler));
        if (ch != null) {
            ch.UnregisterCurrent(this);
        }
    }

    public virtual void  Update ()
    {
        // A durationA of zero or less, which is the default, means a constant current at
        // intensityA.
        if (!(this.durationA > 0)) {
            this.intensity = this.intensityA;
            return;
        }
        this.actTime += Time.deltaTime;
        // Wraps time into the cycle: with durationA 3, transitions of 2 and durationB 4, the
        // period is 11, so 12.5 becomes 1.5.
        while (this.actTime > this.periodTime) {
            this.actTime -= this.periodTime;
        }
        this.intensity = this.GetIntensity();
    }

    public virtual float GetIntensity ()
    {
        // With the same numbers, time 4 is halfway from A to B, times 5 to 9 hold B, and time 10
        // is halfway back to A.
        if (this.actTime <= this.durationA) {
            return this.intensityA;
        }
        if (this.actTime >= this.durationA + this.transitionDuration) {
            if (this.actTime <= this.durationA + this.transitionDuration + this.durationB) {
                return this.intensityB;
            }
            return Mathf.Lerp(this.intensityB, this.intensityA, (this.actTime - this.durationA - this.transitionDuration - this.durationB) / this.transitionDuration);
        }
        return Mathf.Lerp(this.intensityA, this.intensityB, (this.actTime - this.durationA) / this.transitionDuration);
    }

}
