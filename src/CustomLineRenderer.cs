/*
 * Builds a flat ribbon mesh along a polyline, with a width for each point and configurable UV
 * corners. SetVertexCount allocates positions, widths, a triangle strip of two vertices per point,
 * and UVs. SetWidth and SetPosition fill in the per-point data and mark it changed. UpdateMesh,
 * run from OnWillRenderObject, rebuilds the vertex positions only when something changed. The
 * setters assume SetVertexCount has already sized the arrays, which Start does with the default
 * count of 3.
 */
using UnityEngine;

[ System.Serializable]
[ UnityEngine.RequireComponent (typeof(MeshFilter))]
[ UnityEngine.RequireComponent (typeof(MeshRenderer))]
[ UnityEngine.AddComponentMenu("Hero/Custom line renderer")]
public class CustomLineRenderer : MonoBehaviour
{
    [DoNotSerialize]
    public bool useWorldSpace;

    [DoNotSerialize]
    public C_UVCoords uvCoords;

    private int vertexCount;

    /// <summary>
    /// Line points in local space, one for each pair of mesh vertices.
    /// </summary>
    private Vector3[] position;

    /// <summary>
    /// Full ribbon width at each point, sized together with position.
    /// </summary>
    private float[] width;

    private float startWidth;

    private float endWidth;

    private Mesh mesh;

    private bool alreadyInitiated;

    /// <summary>
    /// Cached rotation data that SetPosition_WithoutGoniometry reuses.
    /// </summary>
    private float rad;

    private float s;

    private float c;

    private float zPos;

    /// <summary>
    /// Set by every setter and cleared by UpdateMesh, so an unchanged line costs nothing at render
    /// time.
    /// </summary>
    private bool dataChanged;

    public CustomLineRenderer () {
        this.uvCoords = new C_UVCoords();
        this.vertexCount = 3;
        this.startWidth = 1f;
        this.dataChanged = true;
    }

    public virtual void  Start ()
    {
        if (!this.alreadyInitiated) {
            this.Init();
            this.SetVertexCount(this.vertexCount);
            // Sets this scale to the inverse of the parent's own scale so that ribbon widths and
            // points are not stretched by it.
            if (this.transform.parent != null) {
                Vector3 localScale = this.transform.localScale;
                localScale.x = 1 / this.transform.parent.localScale.x;
                localScale.y = 1 / this.transform.parent.localScale.y;
                localScale.z = 1 / this.transform.parent.localScale.z;
                this.transform.localScale = localScale;
            }
        }
    }

    public virtual void  Init ()
    {
        this.mesh = new Mesh();
        ((MeshFilter) this.GetComponent(typeof(MeshFilter))).sharedMesh = this.mesh;
        this.alreadyInitiated = true;
        this.dataChanged = true;
    }

    public virtual void  SetZPos (float zP)
    {
        this.zPos = zP;
    }

    public virtual void  SetMesh (Mesh m_)
    {
        this.mesh = m_;
    }

    public virtual Mesh GetMesh ()
    {
        return this.mesh;
    }

    public virtual void  SetWidth (float startW, float endW)
    {
        this.startWidth = startW;
        this.endWidth = endW;
        // Needs width already sized to vertexCount. With widths 1 and 0 over 3 points, the results
        // are 1, 0.5 and 0.
        float fvc = this.vertexCount - 1;
        for (int i = 0; i < this.vertexCount; i++) {
            this.width[i] = Mathf.Lerp(this.startWidth, endW, i / fvc);
        }
        this.dataChanged = true;
    }

    public virtual void  SetWidth (float[] w_)
    {
        // One or two values are treated as the start and end widths; longer arrays are resampled
        // onto vertexCount points.
        if (w_.Length <= 2) {
            this.SetWidth(w_[0], w_[w_.Length - 1]);
        }
        else {
            this.startWidth = w_[0];
            this.endWidth = w_[w_.Length - 1];
            float sampleStep = 1f / (w_.Length - 1f);
            this.width[0] = this.startWidth;
            for (int i = 0; i < this.vertexCount; i++) {
                float fi = i / (this.vertexCount - 1f);
                float sourcePos = fi * (w_.Length - 1f);
                // sourcePos is the position in w_; with 5 points and 3 samples, point 1 gives
                // sourcePos=0.5, halfway between w_[0] and w_[1].
                this.width[i] = Mathf.Lerp(w_[Mathf.FloorToInt(sourcePos)], w_[Mathf.CeilToInt(sourcePos)], (fi - sampleStep * Mathf.Floor(sourcePos)) / sampleStep);
            }
            this.width[this.vertexCount - 1] = this.endWidth;
            this.dataChanged = true;
        }
    }

