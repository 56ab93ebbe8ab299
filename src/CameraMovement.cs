using UnityEngine;


[AddComponentMenu("Hero/Camera movement")]
[System.Serializable]
public class CameraMovement : MonoBehaviour
{
    [DoNotSerialize]
    public float minCamAltitude;
    [DoNotSerialize]
    public float maxCamAltitude;
    [DoNotSerialize]
    public float camPosLerpKoef;
    [DoNotSerialize]
    public Transform target;
    [DoNotSerialize]
    [HideInInspector]
    public CameraTargetMovement targetScript;
    [System.NonSerialized]
    private static float targetCamHeightKoef;
    [System.NonSerialized]
    private static float rezoomTargetCamHeight;
    [System.NonSerialized]
    private static float rezoomDuration;
    [System.NonSerialized]
    private static float rezoomStartCamHeight;
    [System.NonSerialized]
    private static float rezoomStartTime;
    [System.NonSerialized]
    public static float vibrationsIntensity;
    [System.NonSerialized]
    public static float vibrationsIntensityDecreasePerSecond;
    [System.NonSerialized]
    public static float vibrationsDuration;
    private Vector3 targetPos;
    private BoxCollider doubleScreenTrigger;
    private float screenRatio;
    private Camera myCamera;
    private float nextUpdateTime;
    private float normalOrthoSize;
    private float nearestDistSq;
    private GameObject nearestFP;
    private float focusDist;
    private float zoomDist;
    private Focuspoint fpScript;
    private float distSq;
    private float dist;
    private float dragStr;
    private float distKoef;

    public CameraMovement()
    {
        minCamAltitude = 9.0F;
        maxCamAltitude = 15.0F;
        camPosLerpKoef = 0.04F;
        screenRatio = 1.7777778F;
        normalOrthoSize = minCamAltitude;
        nearestDistSq = Mathf.Infinity;
    }

    public virtual void Start()
    {
        myCamera = camera;
        // Integer division: 1920/1080 gives 1, not 1.78.
        screenRatio = Screen.width/Screen.height;
        targetScript = (CameraTargetMovement) target.GetComponent(typeof(CameraTargetMovement));
        // After loading a save the fade runs from OnDeserialized instead.
        if (LevelSerializer.IsDeserializing)
            return;
        if (CameraFade.mInstance == null)
            CameraFade.StartAlphaFade(Color.black, true, 6);
    }

    public virtual void OnDeserialized()
    {
        if (enabled && CameraFade.mInstance == null)
            CameraFade.StartAlphaFade(Color.black, true, 6);
    }

    //this is being called automatically each frame
    public virtual void Update()
    {
        // Base zoom grows with hero speed: from 9 when standing to 15 at full speed.
        normalOrthoSize = minCamAltitude + (maxCamAltitude - minCamAltitude) * targetScript.playerSpeedPerc;

        if(GlobalUpdater.CameraFixed()) {
            
            if(Time.time >= nextUpdateTime) {
                LookForFocuspoints(true);
                nextUpdateTime = Time.time+0.25f;	//for optimization, this update of focuspoints is done just from time to time
            }
            else
                LookForFocuspoints(false);
        }
        else {	//when the camera is moving on a defined path (on level start)
            // Ease-in-out from the start to the target height: the sine goes from -1 to 1,
            // remapped to 0 to 1 over rezoomDuration.
            if(rezoomDuration > 0 && rezoomStartTime+rezoomDuration > Time.time)
                targetCamHeightKoef = Mathf.Lerp(rezoomStartCamHeight, rezoomTargetCamHeight, MyMath.Sin((Mathf.PI*(Time.time-rezoomStartTime)/rezoomDuration)-(Mathf.PI*.5f))/2 + .5f);
            else
                targetCamHeightKoef = rezoomTargetCamHeight;
            
            targetPos = target.position;
        }
    }

