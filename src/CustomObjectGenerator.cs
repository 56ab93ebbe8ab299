/*
 * Spawns random prefabs from the objects array inside a circle or square around this transform at
 * a steady rate, which can be scaled by the shape's area. Update accumulates a fractional count of
 * objects owed and calls GenerateObject once for each whole object. The generator's GameObject is
 * destroyed once it has produced numObjectsToGenerate objects or has lived for duration seconds.
 */
using UnityEngine;

public enum GeneratorShape
{
    circle,
    rectangle
}

[ System.Serializable]
[ UnityEngine.AddComponentMenu("Hero/Custom object generator")]
public class CustomObjectGenerator : MonoBehaviour
{
    [DoNotSerialize]
    public Color particlesColor;

    [DoNotSerialize]
    public bool changeObjectColor;

    [DoNotSerialize]
    public float objectsPerSecond;

    [DoNotSerialize]
    public bool perSurfaceUnit;

    [DoNotSerialize]
    public float generatorSize;

    [DoNotSerialize]
    public GeneratorShape shape;

    [DoNotSerialize]
    public GameObject[] objects;

    [DoNotSerialize]
    public float duration;
    /// A total number of objects to generate. 0 / less or negative value means infinite.
    [DoNotSerialize]
    public float numObjectsToGenerate;

    [DoNotSerialize]
    public bool updateAtAnyCost;

    [SerializeThis]
    private float lifetime;

    [SerializeThis]
    private int numObjectsAlreadyGenerated;

    [SerializeThis]
    private float numObjectsToGenerateNow;

    private float surface;

    public CustomObjectGenerator () {
        this.particlesColor = new Color(1, 1, 1, 1);
        this.changeObjectColor = true;
        this.objectsPerSecond = 1;
        this.generatorSize = 1;
        this.shape = GeneratorShape.circle;
        this.surface = 1;
    }

    /// <summary>
    /// Area of a circle with diameter generatorSize, or of a square with side generatorSize.
    /// </summary>
    public virtual void  Awake ()
    {
        if (this.shape == GeneratorShape.circle) {
            this.surface = Mathf.PI * (this.generatorSize * this.generatorSize) / 4;
        }
        else if (this.shape == GeneratorShape.rectangle) {
            this.surface = this.generatorSize * this.generatorSize;
        }
    }

    public virtual void  Update ()
    {
        if (Camera.main == null) {
            return;
        }
        Vector3 viewCoord = Camera.main.WorldToViewportPoint(this.transform.position);
        // Unless updateAtAnyCost is set, nothing happens while the generator lies more than 20% of
        // the view outside the main camera, so lifetime and spawning both pause there.
        if (!this.updateAtAnyCost && (viewCoord.x < -0.2f || viewCoord.x > 1.2f || viewCoord.y < -0.2f || viewCoord.y > 1.2f)) {
            return;
        }
        this.lifetime += Time.deltaTime;
        if (this.perSurfaceUnit) {
            // Per surface unit, a circle of size 2 has an area of pi, so 1 object per second
            // yields about 3.14 per second.
            this.numObjectsToGenerateNow += Time.deltaTime * this.objectsPerSecond * this.surface;
        }
        else {
            this.numObjectsToGenerateNow += Time.deltaTime * this.objectsPerSecond;
        }
        // The test is strictly above 1, so a remainder of up to one object carries over to later
        // frames.
        while (this.numObjectsToGenerateNow > 1) {
            this.numObjectsToGenerateNow--;
            if (this.objects.Length > 0) {
                this.GenerateObject(Random.Range(0, this.objects.Length));
            }
            // Counts toward the limit even when objects is empty and nothing was spawned.
            this.numObjectsAlreadyGenerated++;
            if (this.numObjectsToGenerate > 0 && this.numObjectsAlreadyGenerated >= this.numObjectsToGenerate) {
                Destroy(this.gameObject);
                return;
            }
        }
        if (this.duration > 0 && this.lifetime >= this.duration) {
            Destroy(this.gameObject);
        }
    }

    public virtual void  GenerateObject (int id)
    {
        Vector3 position = default(Vector3);
        if (this.shape == GeneratorShape.circle) {
            // The circle's radius is half of generatorSize; the square has side generatorSize and
            // is aligned to the world axes, ignoring the rotation.
            position = this.transform.position + (Vector3) Random.insideUnitCircle * this.generatorSize / 2;
        }
        else if (this.shape == GeneratorShape.rectangle) {
            position = this.transform.position + new Vector3(Random.Range(-0.5f, 0.5f), Random.Range(-0.5f, 0.5f), 0) * this.generatorSize;
        }
        GameObject newObj = (GameObject) Instantiate(this.objects[id], position, this.transform.rotation);
        if (this.changeObjectColor && newObj.renderer != null) {
            // Accessing material gives the new object its own material copy, so the tint does not
            // change the prefab's shared material.
            newObj.renderer.material.color = this.particlesColor;
        }
        BasicParticle partComp = (BasicParticle) newObj.GetComponent(typeof(BasicParticle));
        if (partComp != null) {
            partComp.SetUpdateAtAnyCost(this.updateAtAnyCost);
        }
    }

    public virtual void  SetColor (Color col)
    {
        this.particlesColor = col;
    }

}
