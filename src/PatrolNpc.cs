using System.Collections;
using UnityEngine;
using UnityEngine.AI;
using TMPro;

/// <summary>
/// Guard state machine: Patrol -&gt; MovingToPlayer -&gt; WaitingAtPlayer -&gt; Returning -&gt;
/// Patrol. Only Patrol runs detection, so a guard that is approaching, waiting or returning cannot
/// spot the player again until its home rotation is restored.
/// </summary>
public class PatrolNpc : MonoBehaviour
{
    [Header("Patrol Settings")]
    public float waitTimeAtPoint = 2f;
    public float waitTimeAtPlayer = 3f;
    [Tooltip("Distance in front of the player where the NPC should stand")]
    public float inFrontDistance = 1.5f;
    [Tooltip("Max distance to search on the NavMesh for a valid point in front of the player")]
    public float navSampleMaxDistance = 1.5f;
    [Tooltip("Speed added to the agent when moving to the player")]
    public float speedBoost = 2f;

    [Header("Vision Settings")]
    public float viewDistance = 8f;
    public float viewAngle = 45f;
    [Tooltip("Mask type used with the selected MaskCheckMode.")]
    public PlayerController.MaskType maskToCheck = PlayerController.MaskType.Doctor;
    public LayerMask playerLayer;
    public LayerMask obstacleLayer;

    [Tooltip("How this NPC should use player mask when deciding to detect/chase.")]
    public MaskCheckMode maskCheckMode = MaskCheckMode.IgnoreIfHas;

    [Header("SFX")]
    public AudioClip susClip;
    public GameObject susCanvas;

    private NavMeshAgent agent;
    private Animator animator;
    private AudioSource footstepSource;
    private Canvas canvas;

    private Transform[] patrolPoints;
    private int currentIndex = 0;
    private float waitTimer = 0f;

    [Header("Patrol Points")]
    public Transform patrolPointsParent;
    private PlayerController player;
    /// <summary>
    /// Same object as player; the increment on arrival goes through this field, so both must be set
    /// before the first detection.
    /// </summary>
    private PlayerController playerCon;
    private bool isStandingDetector = false;
    private Vector3 homePosition;
    [Header("Rotation")]
    [Tooltip("Time in seconds to smoothly restore NPC rotation when returning home")]
    public float rotationRestoreDuration = 0.6f;
    private Quaternion homeRotation;
    private enum NpcState { Patrol, MovingToPlayer, WaitingAtPlayer, Returning }
    private NpcState state = NpcState.Patrol;

    private Transform detectedPlayer;

    private int direction = 1; // +1 forward, -1 backward
    private float originalSpeed;
    private bool hasTriggeredAtPlayer = false; // Track if we've triggered events at player
    /// <summary>
    /// Unused here; the shared count lives on PlayerController.triggerMeter.
    /// </summary>
    public int triggerMeter;

    private bool isRestoringRotation = false;

    void Start()
    {
        agent = GetComponent<NavMeshAgent>();
        animator = GetComponent<Animator>();
        footstepSource = GetComponent<AudioSource>();
        canvas = GetComponentInChildren<Canvas>();
        if(susCanvas!=null)
        {
            susCanvas.SetActive(false);
        }
        player = FindFirstObjectByType<PlayerController>();
        // Throws if no PlayerController exists in the scene, since player is dereferenced without
        // a check.
        playerCon = player.GetComponent<PlayerController>();

        // Hide canvas/UI initially
        if (canvas != null)
        {
            canvas.enabled = false;
        }
            if (agent != null)
        {
            // Captured before any boost so StartReturningToPatrol can put the agent back to its
            // inspector speed.
            originalSpeed = agent.speed;
        }

        // record home transform
        homePosition = transform.position;
        // Home pose is taken at Start, so a guard moved afterwards still returns to where it
        // spawned.
        homeRotation = transform.rotation;

        // Load patrol points from a single parent object's children
        if (patrolPointsParent != null && patrolPointsParent.childCount > 0)
        {
            patrolPoints = new Transform[patrolPointsParent.childCount];
            // Child order in the hierarchy defines the patrol route order.
            for (int i = 0; i < patrolPointsParent.childCount; i++)
            {
                patrolPoints[i] = patrolPointsParent.GetChild(i);
            }
        }
        else
        {
            // No patrol points configured: stand at current location
            patrolPoints = new Transform[0];
        }

        // If no patrol points, make agent remain at this position (standing detector)
        if (patrolPoints.Length == 0)
        {
            // With no points the guard only turns to watch and returns to homePosition; it never
            // walks a route.
            isStandingDetector = true;
            if (agent != null)
            {
                agent.SetDestination(homePosition);
                agent.isStopped = false;
                agent.updateRotation = true; // allow facing control during approach
            }
        }
        else
        {
            if (agent != null)
            {
                agent.updateRotation = true; // patrol uses NavMesh rotation
                agent.SetDestination(patrolPoints[currentIndex].position);
            }
        }
    }

