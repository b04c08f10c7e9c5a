/*
 * Drives the local networked player: Input System callbacks store move, look, zoom and run state,
 * and Update turns that state into CharacterController movement each frame. Nothing moves until
 * OnStartLocalPlayer sets up the controller, camera rig and PlayerInput, so remote copies stop at
 * the block check. When SitOnChair reports a clicked chair, Update switches to a sit approach that
 * walks to the chair's SitPosition child, then lerps into place and marks the animator as sitting.
 * Movement input, a missing chair or SitPosition, or a six-second timeout cancel it.
 */
using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;

[RequireComponent(typeof(CharacterController))]
public class SimplePlayerMovement : NetworkBehaviour
{
    [SerializeField] public float turnSpeed = 10f;

    [SerializeField] public float zoomSpeed = 10f;

    [SerializeField] private float moveSpeed = 5f;

    public static SimplePlayerMovement Instance;
    
    public GameObject CameraRigPrefab;
    // Instantiated from CameraRigPrefab when the local player starts
    public CameraController CameraRig;

    private CharacterController characterController;
    private Vector2 _moveInput;
    private Vector2 _lookInput;

    // Smooth rotation
    private Quaternion TargetRotation;

    /// <summary>
    /// Displacement for this frame, already scaled by deltaTime, which Update passes straight to
    /// CharacterController.Move.
    /// </summary>
    private Vector3 Velocity;

    // Input States
    private bool rightMouseBtnPressed;
    private bool zoomBlocked;
    private bool moveBlocked;
    private bool blockAllInput;
    private bool runModifierPressed;

    private MivenoNetworkAnimator mivenoNetworkAnimator;
    private SitOnChair sitOnChair;

    private Vector3 sitPosition;
    /// <summary>
    /// Counted from the first frame chairClicked is seen, across both walking and seating, and
    /// reset whenever chairClicked is false.
    /// </summary>
    private const float MaxSitApproachSeconds = 6f;
    private bool sitApproachActive;
    private float sitApproachStart;
    /// <summary>
    /// Set once walking toward the chair stalls close to it; from then on the player is placed by
    /// lerping the transform rather than through the controller.
    /// </summary>
    private bool sitSnapMode;

    // True while the cursor is hovering a UI element so that scrolling over it
    // does not zoom the camera.
    private bool pointerOverUi;

    private bool RightMouseBtnPressed
    {
        get => rightMouseBtnPressed;
        set
        {
            rightMouseBtnPressed = value;
            // Holding the right button locks the cursor for camera look, and releasing it frees
            // the cursor.
            Cursor.lockState = rightMouseBtnPressed ? CursorLockMode.Locked : CursorLockMode.None;
        }
    }

    private void Start()
    {
        mivenoNetworkAnimator = GetComponent<MivenoNetworkAnimator>();
        sitOnChair = GetComponent<SitOnChair>();

        if (mivenoNetworkAnimator != null) mivenoNetworkAnimator.SetCharacterControllerMovementSpeed(moveSpeed);
    }

    private void Update()
    {
        // Cache once per frame: IsPointerOverGameObject() walks the EventSystem raycaster chain each call
        pointerOverUi = EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();

        // Pointer state is cached before this check, so it stays current even while the character
        // is blocked.
        if (BlockCharacterController()) return;

        if (sitOnChair.chairClicked)
        {
            // The timeout clock starts only on the first frame of an approach.
            if (!sitApproachActive)
            {
                sitApproachActive = true;
                sitApproachStart = Time.time;
            }

            HandleSitting();
            return;
        }

        // Any frame without a clicked chair resets the approach, so the next click starts a fresh
        // timeout and walk.
        sitApproachActive = false;
        sitSnapMode = false;

        HandleMovement();
        characterController.Move(Velocity);
    }

    private void HandleSitting()
    {
        // Movement input while walking to a chair cancels the approach
        if (_moveInput.magnitude > 0.1f)
        {
            CancelSitApproach();
            return;
        }

        if (Time.time - sitApproachStart > MaxSitApproachSeconds)
        {
            Debug.LogWarning("[SimplePlayerMovement] Sit approach timed out — cancelling so the player is not stuck.");
            CancelSitApproach();
            return;
        }

        Velocity = Vector3.zero;

        // After snap is active, run sit interpolation until SmoothSitOnChair clears the flags
        if (sitSnapMode)
        {
            // In snap mode SitPosition is looked up again every frame, and the approach is
            // cancelled if the chair or its child is gone.
            var sitPositionTransform = sitOnChair.clickedChair != null
                ? sitOnChair.clickedChair.transform.Find("SitPosition")
                : null;
            if (sitPositionTransform == null)
            {
                CancelSitApproach();
                return;
            }

            SmoothSitOnChair(sitPositionTransform.position);
            return;
        }

        moveToChair();
    }

