/*
 * Holds the four corner texture coordinates used to map a texture onto a strip, either as
 * normalized UVs or in pixels. The Texture overloads turn pixel values into UV space by dividing
 * by the texture's size. The parameterless overloads return the stored values unchanged, whatever
 * inPixels says.
 */
using UnityEngine;

[ System.Serializable]
public class C_UVCoords
{
    [DoNotSerialize]
    public bool inPixels;

    [DoNotSerialize]
    public Vector2 LU;

    [DoNotSerialize]
    public Vector2 RU;

    [DoNotSerialize]
    public Vector2 LD;

    [DoNotSerialize]
    public Vector2 RD;

    /// <summary>
    /// Defaults map LU to (0,0), RU to (1,0), LD to (0,1) and RD to (1,1), so the whole texture is
    /// covered.
    /// </summary>
    public C_UVCoords () {
        this.LU = new Vector2(0, 0);
        this.RU = new Vector2(1, 0);
        this.LD = new Vector2(0, 1);
        this.RD = new Vector2(1, 1);
    }

    public virtual Vector2 GetLU (Texture tex)
    {
        // With inPixels set, an LU of (64,32) on a 128x64 texture gives (0.5,0.5); a null texture
        // returns the raw value.
        if (this.inPixels && tex != null) {
            return new Vector2(this.LU.x / tex.width, this.LU.y / tex.height);
        }
        return this.LU;
    }

    public virtual Vector2 GetRU (Texture tex)
    {
        if (this.inPixels && tex != null) {
            return new Vector2(this.RU.x / tex.width, this.RU.y / tex.height);
        }
        return this.RU;
    }

    public virtual Vector2 GetLD (Texture tex)
    {
        if (this.inPixels && tex != null) {
            return new Vector2(this.LD.x / tex.width, this.LD.y / tex.height);
        }
        return this.LD;
    }

    public virtual Vector2 GetRD (Texture tex)
    {
        if (this.inPixels && tex != null) {
            return new Vector2(this.RD.x / tex.width, this.RD.y / tex.height);
        }
        return this.RD;
    }

    public virtual Vector2 GetLU ()
    {
        return this.LU;
    }

    public virtual Vector2 GetRU ()
    {
        return this.RU;
    }

    public virtual Vector2 GetLD ()
    {
        return this.LD;
    }

    public virtual Vector2 GetRD ()
    {
        return this.RD;
    }

}
