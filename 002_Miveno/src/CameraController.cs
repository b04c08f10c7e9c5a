/*
 * Runs a third-person camera rig. The root eases toward a target, the Pivot child carries vertical
 * tilt, and the Cam child's local z sets the zoom distance. The input methods only compute target
 * values: tilt and yaw rotations and the camera's zoom position. Update then slerps and lerps the
 * real transforms toward those targets, and it does nothing until SetTarget supplies a non-null
 * target. Zoom also casts a ray from the wanted camera spot toward a point one unit above the
 * target, and pulls the camera to the nearest obstacle it meets.
 */
using UnityEngine;

public class CameraController : MonoBehaviour
{

    /// <summary>
    /// tiltMax is the upper pitch limit in degrees, and tiltMin is applied negated as the lower
    /// limit, so the defaults allow pitch from -45 to 75.
    /// </summary>
    [SerializeField] private float tiltMax = 75f;
    [SerializeField] private float tiltMin = 45f;

    /// <summary>
    /// Limits for the camera's local z inside the pivot: from -10 (farthest back) up to 0.1.
    /// </summary>
    [SerializeField] private float zoomMaxZPos = 0.1f;
    [SerializeField] private float zoomMinZPos = -10f;

    /// <summary>
    /// Only colliders on these layers can block the zoom ray; offsetLength is how far the camera is
    /// shifted along the hit normal.
    /// </summary>
    [SerializeField] private LayerMask cameraColliderMask;
    [SerializeField] private float offsetLength = 0.5f;

    [SerializeField] private float moveSpeed = 1f;
    [Range(0, 10)] [SerializeField] public float turnSpeedModifier = 1.5f;
    [Range(0, 10)] [SerializeField] public float zoomSpeedModifier = 3f;
    /// <summary>
    /// Multiplied by deltaTime to give the lerp/slerp factor; at 60 fps, 10 gives about 0.17 per
    /// frame, and once the product reaches 1 the transforms snap to their targets.
    /// </summary>
    [SerializeField] private float smoothing = 10f;

    public Transform Cam;
    public Transform Pivot;

    private Transform Target;

    /// <summary>
    /// Targets written by the input methods and consumed each frame by Update.
    /// </summary>
    public Vector3 camTargetPos { get; private set; }
    public Quaternion pivotTargetRot { get; private set; }
    public Quaternion transformTargetRot { get; private set; }
    public float lookAngle { get; private set; }
    public float tiltAngle { get; private set; }

    /// <summary>
    /// Static, so every instance shares this buffer; hits beyond 16 are dropped.
    /// </summary>
    private static readonly RaycastHit[] _zoomHits = new RaycastHit[16];

    private void Awake()
    {
        // Starting the zoom target at the camera's placed position means the first frames do not
        // pull the camera.
        camTargetPos = Cam.localPosition;
    }


    private void Update()
    {
        if (Target != null)
        {
            FollowTarget(Target.position, Time.deltaTime, smoothing);

            HandleCameraRotation(Time.deltaTime, smoothing);
            HandleCameraZoom(Time.deltaTime, smoothing, offsetLength);
        }
    }

    public void SetTarget(Transform target)
    {
        Target = target;
    }

    public Quaternion GetCameraTargetRotation()
    {
        return transformTargetRot;
    }

    /// <summary>
    /// Unity reports the pivot's euler x as 0..360, so for example 350 minus an input of 0 becomes
    /// 350, is folded to -10, then clamped to [-45, 75]. Yaw adds the horizontal input to the
    /// root's current y.
    /// </summary>
    public void HandleLookInput(Vector2 InputVector)
    {
        //Vertical (Pivot)
        tiltAngle = Pivot.localRotation.eulerAngles.x - InputVector.y * turnSpeedModifier;
        tiltAngle = (tiltAngle > 180) ? tiltAngle - 360 : tiltAngle;
        tiltAngle = Mathf.Clamp(tiltAngle, -tiltMin, tiltMax);
        pivotTargetRot = Quaternion.Euler(tiltAngle, Pivot.localRotation.eulerAngles.y,
            Pivot.localRotation.eulerAngles.z);

        //Horizontal (Player body)
        lookAngle = transform.rotation.eulerAngles.y + InputVector.x * turnSpeedModifier;

        // eulerAngles.y is already 0..360, so a single wrap step is enough for normal input sizes.
        if (lookAngle < -360f)
        {
            lookAngle += 360f;
        }
        else if (lookAngle > 360f)
        {
            lookAngle -= 360f;
        }

        // Only yaw changes; the root's current x and z are kept.
        transformTargetRot = Quaternion.Euler(transform.rotation.eulerAngles.x, lookAngle,
            transform.rotation.eulerAngles.z);
    }