    //this is being called automatically each physics step
    public virtual void FixedUpdate()
    {
        //lerp the camera's orthografic size
        myCamera.orthographicSize = Mathf.Lerp(myCamera.orthographicSize, normalOrthoSize*(1+targetCamHeightKoef), 0.033F);
        
        // Half the orthographic size; this box limits how far targetPos may sit from the player.
        float camHeightConst = myCamera.orthographicSize/2;
        float camWidthConst = camHeightConst*myCamera.aspect;
        
        //move the camera so the targetPos is inside or on its bounds (this is lerped on the following lines)
        Vector3 playerPos = target.position;
        if(targetPos.x > playerPos.x+camWidthConst || targetPos.x < playerPos.x-camWidthConst || targetPos.y > playerPos.y+camHeightConst || targetPos.y < playerPos.y-camHeightConst){
            targetPos.x = Mathf.Clamp(targetPos.x, playerPos.x-camWidthConst, playerPos.x+camWidthConst);
            targetPos.y = Mathf.Clamp(targetPos.y, playerPos.y-camHeightConst, playerPos.y+camHeightConst);
        }
        
        //lerp the camera towards targetPos
        transform.position = Vector3.Lerp(transform.position, targetPos, camPosLerpKoef);
        
        //handle vibrations
        if(vibrationsDuration > 0) {
            // Shake offset: intensity 100 moves the camera up to 0.5 units.
            transform.position = transform.position + (Vector3)(Random.insideUnitCircle*vibrationsIntensity/200);
            vibrationsDuration -= Time.deltaTime;
            vibrationsIntensity -= vibrationsIntensityDecreasePerSecond*Time.deltaTime;
        }
        
        //keep the camera at the minimal altitude
        Vector3 camPos = transform.position;
        // z is fixed every step, so the lerp and shake only move the camera in x and y.
        camPos.z = -minCamAltitude;
        transform.position = camPos;
        
        //create the double screen trigger (for activating the behind the double screen followers)
        if(doubleScreenTrigger == null) {
            // Created lazily; a kinematic Rigidbody is added so trigger events reach this object.
            doubleScreenTrigger = (BoxCollider) gameObject.AddComponent(typeof(BoxCollider));
            doubleScreenTrigger.isTrigger = true;
            Vector3 boxSize = doubleScreenTrigger.size;
            boxSize.z = 5;
            doubleScreenTrigger.size = boxSize;
            Rigidbody addedBody = (Rigidbody) gameObject.AddComponent(typeof(Rigidbody));
            addedBody.useGravity = false;
            addedBody.isKinematic = true;
        }
        
        //change double screen trigger size based on camera zoom
        float newPosZ = -transform.position.z;
        Vector3 center = doubleScreenTrigger.center;
        // Centre depth equals the camera distance, putting the box on the play plane.
        center.z = newPosZ;
        doubleScreenTrigger.center = center;
        
        // Twice the visible width and height, since orthographicSize is half the view height.
        float widht = myCamera.orthographicSize*4f*Screen.width/Screen.height;
        Vector3 size = doubleScreenTrigger.size;
        size.x = widht;
        doubleScreenTrigger.size = size;
        
        float height = myCamera.orthographicSize*4f;
        Vector3 size2 = doubleScreenTrigger.size;
        size2.y = height;
        doubleScreenTrigger.size = size2;
    }