    void Update()
    {
        HandleFootsteps();

        switch (state)
        {
            case NpcState.Patrol:
                HandlePatrol();
                // Detection runs after the patrol step, so a detection this frame overrides the
                // destination just set.
                DetectPlayer();
                break;

            case NpcState.MovingToPlayer:
                UpdateMovingToPlayer();
                break;

            case NpcState.WaitingAtPlayer:
                UpdateWaitingAtPlayer();
                break;

            case NpcState.Returning:
                UpdateReturning();
                break;
        }

        // Walking animation
        if (animator != null && agent != null)
        {
            animator.SetBool("isWalking", agent.velocity.magnitude > 0.1f);
        }
    }

    // ---------------------------
    // FOOTSTEPS
    // ---------------------------
    void HandleFootsteps()
    {
        // Threshold 0.2 is higher than the 0.1 used for the walking animation, so very slow drift
        // animates without footsteps.
        bool isMoving = (agent != null && agent.velocity.magnitude > 0.2f);

        if (isMoving && footstepSource != null && !footstepSource.isPlaying)
        {
            footstepSource.Play();
        }
        else if (!isMoving && footstepSource != null && footstepSource.isPlaying)
        {
            footstepSource.Stop();
        }
    }

    // ---------------------------
    // PATROL
    // ---------------------------
    void HandlePatrol()
    {
        if (isStandingDetector)
        {
            // remain still and do not patrol
            return;
        }

        if (patrolPoints.Length == 0) return;

        // pathPending must be false first; otherwise remainingDistance can read as zero before a
        // new path is computed and the guard would count as arrived.
        if (agent != null && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
        {
            waitTimer += Time.deltaTime;
            if (waitTimer >= waitTimeAtPoint)
            {
                // waitTimer is cleared after the move, so each point is held for at least
                // waitTimeAtPoint seconds.
                MoveToNextPoint();
                waitTimer = 0f;
            }
        }
    }

    void MoveToNextPoint()
    {
        // A single point has nowhere to go, so the guard stays at it.
        if (patrolPoints.Length <= 1 || agent == null) return;

        // If we're at last point, go backwards
        if (currentIndex == patrolPoints.Length - 1)
        {
            direction = -1;
        }
        else if (currentIndex == 0)
        {
            direction = 1;
        }

        currentIndex += direction;
        if (agent != null)
        {
            // ensure NavMesh controls rotation while patrolling
            agent.updateRotation = true;
            agent.SetDestination(patrolPoints[currentIndex].position);
        }
    }

    // ---------------------------
    // FOV DETECTION
    // ---------------------------
    void DetectPlayer()
    {
        // The sphere only gathers candidates; angle and line of sight filter them below.
        Collider[] detected = Physics.OverlapSphere(transform.position, viewDistance, playerLayer);

        foreach (Collider col in detected)
        {
            Vector3 dirToPlayer = (col.transform.position - transform.position).normalized;

            // Check angle
            if (Vector3.Angle(transform.forward, dirToPlayer) <= viewAngle)
            {
                float dist = Vector3.Distance(transform.position, col.transform.position);

                // Check line-of-sight
                // Raise ray origin to approximate eye level to avoid floor false-blocking
                if (!Physics.Raycast(transform.position + Vector3.up * 1.6f, dirToPlayer, dist, obstacleLayer))
                {
                    PlayerController pc = col.GetComponent<PlayerController>();
                    if (pc != null)
                    {
                        // Only an exact match counts; any other mask, or none, is treated as not
                        // having it.
                        bool hasMask = (pc.CurrentMask == maskToCheck);

                        // Decide based on selected mask check mode
                        bool shouldProceed = true;
                        switch (maskCheckMode)
                        {
                            case MaskCheckMode.IgnoreIfHas:
                                if (hasMask)
                                {
                                    Debug.Log($"Player has {maskToCheck} mask - ignoring detection");
                                    shouldProceed = false;
                                }
                                break;
                            case MaskCheckMode.OnlyDetectIfHas:
                                if (!hasMask)
                                {
                                    Debug.Log($"Player does not have required {maskToCheck} mask - ignoring detection");
                                    shouldProceed = false;
                                }
                                break;
                            case MaskCheckMode.IgnoreNone:
                                shouldProceed = true;
                                break;
                        }

                        if (shouldProceed)
                        {
                            StartMovingToPlayer(col.transform);
                            return; // Exit once we find a valid player
                        }
                    }
                }
            }
        }
    }

    // ---------------------------
    // MOVING TO PLAYER
    // ---------------------------
    void StartMovingToPlayer(Transform player)
    {
        detectedPlayer = player;
        state = NpcState.MovingToPlayer;

        // move to a point in front of the player (avoids mid-level forward target weirdness)
        if (agent != null)
        {
            // Boost is added to the inspector speed, e.g. 3.5 + 2 = 5.5 while chasing.
            agent.speed = originalSpeed + speedBoost; // make NPC run towards player
            // allow rotation by NavMeshAgent before approaching so it can face player smoothly
            agent.updateRotation = true;
            agent.isStopped = false;
            agent.SetDestination(GetPointInFrontOfPlayer(detectedPlayer));
        }

        waitTimer = 0f;
        // Cleared so the arrival effects and triggerMeter increment fire once for this approach.
        hasTriggeredAtPlayer = false;
        Debug.Log("PLAYER DETECTED! Moving to in-front-of-player position...");
    }

    void UpdateMovingToPlayer()
    {
        if (detectedPlayer == null)
        {
            // lost target, return to patrol
            StartReturningToPatrol();
            return;
        }

        // Update destination to the player's current position
        Vector3 targetPoint = GetPointInFrontOfPlayer(detectedPlayer);
        if (agent != null) agent.SetDestination(targetPoint);

        // Arrived at the point in front of player?
        if (agent != null && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
        {
            state = NpcState.WaitingAtPlayer;
            waitTimer = 0f;

            // Stop movement and rotate to face the player
            if (agent != null)
            {
                agent.isStopped = true; // stop movement once arrived
            }
            FacePlayerImmediate(detectedPlayer);

            // Trigger events only once per arrival
            if (!hasTriggeredAtPlayer)
            {
                if (susCanvas != null)
                {
                    susCanvas.SetActive(true);
                }
                if (susClip != null)
                {
                    AudioSource.PlayClipAtPoint(susClip, transform.position);
                }
                if (canvas != null)
                {
                    canvas.enabled = true;
                }
                hasTriggeredAtPlayer = true;
                // Each completed approach adds one strike; PlayerController ends the game at
                // three.
                playerCon.triggerMeter++;
            }

            Debug.Log("Reached position in front of player. Waiting...");
        }
    }

    void UpdateWaitingAtPlayer()
    {
        // Keep agent facing player while waiting
        if (detectedPlayer != null)
        {
            // 6 * deltaTime as the Slerp fraction gives an exponential ease toward the player that
            // depends on frame rate.
            FacePlayerSmooth(detectedPlayer, 6f * Time.deltaTime);
        }

        waitTimer += Time.deltaTime;

        // Leaves even if the player is still in view; the guard cannot re-detect until it is back
        // in Patrol.
        if (waitTimer >= waitTimeAtPlayer)
        {
            StartReturningToPatrol();
        }
    }

    // ---------------------------
    // RETURN TO PATROL
    // ---------------------------
    void StartReturningToPatrol()
    {
        // Hide canvas/UI when going back to patrol
        if (canvas != null)
        {
            canvas.enabled = false;
        }
        if (susCanvas != null)
        {
            susCanvas.SetActive(false);
        }

        state = NpcState.Returning;

        if (agent != null)
        {
            agent.isStopped = false;
        }

        // Restore normal speed
        if (agent != null)
        {
            agent.speed = originalSpeed;
        }

        hasTriggeredAtPlayer = false; // Reset for next detection

        // Send back to home position or patrol
        if (isStandingDetector)
        {
            if (agent != null)
            {
                agent.updateRotation = true;
                agent.SetDestination(homePosition);
            }
        }
        else
        {
            if (agent != null)
            {
                agent.updateRotation = true;
                // Resumes toward the point it was heading to before the chase, not the nearest
                // one.
                agent.SetDestination(patrolPoints[currentIndex].position);
            }
        }

        Debug.Log("Returning to patrol/home.");
    }

    void UpdateReturning()
    {
        if (agent == null) return;

        // Wait until we've reached the target.
        if (!agent.pathPending && agent.remainingDistance <= agent.stoppingDistance)
        {
            // Start smooth rotation restore coroutine if not already
            if (!isRestoringRotation)
            {
                // The flag stops a new coroutine from starting every frame while the agent stays
                // at its target.
                StartCoroutine(RestoreRotationSmooth());
            }
        }
    }

    /// <summary>
    /// Turns the guard back to the home rotation, then re-enters Patrol. Patrol guards also take
    /// the spawn rotation, not the one they had before the chase.
    /// </summary>
    IEnumerator RestoreRotationSmooth()
    {
        isRestoringRotation = true;
        // disable agent rotation while we smoothly restore home rotation
        bool prevUpdateRotation = true;
        if (agent != null)
        {
            prevUpdateRotation = agent.updateRotation;
            // Rotation is turned off so the agent does not fight the Slerp below.
            agent.updateRotation = false;
        }

        Quaternion startRot = transform.rotation;
        float elapsed = 0f;

        // If rotationRestoreDuration is 0 or less the loop is skipped and the home rotation is set
        // at once.
        while (elapsed < rotationRestoreDuration)
        {
            elapsed += Time.deltaTime;
            float t = Mathf.Clamp01(elapsed / rotationRestoreDuration);
            transform.rotation = Quaternion.Slerp(startRot, homeRotation, t);
            yield return null;
        }

        transform.rotation = homeRotation;

        // restore agent rotation behavior
        if (agent != null)
        {
            agent.updateRotation = prevUpdateRotation;
            if (isStandingDetector)
            {
                // Standing guards freeze at home; patrolling guards keep isStopped false so the
                // next MoveToNextPoint continues.
                agent.isStopped = true;
            }
        }

        waitTimer = 0f;
        state = NpcState.Patrol;
        isRestoringRotation = false;
        Debug.Log("Resumed patrol/home (rotation restored).");
    }

    // Returns a NavMesh-sampled point directly in front of the provided player
    Vector3 GetPointInFrontOfPlayer(Transform player)
    {
        Vector3 projected = player.position + player.forward * inFrontDistance;
        // keep same y as projection to avoid sampling floors for mid-level targets
        projected.y = player.position.y;

        NavMeshHit hit;
        if (NavMesh.SamplePosition(projected, out hit, navSampleMaxDistance, NavMesh.AllAreas))
        {
            return hit.position;
        }

        // fallback: sample near the player's position
        if (NavMesh.SamplePosition(player.position, out hit, navSampleMaxDistance, NavMesh.AllAreas))
        {
            // Offset is capped at navSampleMaxDistance, e.g. min(1.5, 1.5) = 1.5; the result is
            // not resampled and may be off the mesh.
            return hit.position + player.forward * Mathf.Min(inFrontDistance, navSampleMaxDistance);
        }

        // last fallback: use the player's position
        return player.position;
    }

    // Faces the NPC to the player horizontally
    void FacePlayerImmediate(Transform player)
    {
        Vector3 toTarget = player.position - transform.position;
        // Flattened so the guard yaws only and never tilts toward a crouched or raised player.
        toTarget.y = 0f;
        // Skips LookRotation on a near-zero vector when standing on the player's spot.
        if (toTarget.sqrMagnitude > 0.0001f)
        {
            transform.rotation = Quaternion.LookRotation(toTarget.normalized);
        }
    }

    void FacePlayerSmooth(Transform player, float t)
    {
        Vector3 toTarget = player.position - transform.position;
        toTarget.y = 0f;
        if (toTarget.sqrMagnitude > 0.0001f)
        {
            Quaternion desired = Quaternion.LookRotation(toTarget.normalized);
            transform.rotation = Quaternion.Slerp(transform.rotation, desired, t);
        }
    }

    // ---------------------------
    // VISUAL DEBUG
    // ---------------------------
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.yellow;
        Gizmos.DrawWireSphere(transform.position, viewDistance);

        // FOV cone
        Vector3 leftBoundary = Quaternion.Euler(0, -viewAngle, 0) * transform.forward;
        Vector3 rightBoundary = Quaternion.Euler(0, viewAngle, 0) * transform.forward;

        Gizmos.DrawRay(transform.position, leftBoundary * viewDistance);
        Gizmos.DrawRay(transform.position, rightBoundary * viewDistance);
    }

    public enum MaskCheckMode
    {
        IgnoreIfHas,      // If player has the mask -> don't detect/chase
        OnlyDetectIfHas,  // Only detect/chase if player HAS the mask
        IgnoreNone       // Always detect
    }
}
