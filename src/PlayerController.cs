/*
 * Drives a first-person character. Input System callbacks only store move, look, sprint and crouch
 * input, and Update turns that stored state into movement, crouch height, stamina, gravity, a
 * pickup raycast and the mask UI each frame, with mouse look applied in LateUpdate. The raycast
 * records the tagged object under the crosshair in currentLookingAt, and OnInteract uses it to
 * equip a mask or take the briefcase. Quest progress advances when the character enters a trigger
 * named after the current quest index. The public triggerMeter counter, which PatrolNpc raises
 * each time a guard reaches the player, shows warning icons and loads the game-over scene at
 * three.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using TMPro;

[RequireComponent(typeof(CharacterController))]
public class PlayerController : MonoBehaviour
{
    [Header("Movement")]
    [SerializeField] private float walkSpeed = 3f;
    [SerializeField] private float sprintSpeed = 6f;
    [SerializeField] private float crouchSpeed = 1.5f;
    /// <summary>
    /// Downward acceleration in units per second squared; it is negative so ApplyGravity pulls
    /// velocity.y down.
    /// </summary>
    [SerializeField] private float gravity = -9.81f;

    [Header("Crouch Settings")]
    [SerializeField] private float standingHeight = 2f;
    [SerializeField] private float crouchHeight = 1f;
    [SerializeField] private float crouchTransitionSpeed = 10f;

    [Header("Sprint Settings")]
    [SerializeField] private float sprintStaminaDrain = 20f;
    [SerializeField] private float staminaRegenRate = 10f;
    [SerializeField] private float maxStamina = 100f;

    [SerializeField] private float mouseSensitivity = 2f;
    /// <summary>
    /// Approximate time in seconds that SmoothDamp takes to catch up with the raw look input;
    /// smaller values follow the mouse more closely.
    /// </summary>
    [SerializeField] private float mouseSmoothTime = 0.03f;
    [SerializeField] private float standingCameraHeight = 1.6f;
    [SerializeField] private float crouchingCameraHeight = 0.8f;

    [Header("Camera")]
    [SerializeField] private Transform cameraTransform;
    /// <summary>
    /// Raised by PatrolNpc when a guard arrives in front of the player; Update reacts to the values
    /// 1, 2 and 3.
    /// </summary>
    public int triggerMeter;

    [Header("Pickup System")]
    [SerializeField] private float pickupRange = 3f;


    [Header("UI")]
    [SerializeField] private Image crosshairImage;
    [SerializeField] private GameObject interactionText;
    [SerializeField] private GameObject doctorMaskUI;
    [SerializeField] private GameObject workerMaskUI;
    [SerializeField] private GameObject policeMaskUI;
    [SerializeField] private GameObject noMaskUI;
    public GameObject exclamation1;
    public GameObject exclamation2;
    public GameObject exclamation3;
    public GameObject gameOverPanel;

    public GameObject winPanel;

    [Header("Quest System")]
    [SerializeField] private TextMeshProUGUI questText;
    [Tooltip("List your quest objectives in order.")]
    [TextArea(2, 3)]
    [SerializeField] private List<string> questDescriptions;

    private int currentQuestIndex = 0;
    [SerializeField] private Color normalCrosshairColor = Color.white;
    [SerializeField] private Color highlightCrosshairColor = Color.yellow;

    [Header("Mask Prefabs")]
    [SerializeField] private GameObject doctorMaskPrefab;
    [SerializeField] private GameObject workerMaskPrefab;
    [SerializeField] private GameObject guardMaskPrefab;
    /// <summary>
    /// Offsets in units from the player's position where DropCurrentMask spawns the dropped mask.
    /// </summary>
    [SerializeField] private float dropForwardOffset = 1f;
    [SerializeField] private float dropHeight = 0.5f;
    [Header("Final Point")]
    [Tooltip("Assign the final point GameObject (initially disabled). It will be enabled when the briefcase is picked up.")]
    [SerializeField] private GameObject finalPointObject;

    private CharacterController controller;

    private Vector2 moveInput;
    private Vector2 lookInput;

    /// <summary>
    /// Only the y component is used: vertical speed built up by ApplyGravity and kept apart from
    /// horizontal movement, which is recomputed each frame.
    /// </summary>
    private Vector3 velocity;
    private bool isCrouching = false;
    private bool isSprintInput = false;
    /// <summary>
    /// isSprintInput is the raw button state, while isSprinting says whether sprint actually
    /// applies this frame, as decided in HandleSprint.
    /// </summary>
    private bool isSprinting = false;
    private float currentStamina;

    /// <summary>
    /// Accumulated vertical look angle in degrees, clamped to plus or minus 90 so the camera cannot
    /// flip over.
    /// </summary>
    private float cameraPitch = 0f;
    /// <summary>
    /// Per-axis velocity state that SmoothDamp updates by reference; it must persist between frames
    /// for the smoothing to work.
    /// </summary>
    private Vector2 currentLookVelocity;
    private Vector2 smoothedLookInput;

    /// <summary>
    /// Set only while a PickupObj-tagged collider is under the crosshair within pickupRange,
    /// otherwise null.
    /// </summary>
    private GameObject currentLookingAt;

    public MaskType CurrentMask { get { return currentMask; } }
    public float CurrentStamina { get { return currentStamina; } }
    public float MaxStamina { get { return maxStamina; } }
    public bool HasMask()
    {
        return currentMask != MaskType.None;
    }

    private MaskType currentMask = MaskType.None;
    private bool hasBriefcase = false; 
    public bool HasBriefcase { get { return hasBriefcase; } }
    public enum MaskType
    {
        None,
        Doctor,
        Worker,
        Guard
    }
    /// <summary>
    /// The final point is hidden here in Awake so it starts inactive before any Start or Update
    /// runs.
    /// </summary>
    void Awake()
    {
        controller = GetComponent<CharacterController>();

        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        currentStamina = maxStamina;

        // ensure final point is hidden until briefcase pickup
        if (finalPointObject != null)
        {
            finalPointObject.SetActive(false);
        }
    }

    void Start()
    {
        UpdateQuestUI();
    }
    void Update()
    {
        HandleMovement();
        HandleCrouch();
        HandleSprint();
        ApplyGravity();
        HandlePickupRaycast();
        MaskSystem();

        // At 2 the first icon stays active from an earlier frame, because nothing deactivates it.
        // At 3 the game-over scene loads and the cursor is unlocked and shown.
        if(triggerMeter==1)
        {
            exclamation1.SetActive(true);
        }
        else if(triggerMeter==2)
        {
            exclamation2.SetActive(true);
        }
        else if(triggerMeter==3)
        {
            exclamation3.SetActive(true);
            SceneManager.LoadScene("GameOverScene");
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    /// <summary>
    /// Look runs after this frame's Update, so the facing changed here is first used by
    /// HandleMovement in the next frame.
    /// </summary>
    void LateUpdate()
    {
        HandleMouseLook();
    }

    /// <summary>
    /// Quests complete strictly in order: only the trigger named QuestTarget_ plus the current
    /// index counts, so entering QuestTarget_2 while on quest 0 does nothing. Deactivating the
    /// target stops it from firing again.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        string targetName = "QuestTarget_" + currentQuestIndex;
        if (other.gameObject.name == targetName)
        {
            Debug.Log("Finished Quest: " + currentQuestIndex);
            other.gameObject.SetActive(false); // consume the objective
            currentQuestIndex++;
            UpdateQuestUI();
        }

    }
    /// <summary>
    /// Once the index passes the last description, for example index 3 with three entries, the
    /// completion text is shown instead.
    /// </summary>
    private void UpdateQuestUI()
    {
        if (questText == null) return;

        if (currentQuestIndex < questDescriptions.Count)
        {
            questText.text = "Objective: " + questDescriptions[currentQuestIndex];
        }
        else
        {
            questText.text = "All Objectives Complete!";
            questText.color = Color.greenYellow;
        }
    }

    /// <summary>
    /// Casts from the camera each frame. A hit on anything not tagged PickupObj, or no hit at all,
    /// clears currentLookingAt and hides the prompt, so OnInteract only sees an object that is
    /// currently aimed at.
    /// </summary>
    void HandlePickupRaycast()
    {
        if (cameraTransform == null) return;

        Ray ray = new Ray(cameraTransform.position, cameraTransform.forward);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit, pickupRange))
        {
            if (hit.collider.CompareTag("PickupObj"))
            {
                currentLookingAt = hit.collider.gameObject;
                if (crosshairImage != null)
                {
                    crosshairImage.color = highlightCrosshairColor;
                    if (interactionText != null)
                        interactionText.SetActive(true);
                }
            }
            else
            {
                ResetLookingAt();
                if (interactionText != null)
                    interactionText.SetActive(false);
            }
        }
        else
        {
            ResetLookingAt();
            if (interactionText != null)
                interactionText.SetActive(false);
        }
    }

    void ResetLookingAt()
    {
        currentLookingAt = null;

        if (crosshairImage != null)
        {
            crosshairImage.color = normalCrosshairColor;
        }
    }
    /// <summary>
    /// Builds the move vector in the character's local frame, so input (0, 1) walks along
    /// transform.forward. At walk speed 3 and a 0.02 second frame, that moves 0.06 units.
    /// </summary>
    void HandleMovement()
    {
        Vector3 move = transform.right * moveInput.x + transform.forward * moveInput.y;

        float speed = walkSpeed;

        // Crouching takes priority over sprinting and clears isSprinting; sprint speed also needs
        // stamina above zero.
        if (isCrouching)
        {
            speed = crouchSpeed;
            isSprinting = false;
        }
        else if (isSprinting && currentStamina > 0f)
        {
            speed = sprintSpeed;
        }

        controller.Move(move * speed * Time.deltaTime);
    }

    void HandleCrouch()
    {
        // Lerping by deltaTime times speed is an exponential ease. At 60 fps and speed 10, about
        // 17 percent of the remaining gap closes each frame.
        float targetHeight = isCrouching ? crouchHeight : standingHeight;

        // Smooth character collider height
        controller.height = Mathf.Lerp(
            controller.height,
            targetHeight,
            Time.deltaTime * crouchTransitionSpeed
        );

        // Keeping the center at half the height holds the capsule's bottom at the transform origin
        // while it shrinks or grows.
        controller.center = new Vector3(0, controller.height / 2f, 0);
        if (cameraTransform != null)
        {
            float targetCameraHeight = isCrouching ? crouchingCameraHeight : standingCameraHeight;

            Vector3 camPos = cameraTransform.localPosition;
            camPos.y = Mathf.Lerp(camPos.y, targetCameraHeight, Time.deltaTime * crouchTransitionSpeed);
            cameraTransform.localPosition = camPos;
        }
    }
    void HandleSprint()
    {
        // Sprint needs the button held, no crouch, move input above 0.1 and some stamina. When any
        // of these fails, stamina regenerates instead.
        if (isSprintInput && !isCrouching && moveInput.magnitude > 0.1f && currentStamina > 0)
        {
            isSprinting = true;
        }
        else
        {
            isSprinting = false;
        }

        if (isSprinting)
        {
            currentStamina -= sprintStaminaDrain * Time.deltaTime;
            // Clamped at zero so the next frame's stamina check sees an empty bar rather than a
            // negative value.
            currentStamina = Mathf.Max(0, currentStamina);
        }
        else
        {
            currentStamina += staminaRegenRate * Time.deltaTime;
            currentStamina = Mathf.Min(maxStamina, currentStamina);
        }
    }

    void HandleMouseLook()
    {
        // Each axis eases toward the latest raw input over mouseSmoothTime, which softens sudden
        // mouse jumps.
        smoothedLookInput.x = Mathf.SmoothDamp(
            smoothedLookInput.x,
            lookInput.x,
            ref currentLookVelocity.x,
            mouseSmoothTime
        );

        smoothedLookInput.y = Mathf.SmoothDamp(
            smoothedLookInput.y,
            lookInput.y,
            ref currentLookVelocity.y,
            mouseSmoothTime
        );

        // Yaw turns the whole body, so movement direction follows it, while pitch only tilts the
        // camera.
        transform.Rotate(Vector3.up * smoothedLookInput.x * mouseSensitivity);

        cameraPitch -= smoothedLookInput.y * mouseSensitivity;
        cameraPitch = Mathf.Clamp(cameraPitch, -90f, 90f);

        if (cameraTransform != null)
            cameraTransform.localRotation = Quaternion.Euler(cameraPitch, 0f, 0f);
    }

    void ApplyGravity()
    {
        // When grounded and falling, vertical speed resets to a small downward value instead of
        // growing without limit, which keeps the controller pressed against the ground.
        if (controller.isGrounded && velocity.y < 0f)
        {
            velocity.y = -2f;
        }

        velocity.y += gravity * Time.deltaTime;
        // Velocity is scaled by deltaTime again here, so per frame the fall distance is v times
        // dt, with v itself growing by gravity times dt.
        controller.Move(velocity * Time.deltaTime);
    }

    /// <summary>
    /// Spawns the worn mask's prefab ahead of and above the player, 1 unit forward and 0.5 up by
    /// default, rotated -90 degrees about X. currentMask is left unchanged here; OnInteract
    /// overwrites it right after.
    /// </summary>
    void DropCurrentMask()
    {
        if (currentMask == MaskType.None) return;

        GameObject prefabToDrop = null;

        switch (currentMask)
        {
            case MaskType.Doctor:
                prefabToDrop = doctorMaskPrefab;
                break;
            case MaskType.Worker:
                prefabToDrop = workerMaskPrefab;
                break;
            case MaskType.Guard:
                prefabToDrop = guardMaskPrefab;
                break;
        }

        if (prefabToDrop != null)
        {
            Vector3 dropPosition = transform.position + transform.forward * dropForwardOffset;
            dropPosition.y += dropHeight;

            Instantiate(prefabToDrop, dropPosition, Quaternion.Euler(-90, 0, 0));
        }
    }

    /// <summary>
    /// Move and look callbacks only store values; Update and LateUpdate apply them every frame.
    /// </summary>
    public void OnMove(InputAction.CallbackContext context)
    {
        moveInput = context.ReadValue<Vector2>();
    }

    public void OnLook(InputAction.CallbackContext context)
    {
        lookInput = context.ReadValue<Vector2>();
    }

    /// <summary>
    /// Toggles only on performed, so one press flips the crouch state once.
    /// </summary>
    public void OnCrouch(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            isCrouching = !isCrouching;
        }
    }

    public void OnSprint(InputAction.CallbackContext context)
    {
        // Follows the button continuously: the value must be above 0.5 for sprint input to count
        // as held.
        isSprintInput = context.ReadValue<float>() > 0.5f;
    }
    /// <summary>
    /// For a mask item, the worn mask is dropped as a new pickup, the item's type is taken and the
    /// item object is destroyed. A briefcase, matched by name or tag, sets hasBriefcase and reveals
    /// the final point. Anything else under the crosshair is ignored.
    /// </summary>
    public void OnInteract(InputAction.CallbackContext context)
    {
        if (context.performed)
        {
            if (currentLookingAt != null)
            {
                MaskItem maskItem = currentLookingAt.GetComponent<MaskItem>();

                if (maskItem != null)
                {
                    if (HasMask())
                    {
                        DropCurrentMask();
                    }

                    if (currentLookingAt != null)
                    {
                        currentMask = maskItem.maskType;
                        Destroy(currentLookingAt);
                        currentLookingAt = null;
                        ResetLookingAt();
                    }
                    return;
                }

                if (currentLookingAt.name.Contains("Briefcase") || currentLookingAt.CompareTag("Briefcase"))
                {
                    hasBriefcase = true;

                    if (finalPointObject != null)
                    {
                        finalPointObject.SetActive(true);
                    }

                    Debug.Log("Briefcase picked up - final point enabled.");
                    Destroy(currentLookingAt);
                    currentLookingAt = null;
                    ResetLookingAt();
                    return;
                }
            }
        }
    }
    /// <summary>
    /// Runs every frame from Update and leaves exactly one of the four mask UI objects active;
    /// Guard uses policeMaskUI. All four references are used without null checks, so they must be
    /// assigned.
    /// </summary>
    public void MaskSystem()
    {
        if (HasMask())
        {
            if (currentMask == MaskType.Doctor)
            {
                doctorMaskUI.SetActive(true);
                workerMaskUI.SetActive(false);
                noMaskUI.SetActive(false);
                policeMaskUI.SetActive(false);
            }
            else if (currentMask == MaskType.Worker)
            {
                doctorMaskUI.SetActive(false);
                workerMaskUI.SetActive(true);
                noMaskUI.SetActive(false);
                policeMaskUI.SetActive(false);
            }
            else if (currentMask == MaskType.Guard)
            {
                doctorMaskUI.SetActive(false);
                workerMaskUI.SetActive(false);
                noMaskUI.SetActive(false);
                policeMaskUI.SetActive(true);
            }
        }
        else
        {
            doctorMaskUI.SetActive(false);
            workerMaskUI.SetActive(false);
            policeMaskUI.SetActive(false);
            noMaskUI.SetActive(true);
        }
    }
}