    /// <summary>
    /// The delta is scaled by frame time and zoomSpeedModifier, then clamped: for example 1 × 0.02
    /// × 3 moves the target z by 0.06.
    /// </summary>
    public void HandleZoomInput(float delta)
    {
        camTargetPos = new Vector3(camTargetPos.x, camTargetPos.y,
            Mathf.Clamp(camTargetPos.z + delta * Time.deltaTime * zoomSpeedModifier, zoomMinZPos, zoomMaxZPos));
    }

    /// <summary>
    /// Sets the zoom directly, with no time scaling, but still within the zoom limits.
    /// </summary>
    public void SetZoomLevel(float zPos)
    {
        float clampedValue = Mathf.Clamp(zPos, zoomMinZPos, zoomMaxZPos);
        camTargetPos = new Vector3(camTargetPos.x, camTargetPos.y, clampedValue);
    }

    /// <summary>
    /// Sets only the yaw target, without wrapping; the pivot's tilt target stays as it was.
    /// </summary>
    public void ForceRotation(float yAngle)
    {
        lookAngle = yAngle;
        transformTargetRot = Quaternion.Euler(transform.rotation.eulerAngles.x, lookAngle,
            transform.rotation.eulerAngles.z);
    }

    private void HandleCameraRotation(float deltaTime, float smoothing)
    {
        Pivot.localRotation =
            Quaternion.Slerp(Pivot.localRotation, pivotTargetRot, smoothing * deltaTime);
        transform.localRotation =
            Quaternion.Slerp(transform.localRotation, transformTargetRot, smoothing * deltaTime);
    }

    private void HandleCameraZoom(float deltaTime, float smoothing, float offset)
    {
        // camTargetPos is in pivot space, so it is converted to world space for the ray.
        Vector3 camTargetPosWorld = Pivot.TransformPoint(camTargetPos);
        // The ray runs from the wanted camera spot to one unit above the target, with its length
        // equal to that distance.
        Vector3 camDir = Target.transform.position + Vector3.up - camTargetPosWorld;

        int hitCount =
            Physics.RaycastNonAlloc(camTargetPosWorld, camDir.normalized, _zoomHits, camDir.magnitude,
                (int)cameraColliderMask);
        Vector3 closestHit = Vector3.zero;
        int closestHitIndex = -1;

        // The nearest-hit search runs only when there are two or more hits; otherwise the camera
        // lerps to its zoom target.
        if (hitCount > 1)
        {
            for (int i = 0; i < hitCount; i++)
            {
                RaycastHit hit = _zoomHits[i];

                // The target's own collider is skipped, and the kept hit is the one nearest the
                // target; Vector3.zero serves as the "nothing kept yet" marker.
                if (hit.transform != Target.transform)
                {
                    float distance = Vector3.Distance(Target.transform.position, hit.point);
                    if (closestHit == Vector3.zero || distance < Vector3.Distance(Target.transform.position, closestHit))
                    {
                        closestHit = hit.point;
                        closestHitIndex = i;
                    }
                }
            }

            if (closestHitIndex >= 0)
            {
                // The hit point is shifted by offsetLength along the surface normal, then
                // converted back to pivot space before lerping.
                Vector3 camOffset = _zoomHits[closestHitIndex].normal * offset;
                Vector3 closestHitWithOffset = closestHit - camOffset;
                Cam.transform.localPosition =
                    Vector3.Lerp(Cam.transform.localPosition, Pivot.InverseTransformPoint(closestHitWithOffset),
                        smoothing * deltaTime);
                return;
            }
        }

        // Nothing is blocking, so the camera eases toward the plain zoom position.
        Cam.transform.localPosition =
            Vector3.Lerp(Cam.transform.localPosition, camTargetPos, smoothing * deltaTime);
    }

    private void FollowTarget(Vector3 TargetPosition, float deltaTime, float smoothing)
    {
        // Runs before rotation and zoom each frame, so the ray uses this frame's rig position.
        transform.position = Vector3.Lerp(transform.position, TargetPosition, deltaTime * smoothing);
    }
}