    private void CancelSitApproach()
    {
        sitApproachActive = false;
        sitSnapMode = false;
        sitOnChair.chairClicked = false;
        if (sitOnChair.chairClickHandler != null) sitOnChair.chairClickHandler.DisplayMouseTooltip(false);
    }

    private void HandleMovement()
    {
        if (mivenoNetworkAnimator != null && mivenoNetworkAnimator.MovementBlocked())
        {
            // While the animator blocks movement, input is ignored and only one frame of gravity
            // is applied.
            Velocity = new Vector3(0, Physics.gravity.y * Time.deltaTime, 0);
            return;
        }

        if (_moveInput.magnitude > 0f)
        {
            // Any move input ends the seated state on the animator.
            mivenoNetworkAnimator.Networkissitting = false;

            // Smooth intertia
            transform.rotation = Quaternion.Slerp(transform.rotation, TargetRotation, Time.deltaTime * turnSpeed);

            // Walking uses half of moveSpeed and the run modifier the full value: with the default
            // 5, that is 2.5 or 5 units per second.
            var speed = runModifierPressed ? moveSpeed : moveSpeed / 2;
            Velocity = new Vector3(_moveInput.x, 0, _moveInput.y) * Time.deltaTime * speed;
            // Input is built in local space (x strafe, y forward) and rotated by the player's
            // current facing into world space.
            Velocity = transform.rotation * Velocity;
        }
        else
        {
            Velocity = Vector3.zero;
        }

        // Gravity is one frame's worth each frame and is not accumulated: at 50 fps this is about
        // -0.196 units down per frame.
        if (!characterController.isGrounded) Velocity.y = Physics.gravity.y * Time.deltaTime;
    }

    // Called by HandleSitting()
    public void moveToChair(float moveSpeed = 2f, float sitThreshold = 0.03f, float smoothSitSpeed = 5f)
    {
        var chair = sitOnChair.clickedChair;
        if (chair == null)
        {
            CancelSitApproach();
            return;
        }

        var sitPositionTransform = chair.transform.Find("SitPosition");
        if (sitPositionTransform == null)
        {
            Debug.LogError("SitPosition not found on the clicked chair.");
            CancelSitApproach();
            return;
        }

        var targetPosition = sitPositionTransform.position;
        var offset = targetPosition - transform.position;
        offset.y = 0;

        if (offset.magnitude >= sitThreshold)
        {
            // Snap when close
            var beforeMove = transform.position;
            // Moves horizontally at this method's moveSpeed parameter (default 2), not the field
            // of the same name.
            characterController.Move(offset.normalized * Time.deltaTime * moveSpeed);
            // If the controller moved less than a quarter of the intended step while within 0.4
            // units, the player is treated as stuck and seating switches to direct lerping. At 50
            // fps the intended step is 0.04, so moving less than 0.01 counts as stuck.
            if ((transform.position - beforeMove).magnitude < Time.deltaTime * moveSpeed * 0.25f &&
                offset.magnitude < 0.4f)
            {
                sitSnapMode = true;
                SmoothSitOnChair(targetPosition);
                return;
            }

            // The player turns toward the walking direction while approaching; offset is non-zero
            // here because it is at least sitThreshold.
            var targetRotation = Quaternion.LookRotation(offset);
            transform.rotation =
                Quaternion.Slerp(transform.rotation, targetRotation, Time.deltaTime * smoothSitSpeed);
        }
        else
        {
            // Within sitThreshold (default 0.03) walking ends and seating starts, without setting
            // snap mode.
            SmoothSitOnChair(targetPosition);
        }
    }