    //look if there's some focuspoint near, so save it to nearestFP
    public virtual void LookForFocuspoints(bool completeUpdate)
    {
        // A full update runs every 0.25 s; other frames reuse nearestFP and only recompute
        // targetPos.
        if(completeUpdate) {
            nearestFP = null;
            nearestDistSq = Mathf.Infinity;
            targetCamHeightKoef = 0;
            
            foreach(Focuspoint newFP in GlobalUpdater.allFocuspoints) {
                // Radii are percentages of maxCamAltitude: dragRadius 50 gives 7.5 units.
                focusDist = newFP.dragRadius*maxCamAltitude/100f;
                
                // A cheap box test comes before the distance check.
                if(Mathf.Abs(target.position.x-newFP.transform.position.x) < focusDist && Mathf.Abs(target.position.y-newFP.transform.position.y) < focusDist) { //only if on the right x && y distance
                    distSq = Vector3.SqrMagnitude(target.position-newFP.transform.position); //we're not going to need the distance itself (using squared static method of Vector3 = Vector3.SqrMagnitude are better (we save 1 SquareRoot)
                    if(distSq < focusDist*focusDist && distSq < nearestDistSq) { //if(distSq < focusDist) wolud be enough, but this way we get the nearest one
                        nearestDistSq = distSq; //also for that, we obviously need the squared distance (of the nearest focuspoint)
                        nearestFP = newFP.gameObject;
                    }
                }
                
                zoomDist = newFP.zoomRadius*maxCamAltitude/100f;
                if(newFP.bonusCamHeight != 0 && Mathf.Abs(target.position.x-newFP.transform.position.x) < zoomDist && Mathf.Abs(target.position.y-newFP.transform.position.y) < zoomDist) { //only if on the right x && y distance
                    dist = Vector3.Magnitude(target.position-newFP.transform.position);
                    
                    if(dist < zoomDist) {
                        float zoomStr = newFP.zoomStrength/100f;
                        // distKoef is 1 within zoomStrength*zoomDist of the point and 0 at
                        // zoomDist; zoomStrength 100 divides by zero.
                        distKoef = 1-((dist-zoomStr*zoomDist)/(zoomDist-zoomDist*zoomStr)); //same as the focuspoint dist to position koef
                        
                        // A negative bonus wins only while nothing has raised the height;
                        // otherwise the largest zoom-out wins.
                        if(targetCamHeightKoef <= 0 && newFP.bonusCamHeight < 0) //fast update for negative camHeights
                            targetCamHeightKoef = Mathf.Lerp(0, newFP.bonusCamHeight/100f, distKoef);
                        else
                            targetCamHeightKoef = Mathf.Max(targetCamHeightKoef, Mathf.Lerp(0, newFP.bonusCamHeight/100f, distKoef)); //slow update when focusing on zoom focopoint after focsuing on other zoom focuspoint
                    }
                }
            }
            
            // Linear focuspoints only compete on distance; they have no zoom.
            foreach(Focuspoint_Linear newFP in GlobalUpdater.allLinearFocuspoints) {
                distSq = newFP.DistFromTarget(target);
                distSq *= distSq;
                if(distSq < nearestDistSq) {
                    nearestDistSq = distSq;
                    nearestFP = newFP.gameObject;
                }
            }
        }
        
        //if we have a near focuspoint, change the targetPos based on the distance (uses fp.dragStrengthPercentage)
        if(nearestFP) {
            fpScript = (Focuspoint) nearestFP.GetComponent(typeof(Focuspoint));
            
            if(fpScript) { //if it's a normal focuspoint
                dragStr = fpScript.dragStrength/100f;
                focusDist = fpScript.dragRadius*maxCamAltitude/100f;
                // Unclamped: inside dragStr*focusDist distKoef goes above 1 and Lerp clamps it,
                // pinning the target to the focuspoint.
                distKoef = 1-((Mathf.Sqrt(nearestDistSq)-dragStr*focusDist)/(focusDist-focusDist*dragStr)); //distKoef = 0 (targetPos = normal target position) on dragRadius*dragStrength; distKoef = 100 (targetPos = focuspoint position) on fp position
                targetPos = Vector3.Lerp(target.position, nearestFP.transform.position, distKoef);
            }
            else {
                Focuspoint_Linear fpLinear = (Focuspoint_Linear) nearestFP.GetComponent(typeof(Focuspoint_Linear)); //if it's a focuspoint Linear
                if(fpLinear) {
                    dragStr = fpLinear.dragStrength/100f;
                    focusDist = fpLinear.GetSizeX();
                    dist = Mathf.Sqrt(nearestDistSq);
                    distKoef = Mathf.Min(1-((dist-dragStr*focusDist)/(focusDist-focusDist*dragStr)), 1); //distKoef = 0 (targetPos = normal target position) on dragRadius*dragStrength; distKoef = 100 (targetPos = focuspoint position) on fp position
                    distKoef *= fpLinear.GetStrengthVertical(target);
                    // Pulls the target along the focuspoint's right axis by the distance, scaled
                    // by vertical strength.
                    targetPos = Vector3.Lerp(target.position, target.position+nearestFP.transform.right*dist, distKoef);
                }
            }
        }
        else {
            targetPos = target.position;
        }
    }

