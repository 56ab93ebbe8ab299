using UnityEngine;

[AddComponentMenu("Hero/CaptainTails")]
[RequireComponent(typeof(HeroMovement))]				//just to be sure the hero movement script exists

[System.Serializable]
public class CaptainTails : MonoBehaviour {				//all effects for the player (orange hero) character (good guy) are made with line renderers
	[DoNotSerialize] public float[] tailPointsDistance = new float[]{0.15f, 0.13f, 0.14f};		// distance of the tail piece point from the other
	[DoNotSerialize] public float[] waveAmplitude = new float[]{0.4f, 0.6f, 0.5f};						//how deep the tail goes to each side when the wave goes through it
	[DoNotSerialize] public Vector2[] tailOffset = new Vector2[]{new Vector2(0.085f,0.1f), new Vector2(0, 0.2f), new Vector2(-0.085f,0.1f)};		//offset of the tail from the captain's core
	[DoNotSerialize] public float[] tailBaseWidth = new float[]{0.22f, 0.25f, 0.2f};						//width of the tail at its root
	
	//each tail's compund line renderer has NUM_MULTIPLIERS_PER_TAIL line renderers with the lenghts of betweein the multipliers
	//this array lowers the width of the tail from the root to the end - LINES PER TAIL DEPEND ON THIS ARRAYS WIDTH
	//you can edit the figures, but not the array size - every tail piece should have the same number of points (NUM_MULTIPLIERS_PER_TAIL=10)
	[DoNotSerialize] public float[,] tailWidthMultiplier;		
	
	[DoNotSerialize] public int numPoints = 8;			//how many points does the tail have
	[DoNotSerialize] public float[] waveSpeed = new float[]{31f, 35f, 39f};				//how fast the wave goes through the tail
	[DoNotSerialize] public float[] wavePhaseShift = new float[]{1.25f, 0.6f, 0.95f};		//linear function of how deep the tail goes to each side (left-right), where x = distance from the root
	[DoNotSerialize] public Material[] materials = new Material[3];						//let you to set materials for each tail
	
	private CustomLineRenderer[] lineRenderer; //updates line renderers
	private float[] wavePhase;	//each tail has its own wave phase

	private float maxSpeedSq;  // = hero max speed squared
	private HeroMovement heroMovement;

	private int numTails; //how many tails do we have	
	
	private Vector2[,] tailPointPos; //[paartnerTail,pieceOfTail] is that piece's position

	private Transform myTransform;

	//each piece is made as a compound line render with X children line renderers. This is the X
	//this is just to set the width of the tail = not only the width when it's stretched, but when it's next to each other - it looks better
	private int NUM_MULTIPLIERS_PER_TAIL = 10;
	
	public CaptainTails() {
		// Tail count comes from tailPointsDistance; every per-tail array needs at least this many
		// entries.
		numTails = tailPointsDistance.Length;
	}
	
	public virtual void Start () {
		// Second dimension must match NUM_MULTIPLIERS_PER_TAIL because SetWidths reads every
		// entry.
		tailWidthMultiplier = new float[numTails, NUM_MULTIPLIERS_PER_TAIL];
		//captain's tail
		tailWidthMultiplier[0, 0] = 1;
		tailWidthMultiplier[0, 1] = .9f;
		tailWidthMultiplier[0, 2] = .72f;
		tailWidthMultiplier[0, 3] = .58f;
		tailWidthMultiplier[0, 4] = .4f;
		tailWidthMultiplier[0, 5] = .3f;
		// Values 6 and 7 widen again to 1 before the taper ends.
		tailWidthMultiplier[0, 6] = 1;
		tailWidthMultiplier[0, 7] = 1;
		tailWidthMultiplier[0, 8] = .25f;
		tailWidthMultiplier[0, 9] = 0;
	
		//lewis' tail
		tailWidthMultiplier[1, 0] = 1;
		tailWidthMultiplier[1, 1] = .9f;
		tailWidthMultiplier[1, 2] = .9f;
		tailWidthMultiplier[1, 3] = .8f;
		tailWidthMultiplier[1, 4] = .7f;
		tailWidthMultiplier[1, 5] = .6f;
		tailWidthMultiplier[1, 6] = .5f;
		tailWidthMultiplier[1, 7] = .4f;
		tailWidthMultiplier[1, 8] = .3f;
		tailWidthMultiplier[1, 9] = 0;

		//yiba tail
		tailWidthMultiplier[2, 0] = 1;
		tailWidthMultiplier[2, 1] = .9f;
		tailWidthMultiplier[2, 2] = .9f;
		tailWidthMultiplier[2, 3] = .8f;
		tailWidthMultiplier[2, 4] = .7f;
		tailWidthMultiplier[2, 5] = .6f;
		tailWidthMultiplier[2, 6] = .5f;
		tailWidthMultiplier[2, 7] = .4f;
		tailWidthMultiplier[2, 8] = .3f;
		tailWidthMultiplier[2, 9] = 0;
		
		Init();
		SetWidths();
	}
	