    public virtual void  SetVertexCount (int cnt)
    {
        if (!this.alreadyInitiated) {
            this.Init();
        }
        this.mesh.Clear();
        // Clamped so there are always at least two points to define a direction.
        this.vertexCount = Mathf.Clamp(cnt, 2, 32767);
        float fVC = this.vertexCount;
        this.position = new Vector3[this.vertexCount];
        float[] oldW = this.width;
		this.width = new float[this.vertexCount];
        // Existing widths are resampled to the new count; when there are none, the start and end
        // widths are spread linearly.
        if (oldW == null || oldW.Length == 0) {
            this.SetWidth(this.startWidth, this.endWidth);
        }
        else {
            this.SetWidth(oldW);
        }
        // Each point i owns vertices 2i and 2i+1, the two sides of the ribbon, and the strip
        // indices simply count from 0 to 2n-1.
        this.mesh.vertices = new Vector3[this.vertexCount * 2];
        int[] triangles = new int[this.vertexCount * 2];
        Vector2[] uvs = new Vector2[this.vertexCount * 2];
        this.mesh.SetTriangleStrip(triangles, 0);
        Texture tex = null;
        if (this.renderer.sharedMaterial != null) {
            tex = this.renderer.sharedMaterial.mainTexture;
        }
        for (int i = 0; i < this.vertexCount; i++) {
            triangles[i * 2] = i * 2;
            triangles[i * 2 + 1] = i * 2 + 1;
            if (tex != null) {
                // UVs run from the D corners at the first point to the U corners at the last; with
                // 3 points, the middle one sits halfway between them.
                uvs[i * 2] = Vector2.Lerp(this.uvCoords.GetLD(tex), this.uvCoords.GetLU(tex), i / (fVC - 1));
                uvs[i * 2 + 1] = Vector2.Lerp(this.uvCoords.GetRD(tex), this.uvCoords.GetRU(tex), i / (fVC - 1));
            }
            else {
                uvs[i * 2] = Vector2.Lerp(this.uvCoords.GetLD(), this.uvCoords.GetLU(), i / (fVC - 1));
                uvs[i * 2 + 1] = Vector2.Lerp(this.uvCoords.GetRD(), this.uvCoords.GetRU(), i / (fVC - 1));
            }
        }
        this.mesh.SetTriangleStrip(triangles, 0);
        this.dataChanged = true;
        this.mesh.uv = uvs;
        this.mesh.RecalculateNormals();
    }

    public virtual void  SetPosition (int index, Vector3 pos)
    {
        if (index < 0 || index >= this.vertexCount) {
            return;
        }
        // In world space, the point is made relative to this transform and rotated by minus its z
        // angle, which turns it into local coordinates for a rotation about z.
        if (this.useWorldSpace) {
            this.rad = -Mathf.Deg2Rad * this.transform.eulerAngles.z;
            this.c = Mathf.Cos(this.rad);
            this.s = Mathf.Sin(this.rad);
            pos -= this.transform.position;
            float newX = pos.x * this.c - pos.y * this.s;
            float newY = pos.x * this.s + pos.y * this.c;
            pos.x = newX;
            pos.y = newY;
        }
        this.position[index] = pos;
        this.dataChanged = true;
    }

    public virtual void  SetPosition_Prepare ()
    {
        // Computes the rotation once so a batch of SetPosition_WithoutGoniometry calls can share
        // it; call it again after the transform rotates.
        this.rad = -Mathf.Deg2Rad * this.transform.eulerAngles.z;
        this.c = Mathf.Cos(this.rad);
        this.s = Mathf.Sin(this.rad);
        this.dataChanged = true;
    }

    public virtual void  SetPosition_WithoutGoniometry (int index, Vector3 pos)
    {
        // Has no index check, and uses whatever sine and cosine the last SetPosition or
        // SetPosition_Prepare left behind.
        if (this.useWorldSpace) {
            pos -= this.transform.position;
            float newX = pos.x * this.c - pos.y * this.s;
            float newY = pos.x * this.s + pos.y * this.c;
            pos.x = newX;
            pos.y = newY;
        }
        this.position[index] = pos;
        this.dataChanged = true;
    }

    public virtual void  OnWillRenderObject ()
    {
        this.UpdateMesh();
    }

    public virtual void  UpdateMesh ()
    {
        if (!this.dataChanged) {
            return;
        }
        Vector3[] curVertices = this.mesh.vertices;
        Vector3 perpNormal = Vector3.zero;
        // Each side offset is the 2D perpendicular of the local direction, halved so that width is
        // the full ribbon width. Points (0,0) and (1,0) give (0,0.5), so a width of 1 spans y from
        // -0.5 to 0.5.
        perpNormal.x = this.position[0].y - this.position[1].y;
        perpNormal.y = this.position[1].x - this.position[0].x;
        perpNormal.Normalize();
        perpNormal /= 2;
        curVertices[0] = this.position[0] - perpNormal * this.width[0];
        curVertices[1] = this.position[0] + perpNormal * this.width[0];
        int i;
        // Interior points use the direction between their two neighbours, which smooths the ribbon
        // at corners.
        for (i = this.vertexCount - 2; i >= 1; i--) {
            perpNormal.x = this.position[i - 1].y - this.position[i + 1].y;
            perpNormal.y = this.position[i + 1].x - this.position[i - 1].x;
            perpNormal.Normalize();
            perpNormal /= 2;
            curVertices[i << 1] = this.position[i] - perpNormal * this.width[i];
            curVertices[(i << 1) + 1] = this.position[i] + perpNormal * this.width[i];
        }
        // This perpendicular points the opposite way to the others, so the plus and minus offsets
        // are swapped to keep each side on the same edge.
        perpNormal.x = this.position[this.vertexCount - 1].y - this.position[this.vertexCount - 2].y;
        perpNormal.y = this.position[this.vertexCount - 2].x - this.position[this.vertexCount - 1].x;
        perpNormal.Normalize();
        perpNormal /= 2;
        curVertices[(this.vertexCount << 1) - 1] = this.position[this.vertexCount - 1] - perpNormal * this.width[this.vertexCount - 1];
        curVertices[(this.vertexCount << 1) - 2] = this.position[this.vertexCount - 1] + perpNormal * this.width[this.vertexCount - 1];
        // A zero zPos keeps the z values of the given positions.
        if (this.zPos != 0) {
			for (int j = 0; j < curVertices.Length; j++) {
                curVertices[j].z = this.zPos;
            }
        }
        this.mesh.vertices = curVertices;
        this.RecalculateBounds();
        this.dataChanged = false;
    }

    public virtual void  RecalculateBounds ()
    {
        this.mesh.RecalculateBounds();
    }

}