    //called from other scripts, for making bonus camera zoom
    public static void SetBonusCamHeight(float bch, float dur)
    {
        rezoomTargetCamHeight = bch;
        rezoomDuration = dur;
        rezoomStartCamHeight = targetCamHeightKoef;
        rezoomStartTime = Time.time;
    }

    public static void RockImpactNearby(Transform rock, float impactStrength)
    {
        impactStrength = Mathf.Clamp(impactStrength, 0, 1);
        // Only x and y count; cameras are offset in z.
        float distSq = new Vector2(rock.position.x-Camera.main.transform.position.x, rock.position.y-Camera.main.transform.position.y).sqrMagnitude;
        // Radius of twice the orthographic size, the full view height.
        float maxCamRadSq = Camera.main.orthographicSize * Camera.main.orthographicSize *4;
        if(distSq < maxCamRadSq && rock.rigidbody != null) {
            // Rocks of mass 300 or more give full strength; lighter ones scale linearly.
            float intensity = impactStrength * ((1-(distSq/maxCamRadSq))*Mathf.Min(1, rock.rigidbody.mass/300))*100;
            Vibrate(intensity, intensity/100*2, true);
        }
    }

    public static void Vibrate(Vector3 pos, float maxIntensity)
    {
        float distSq = new Vector2(pos.x-Camera.main.transform.position.x, pos.y-Camera.main.transform.position.y).sqrMagnitude;
        float maxCamRadSq = Camera.main.orthographicSize * Camera.main.orthographicSize *4;
        if(distSq < maxCamRadSq) {
            float intensity = maxIntensity * (1-(distSq/maxCamRadSq));
            Vibrate(intensity, intensity/100*2, true);
        }
    }

    //intensity = in % of camera width
    //duration = in seconds
    //bool decreaseOverTime = does it lerp the vibration intensity over time?
    public static void Vibrate(float intensity, float duration, bool decreaseOverTime)
    {
        // A shorter shake never overrides a longer one still running.
        if(duration > vibrationsDuration) {
            // The decrease rate stays positive after the last fading shake, so shakes added
            // afterwards are stacked on the leftover intensity.
            if(vibrationsIntensityDecreasePerSecond > 0) //if you're adding a vibration before the first vibration ends, the value increases, so the vibration seems to be stronger
                vibrationsIntensity = intensity * (1+vibrationsIntensity/100);
            else
                vibrationsIntensity = intensity;
            
            vibrationsDuration = duration;
            if(decreaseOverTime)
                vibrationsIntensityDecreasePerSecond = vibrationsIntensity/vibrationsDuration;
            else
                vibrationsIntensityDecreasePerSecond = 0;
        }
    }

    //this is being called automatically when a collider enters the double screen trigger
    public virtual void OnTriggerEnter(Collider col)
    {
        FollowerDeactivator fd = col.GetComponent(typeof(FollowerDeactivator)) as FollowerDeactivator;
        if(fd != null)
            fd.DoubleScreenActivate();
    }

    public virtual void OnTriggerExit(Collider col)
    {
        FollowerDeactivator fd = col.GetComponent(typeof(FollowerDeactivator)) as FollowerDeactivator;
        if(fd != null)
            fd.DoubleScreenDeactivate();
    }
}