	//for each tail, set its parameters (colour, width...)
	public virtual void Init () {
		myTransform = transform;
	
		lineRenderer = new CustomLineRenderer[numTails];
		// One extra point past the drawn ones is kept for the direction of the last segment.
		tailPointPos = new Vector2[numTails, numPoints+1];
		wavePhase = new float[numTails];
		
		for(int tailIndex=0; tailIndex<numTails; tailIndex++) {
			GameObject go = new GameObject("cTail");
			go.transform.parent = myTransform;
			go.transform.localPosition = Vector3.zero;
			lineRenderer[tailIndex] = go.AddComponent(typeof(CustomLineRenderer)) as CustomLineRenderer;
			lineRenderer[tailIndex].SetVertexCount(numPoints);
			lineRenderer[tailIndex].useWorldSpace = true;
			go.renderer.sharedMaterial = materials[tailIndex];
			
			for(int pointIndex=0;pointIndex<numPoints+1;pointIndex++) {
				tailPointPos[tailIndex, pointIndex] = myTransform.position - myTransform.up*(pointIndex*tailPointsDistance[tailIndex]);	//create a straight tail (start position)
			}
			
			// Random start so tails do not wave in sync.
			wavePhase[tailIndex] = Random.Range(0, Mathf.PI)+wavePhaseShift[tailIndex]*numPoints*5;
		}
		
		heroMovement = this.GetComponent(typeof(HeroMovement)) as HeroMovement;
		maxSpeedSq = heroMovement.maxSpeedSq;
	}
	
	public virtual void Update () {
		// Covers Update running before Start has set things up.
		if(tailPointPos == null) 
			Start();
		
		// Wobble factor, up to 1.3 at max speed.
		float koef = Mathf.Sqrt(heroMovement.GetActualSpeedSq()/maxSpeedSq)*1.3f; //how much it wobles is dependent on hero speed
		
		Vector3 upUnscaled = myTransform.up; //Vector3 with magnitude=1
		
		Vector2 lerpV = Vector2.zero; //I need a buffer variable where the waves (function of the phase) are computed (pieceOfTail.up*pointPos)
		
		float floatNumPoints = numPoints; //count it only once

		for(int tailIndex=0; tailIndex<numTails; tailIndex++) {
			// A minimum rate of 0.1 keeps the tails waving at rest.
			wavePhase[tailIndex] += waveSpeed[tailIndex]*Time.deltaTime*(4*koef + .1f); //this has to happen before every frame
			
			Vector3 pos = myTransform.position - myTransform.right*tailOffset[tailIndex].x-upUnscaled*tailOffset[tailIndex].y; //position of the tail
			
			tailPointPos[tailIndex, 0] = pos;
			lineRenderer[tailIndex].SetPosition_Prepare();
			lineRenderer[tailIndex].SetPosition_WithoutGoniometry(0, tailPointPos[tailIndex, 0]);
			int pointIndex;
			for(pointIndex=1;pointIndex<numPoints;pointIndex++) {
				// Perpendicular to the chord through the neighbours, so the wave swings sideways
				// to the local tail direction.
				lerpV.x = tailPointPos[tailIndex, pointIndex-1].y - tailPointPos[tailIndex, pointIndex+1].y; //x = y2-y1
				lerpV.y = tailPointPos[tailIndex, pointIndex+1].x - tailPointPos[tailIndex, pointIndex-1].x; //y = x2-x1	-- rotation 90°
				lerpV.Normalize();
				
				pos = pos - upUnscaled*tailPointsDistance[tailIndex];
				// Rope follow: each point is pulled to at most one segment length from the
				// previous one.
				tailPointPos[tailIndex, pointIndex] = tailPointPos[tailIndex, pointIndex-1] + Vector2.ClampMagnitude(tailPointPos[tailIndex, pointIndex] - tailPointPos[tailIndex, pointIndex-1], tailPointsDistance[tailIndex]);
				// Amplitude grows from 0 at the root to full at the tip; the phase lags per point
				// so the wave travels down.
				lineRenderer[tailIndex].SetPosition_WithoutGoniometry(pointIndex, tailPointPos[tailIndex, pointIndex] + (lerpV*(pointIndex/floatNumPoints)*MyMath.Sin(wavePhase[tailIndex]-wavePhaseShift[tailIndex]*pointIndex)*waveAmplitude[tailIndex]));
			}
			pos = pos - upUnscaled*tailPointsDistance[tailIndex]; //basically those last two pieces are put into a line, it looks better and I don't have to have a goniometry on the 0 (initial) index - faster
			// The hidden last point sits exactly one segment from the last drawn point, along its
			// old direction.
			tailPointPos[tailIndex, pointIndex] = tailPointPos[tailIndex, numPoints-1] + (Vector2)(Vector3.Normalize(tailPointPos[tailIndex, numPoints] - tailPointPos[tailIndex, numPoints-1])*tailPointsDistance[tailIndex]);		//it's same, just without goniometry
		}
	}
	
	//sets all widths based on the properties in editor
	public virtual void SetWidths() {
		for(int tailIndex=0; tailIndex<numTails; tailIndex++) {
			float[] widths = new float[NUM_MULTIPLIERS_PER_TAIL];
			for(int pointIndex = 0; pointIndex<widths.Length; pointIndex++) {
				widths[pointIndex] = tailBaseWidth[tailIndex]*tailWidthMultiplier[tailIndex, pointIndex];
			}
			lineRenderer[tailIndex].SetWidth(widths);
		}
	}
}
