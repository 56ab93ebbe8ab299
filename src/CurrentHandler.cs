/*
 * Lets a rigidbody be pushed by whichever overlapping Current is strongest. Currents add and
 * remove themselves through RegisterCurrent and UnregisterCurrent from their trigger callbacks.
 * Update picks the winner by absolute intensity each frame, and FixedUpdate applies its push along
 * that current's up axis.
 */
using UnityEngine;
using System.Collections.Generic;


[ System.Serializable]
[ UnityEngine.RequireComponent (typeof(Rigidbody))]
[ UnityEngine.AddComponentMenu("Hero/Current handler")]
public class CurrentHandler : MonoBehaviour
{
    /// <summary>
    /// May hold the same Current more than once; Remove drops only its first occurrence.
    /// </summary>
    private List<Current> currents;

    [ System.NonSerialized]
    private static int terrainLayerMask;

    private float strongestIntensity;

    private Current strongest;

    public CurrentHandler () {
        this.currents = new List<Current>();
    }

    public virtual void  Start ()
    {
        CurrentHandler.terrainLayerMask = 1 << LayerMask.NameToLayer("Terrain") | 1 << LayerMask.NameToLayer("Rocks");
    }

    public virtual void  Update ()
    {
        if (this.currents.Count <= 0) {
            this.strongest = null;
            return;
        }
        this.strongestIntensity = 0;
        this.strongest = null;
        foreach (Current currentCurrent in this.currents) {
            // Removing from the list ends the enumeration, so only one inactive current is dropped
            // per frame, and the scan stops there with whatever winner was found so far.
            if (!currentCurrent.gameObject.active) {
                this.currents.Remove(currentCurrent);
                break;
            }
            // Only a strictly greater intensity wins, so ties keep the earlier current and a zero
            // intensity is never chosen.
            if (!(Mathf.Abs(currentCurrent.intensity) <= Mathf.Abs(this.strongestIntensity))) {
                // A current with testVisibility is ignored when terrain or rocks lie between it
                // and this body, unless this body is tagged Rock.
                if (!currentCurrent.testVisibility || this.transform.tag == "Rock" || !Physics.Raycast(currentCurrent.transform.position, this.transform.position - currentCurrent.transform.position, Vector3.Distance(this.transform.position, currentCurrent.transform.position), CurrentHandler.terrainLayerMask)) {
                    this.strongest = currentCurrent;
                    this.strongestIntensity = this.strongest.intensity;
                }
            }
        }
    }

    public virtual void  FixedUpdate ()
    {
        if (this.strongest != null && !this.rigidbody.isKinematic) {
            if (this.strongest.ignoreMass) {
                // Adds intensity/100 to the velocity on each physics step, so an intensity of 25
                // adds 0.25 per step regardless of mass.
                this.rigidbody.velocity = this.rigidbody.velocity + this.strongest.transform.up * this.strongestIntensity / 100;
            }
            else {
                this.rigidbody.AddForce(this.strongest.transform.up * this.strongestIntensity);
            }
        }
    }

    public virtual void  RegisterCurrent (Current cur)
    {
        this.currents.Add(cur);
    }

    public virtual void  UnregisterCurrent (Current cur)
    {
        this.currents.Remove(cur);
    }

}
