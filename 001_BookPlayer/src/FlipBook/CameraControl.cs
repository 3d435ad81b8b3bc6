/*
 * Drives the book camera: setting cameraView starts a tweened orbit of cameraWrapper between a
 * top-down and a front position, and Update adds a small tilt of rotator from the accelerometer
 * and from a one-finger drag. While a move runs, cameraMoving is above zero. Update then zeroes
 * the tilt input and only smooths cameraTransform toward targetPosition and targetRotation, which
 * the tween keeps equal to the live transform. MoveCamera also sets accelerationValue and
 * accTargetAngle, which scale how far tilt and drag can turn the camera, so once they settle the
 * Top view has no tilt and the Front view has the full range.
 */
using BookPlayer;
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace FlipBook {
public class CameraControl : MonoBehaviour {

    public bool accelerometerEnabled = true;
    public bool moveByHandEnabled = true;
    
    public Cover cover;    
    public Transform cameraWrapper;
    public Transform cameraTransform;
    public Transform rotator;

    public Camera rayCamera;

    private const float kAccelerometerMinStep = 0.02f;
    private const float kAccelerometerNoiseAttenuation = 3.0f;

    [System.NonSerialized] public Vector3 targetPosition = Vector3.zero;
    [System.NonSerialized] public Vector3 internalPosition = Vector3.zero;

    [System.NonSerialized] public Quaternion targetRotation = Quaternion.identity;
    [System.NonSerialized] public Quaternion internalRotation = Quaternion.identity;

    /// <summary>
    /// Hand dragging may start or continue only while this is zero or below.
    /// </summary>
    [System.NonSerialized]
    public int freezeMoveByHand;

    /// <summary>
    /// Counts camera moves still running: MoveCamera adds one, and each completed tween removes one
    /// without going below zero.
    /// </summary>
    [System.NonSerialized] 
    public int cameraMoving;

    /// <summary>
    /// accCurAngle eases toward accTargetAngle; together with accelerationValue it scales both the
    /// tilt and the drag offset.
    /// </summary>
    float accCurAngle;
    float accTargetAngle;
    float accelerationValue;


    Vector3 lookAt = new Vector3(0,2,-3.31f);
    Vector3 cameraRotaion = new Vector3(0,0,0);
    Vector3 cameraTargetRotation = Vector3.zero;

    Vector3 targetAcc = Vector3.zero;
    Vector3 currentAcc = Vector3.zero;

    CameraView _cameraView;



    void Awake()
    {
        cameraView = CameraView.Top;
        rayCamera.transparencySortMode = TransparencySortMode.Orthographic;
    }

    /// <summary>
    /// The depth texture is turned on only when the player and its quality manager exist and soft
    /// particles are enabled.
    /// </summary>
    void Start() {
        // Enable Depth texture:
        if (BookPlayer.Player.instance != null && BookPlayer.Player.instance.qualityManager != null && BookPlayer.Player.instance.qualityManager.softParticlesEnabled) {
            rayCamera.depthTextureMode = DepthTextureMode.Depth;
        }
    }

    /// <summary>
    /// Setting the current view does nothing; a value other than Top or Front is only stored, with
    /// no move. The value is stored after MoveCamera because MoveCamera reads the old view.
    /// </summary>
    public CameraView cameraView {
        get { return _cameraView; }
        set {
            if (_cameraView == value) return;
            
            if (value == CameraView.Top) {
               
                // High above the book with tilt off (angle 0, strength 0).
                MoveCamera(new Vector3(0, 71.7f, -2.9f),
                    new Vector3(0, 1.7f, -2.9f), 0, 0f);
            }
            else if (value == CameraView.Front) {
                
                // Lower and in front, with a tilt angle of 20 and full strength, so accelerometer
                // and drag can turn the camera.
                MoveCamera(new Vector3(0, 35.4f, -69.2f ), 
                    new Vector3(0, 11.2f, -2.4f ), 20, 1);
            }
           
            _cameraView = value;
        }
    }

    /// <summary>
    /// Stops the tweens targeted at this component and clears the counter, so Update goes back to
    /// tilt and drag handling.
    /// </summary>
    void OnDisable() {
        Tween.Stop(this);
        cameraMoving = 0;
    }

    void Update()
    {

        if (cameraMoving>0)
        {
            if (targetPosition != internalPosition) {
                internalPosition = Vector3.Lerp(internalPosition, targetPosition, Mathf.Clamp01(Time.deltaTime * 10f));
                cameraTransform.position = internalPosition;
            }
            internalRotation = Quaternion.Lerp(internalRotation, targetRotation, Mathf.Clamp01(Time.deltaTime * 10f));
            cameraTransform.rotation = internalRotation;
        }

        // Sensor input is read only when no move is running; otherwise the target tilt is reset to
        // zero below.
        if (accelerometerEnabled && cameraMoving == 0)
        {
            for (int i = 0; i < Input.accelerationEventCount; i++)
            {
                AccelerationEvent evnt = Input.GetAccelerationEvent(i);
                // Device x and y are swapped and negated to match the camera's pitch and yaw axes.
                Vector3 acc = new Vector3( -evnt.acceleration.y, - evnt.acceleration.x , evnt.acceleration.z);
                targetAcc = Vector3.Lerp(targetAcc, acc, 0.076730795f);  // low pass filter
            }

            if (cameraView == CameraView.Initial)
            {
                targetAcc.x = Mathf.Clamp(targetAcc.x, -0.2f, 0.3f);
                targetAcc.y = Mathf.Clamp(targetAcc.y, -0.4f, 0.4f);
            }
        }
        else
        {
            targetAcc = Vector3.zero;
        }

        

        // The dead band skips easing once the x and y gap is under 0.01, so small filter jitter
        // does not move the camera.
        if (Mathf.Abs(targetAcc.x - currentAcc.x) + Mathf.Abs(targetAcc.y - currentAcc.y) >= 0.01f) {
            currentAcc = Vector3.Lerp(currentAcc, targetAcc, Mathf.Clamp01(Time.deltaTime * 5f));	       
        }

        // Unclamped easing at a rate of 2 per second: it moves a fraction deltaTime * 2 of the gap
        // each frame.
        accCurAngle += (accTargetAngle - accCurAngle) * Time.deltaTime * 2;


        Vector3 acceleration = currentAcc * accelerationValue;
        acceleration *= accCurAngle;
        acceleration.y *= 1.5f;


        // Worked Front example with accCurAngle 20 and strength 1: currentAcc.x 0.6 gives 12, and
        // 10 - 12 = -2 degrees of pitch. At rest the result is +10, which the clamp to [-13, 0]
        // below turns into 0.
        acceleration.x = -(acceleration.x - accCurAngle / 2);
        
        
            // Drag offset plus tilt, limited to pitch -15..11.5 and yaw -20..20; z is 0.
            Vector3 targetAngles = new Vector3(Mathf.Clamp(cameraTargetRotation.x * accelerationValue + Mathf.Clamp(acceleration.x, -13, 0), -15, 11.5f),
            Mathf.Clamp(cameraTargetRotation.y * accelerationValue + acceleration.y, -20, 20));
        

        // The drag offset decays about 3 per second back to zero. An active drag rewrites it later
        // in the same frame, so the decay only shows after release.
        cameraTargetRotation -=  cameraTargetRotation * Time.deltaTime * 3;
        
        
        {
            cameraRotaion = cameraRotaion + (targetAngles - cameraRotaion) * Mathf.Clamp01(Time.deltaTime * 25);
            rotator.localEulerAngles = cameraRotaion;

            Vector3 pos = rotator.localPosition;
            // The pivot follows a quarter of the book's x center.
            pos.x = cover.bookCenter.x / 4;
            rotator.localPosition = pos;
        }

        // Dragging works only in the Front view, with no move running and both input flags set.
        // Otherwise any drag is cancelled and its offset cleared.
        if (moveByHandEnabled && cameraMoving==0 && accelerometerEnabled && cameraView == CameraView.Front)
        {


            if (isRotDrag)
            {
                if (Input.GetMouseButtonUp(0) || !Input.GetMouseButton(0))
                {
                    isRotDrag = false;
                }
            }

            if (freezeMoveByHand <= 0)
            {
                

                
                if( Input.GetMouseButton(0) && isRotDrag)
                {
                    // The delta is in percent of screen width. On a 1000 pixel screen, a 40 pixel
                    // move gives 4, whose square, 16, passes the threshold of 10. After that,
                    // isRotDraging keeps the drag live even for smaller deltas.
                    Vector3 delta = (100 * (Input.mousePosition - rotDragPosition)) / Screen.width;

                    if (isRotDraging || delta.sqrMagnitude > 10)
                    {
                        // The offset is relative to the value at press time, with pitch limited to
                        // -20..25 and yaw to ±35.
                        cameraTargetRotation = pressCameraTargetRotation + new Vector3(Mathf.Clamp(-delta.y, -20, 25), Mathf.Clamp(delta.x, -35, 35));
                        isRotDraging = true;
                    }
                }
                else if (Input.GetMouseButtonDown(0) && EventSystem.current != null && EventSystem.current.IsActive())
                {
                    EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = Input.mousePosition }, raycastResult);
                    for (int i = 0; i < raycastResult.Count; i++)
                    {
                        // A touch on the HUD layer (the menu) leaves Update at once, and no drag
                        // starts. This is safe only because this drag block is the last work in
                        // Update.
                        if (raycastResult[i].gameObject.layer == (int)Constants.Layer.HUD)
                        {
                            return;
                        }
                    }
                    isRotDrag = true;
                    isRotDraging = false;
                    
                    rotDragPosition = Input.mousePosition;
                    pressCameraTargetRotation = cameraTargetRotation;
                }
            }
            
        }
        else if (isRotDrag)
        {
            isRotDrag = false;
            isRotDraging = false;
            cameraTargetRotation = Vector3.zero;
        }
    }

    /// <summary>
    /// Reused for each press's UI raycast.
    /// </summary>
    List<RaycastResult> raycastResult = new List<RaycastResult>();
    bool isRotDrag;
    bool isRotDraging;
    Vector3 rotDragPosition;
    Vector3 pressCameraTargetRotation;


    /// <summary>
    /// Moves cameraWrapper around the fixed pivot bookCenter in the YZ plane. It blends distance
    /// and the atan2 elevation angle separately, so the path is an arc, not a straight line. At f =
    /// 0 each value equals its start, and at f = 1 each equals its target.
    /// </summary>
    void MoveCamera(Vector3 targetPosition, Vector3 targetLookAt, float targetAccAngle, float targetAccelerationValue) {
          
        var bookCenter = new Vector3(0f, 3.75f, -1.7f);
        
        float currentDistance = Vector3.Distance(cameraWrapper.position, bookCenter);
        float targetDistance = Vector3.Distance(targetPosition, bookCenter);

        float currentAngle = Mathf.Atan2(cameraWrapper.position.y - bookCenter.y, cameraWrapper.position.z - bookCenter.z);
        float targetAngle = Mathf.Atan2(targetPosition.y - bookCenter.y, targetPosition.z - bookCenter.z);

        float startAccelerationValue = accelerationValue;
        float startAccAngle = accTargetAngle;
        Vector3 startLookAt = lookAt;

        cameraMoving++;

        // The tween's start value depends on the view before the change, which is why the setter
        // stores the new view only afterwards.
        Tween.Value( _cameraView == CameraView.Top ? 0 : 1, 0)
            .OnUpdate((f) => {
                accTargetAngle = Mathf.Lerp(startAccAngle, targetAccAngle, f);
                // Also eased in Update. Lerping from the live value with f pulls it onto the
                // target by the end.
                accCurAngle = Mathf.Lerp(accCurAngle, accTargetAngle, f);
                
                accelerationValue = Mathf.Lerp(startAccelerationValue, targetAccelerationValue, f);


                float distance = Mathf.Lerp(currentDistance, targetDistance, f);
                float angle = Mathf.Lerp(currentAngle, targetAngle, f);


                var targetPos = new Vector3(0, Mathf.Sin(angle) * distance, Mathf.Cos(angle) * distance) + bookCenter;
                cameraWrapper.position = targetPos;

                lookAt = Vector3.Lerp(startLookAt, targetLookAt, f);

                cameraWrapper.LookAt(lookAt);

                // Locks Update's smoothing to the tween's result so it neither lags behind nor
                // pulls the camera back.
                this.targetPosition = internalPosition = cameraTransform.position;
                this.targetRotation = internalRotation = cameraTransform.rotation;

            })
            .Ease(Tween.Ease.easeInOutQuart)
            .Target(this)
            .OnComplete(()=> { if (cameraMoving>0) cameraMoving--;  }).Start();

    }
}
}