    private void SmoothSitOnChair(Vector3 targetSitPosition)
    {
        // Each frame closes deltaTime×5 of the remaining distance and angle, so at 60 fps about 8%
        // is covered per frame and the motion slows near the end.
        var smoothSitSpeed = 5f;

        // Smooth lerp for position using step size
        transform.position = Vector3.Lerp(transform.position, targetSitPosition, Time.deltaTime * smoothSitSpeed);

        // Calculate the target rotation to match the chair's rotation
        var chairRotation = sitOnChair.clickedChair.transform.rotation;
        // Seating finishes only within 0.01 units and 1 degree; until then chairClicked stays set,
        // so HandleSitting keeps calling this every frame.
        transform.rotation = Quaternion.Slerp(transform.rotation, chairRotation, Time.deltaTime * smoothSitSpeed);

        // Check if the player is sufficiently close and oriented
        if (Vector3.Distance(transform.position, targetSitPosition) < 0.01f &&
            Quaternion.Angle(transform.rotation, chairRotation) < 1f)
        {
            // Snap exactly to the target position and rotation
            transform.position = targetSitPosition;
            transform.rotation = chairRotation;

            // Player is finally seated AFTER the smooth seating finished
            sitOnChair.chairClicked = false;
            mivenoNetworkAnimator.Networkissitting = true;

            // disable mouse tooltip
            sitOnChair.chairClickHandler.DisplayMouseTooltip(false);
        }
    }

    public override void OnStartLocalPlayer()
    {
        base.OnStartLocalPlayer();

        Instance = this;
        // characterController is assigned only here, so BlockCharacterController stops Update on
        // every non-local player.
        characterController = GetComponent<CharacterController>();

        // Each local player gets its own camera rig, which OnStopLocalPlayer destroys again.
        var cameraRigObj = Instantiate(CameraRigPrefab);
        CameraRig = cameraRigObj.GetComponent<CameraController>();
        CameraRig.SetTarget(transform);

        // This is necessary because the prefabs have default disabled and gets initialiced when local player has started.
        var playerInput = GetComponent<PlayerInput>();
        if (playerInput != null) playerInput.enabled = true;
    }

    public override void OnStopLocalPlayer()
    {
        base.OnStopLocalPlayer();
        // Instance is cleared only if it still points at this player.
        if (Instance == this) Instance = null;
        Destroy(CameraRig.gameObject);
    }

    public void BlockCameraZoom(bool block)
    {
        zoomBlocked = block;
    }

    public void BlockMovement(bool block)
    {
        moveBlocked = block;
        // Clears the current input, as MovementInput ignores events while blocked (a key released
        // meanwhile would leave the player walking).
        _moveInput = Vector2.zero;
    }

    public void LookInput(InputAction.CallbackContext context)
    {
        // Look input only turns the camera while the right button is held and no UI panel is open.
        // The rig's resulting rotation becomes the target the body turns to while moving.
        if (RightMouseBtnPressed)
        {
            if (UIPanelManager.Instance != null && UIPanelManager.Instance.UIOpen) return;

            _lookInput = context.ReadValue<Vector2>();
            if (CameraRig != null)
            {
                CameraRig.HandleLookInput(_lookInput);
                TargetRotation = CameraRig.transformTargetRot;
            }
        }
    }

    public void RightClick(InputAction.CallbackContext context)
    {
        RightMouseBtnPressed = context.ReadValueAsButton();
    }

    public void SetRunModifier(InputAction.CallbackContext context)
    {
        // Follows the button's state, so every phase of a callback leaves it as the key is.
        runModifierPressed = context.ReadValueAsButton();
    }

    public void MovementInput(InputAction.CallbackContext context)
    {
        if (moveBlocked) return;

        _moveInput = context.ReadValue<Vector2>();
    }

    public void CameraZoomInput(InputAction.CallbackContext context)
    {
        if (zoomBlocked) return;

        // Scrolling over UI should not zoom the 3D camera
        if (pointerOverUi) return;

        if (UIPanelManager.Instance != null && UIPanelManager.Instance.UIOpen) return;

        // Scroll y is scaled by zoomSpeed before reaching the rig.
        if (CameraRig != null) CameraRig.HandleZoomInput(context.ReadValue<Vector2>().y * zoomSpeed);
    }

    public void BlockAllInput(bool block)
    {
        blockAllInput = block;
    }

    private bool BlockCharacterController()
    {
        // Blocked when this is not the local player, before setup, while any UI panel is open, or
        // when all input is blocked.
        if (!isLocalPlayer || characterController == null ||
            ((UIPanelManager.Instance != null && UIPanelManager.Instance.UIOpen) || blockAllInput))
            return true;
        return false;
    }
}
