/*
 * Plays a looping sound chosen by a Current's intensityA and, for a cycling current, scales the
 * volume with the live intensity. The Current is looked up first in the field, then on this
 * object, then on the parent; if none is found, the component removes itself.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.RequireComponent (typeof(AudioSource))]
public class CurrentSound : MonoBehaviour
{
    [DoNotSerialize]
    public Current current;

    [DoNotSerialize]
    public AudioClip weakCurrentSound;

    [DoNotSerialize]
    public AudioClip mediumCurrentSound;

    [DoNotSerialize]
    public AudioClip strongCurrentSound;

    private bool dynamicCurrent;

    private AudioSource myAudio;

    private float originalVolume;

    private float currentMaxIntensity;

    public virtual void  Start ()
    {
        if (this.current == null) {
            this.current = (Current) this.GetComponent(typeof(Current));
            if (this.current == null) {
                if (this.transform.parent != null && this.transform.parent.GetComponent(typeof(Current)) != null) {
                    this.current = (Current) this.transform.parent.GetComponent(typeof(Current));
                }
                else {
                    Destroy(this);
                    return;
                }
            }
        }
        this.myAudio = this.audio;
        this.myAudio.loop = true;
        this.dynamicCurrent = this.current.durationA > 0;
        // A value up to 19 selects the weak clip, up to 29 the medium one, and anything above that
        // the strong one; the default of 25 selects medium.
        if (!(this.current.intensityA > 19)) {
            this.myAudio.clip = this.weakCurrentSound;
        }
        else if (!(this.current.intensityA > 29)) {
            this.myAudio.clip = this.mediumCurrentSound;
        }
        else {
            this.myAudio.clip = this.strongCurrentSound;
        }
        this.myAudio.Play();
        // The volume configured on the AudioSource becomes the ceiling that Update scales down
        // from.
        this.originalVolume = this.myAudio.volume;
        // A constant current only needs the clip looping, so the component removes itself; its
        // Update may still run once in this frame, and then keeps the original volume.
        if (!this.dynamicCurrent) {
            Destroy(this);
        }
        else {
            this.currentMaxIntensity = Mathf.Max(Mathf.Abs(this.current.intensityA), Mathf.Abs(this.current.intensityB));
        }
    }

    public virtual void  Update ()
    {
        // With intensities of 30 and 10, a live intensity of 10 plays at a third of the original
        // volume; Lerp clamps the fraction to the 0 to 1 range.
        this.myAudio.volume = Mathf.Lerp(0, this.originalVolume, Mathf.Abs(this.current.intensity) / this.currentMaxIntensity);
    }

}
