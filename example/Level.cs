/*
 * Builds the playable scene in code and returns a Level that holds every object a caller needs to
 * read or drive. Build first empties the scene and names it, then creates the player, the HUD, the
 * pickups and the quest markers. Next it copies those objects into the player's fields by name,
 * then adds the patrol route, the two guards and a wall. The small static helpers each make one
 * kind of object, and Mask builds on Pickup. Every position is in world units along the player's
 * starting axes.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.UI;

/// <summary>
/// Builds the level in code, as the game's scene holds it, and wires the inspector fields. The
/// player starts at the origin facing +z (x is to its right); see README.md for the layout.
/// </summary>
public class Level
{
    /// <summary>
    /// Guard turns these layer numbers into bitmasks with 1 &lt;&lt; layer, so layer 8 becomes 256
    /// and layer 9 becomes 512.
    /// </summary>
    public const int PlayerLayer = 8;
    public const int ObstacleLayer = 9;

    public PlayerController player;
    public Transform cameraTransform;
    public Image crosshair;
    public GameObject interactionText;
    /// <summary>The mask HUD objects: doctor, worker, police, none.</summary>
    public GameObject[] maskHud;
    public GameObject[] exclamations;
    public TextMeshProUGUI questText;
    public Slider staminaBar;
    public GameObject workerMask;
    public GameObject doctorMask;
    public GameObject briefcase;
    public GameObject[] questTargets;
    public PatrolNpc patrolGuard;
    public Transform patrolRoute;
    public PatrolNpc standingGuard;
    public GameObject wall;

    public static Level Build()
    {
        // This must run before any object is made, because it clears the scene's object, coroutine
        // and start lists. It also names the scene "Level", the name Program compares against to
        // notice that another scene has been loaded.
        Engine.NewScene("Level");
        Level level = new Level();

        GameObject playerObject = new GameObject("Player") { layer = PlayerLayer };
        level.player = playerObject.AddComponent<PlayerController>();
        // Eye height: the camera is a child at local y 1.6, so it moves and turns with the player.
        level.cameraTransform = Child("Camera", playerObject.transform, new Vector3(0f, 1.6f, 0f)).transform;
        level.crosshair = new GameObject("Crosshair").AddComponent<Image>();
        // Every HUD object starts inactive. Program's status line reports which mask HUD and which
        // exclamations are active.
        level.interactionText = Hud("InteractionText");
        level.maskHud = new[] { Hud("DoctorMaskUI"), Hud("WorkerMaskUI"), Hud("PoliceMaskUI"), Hud("NoMaskUI") };
        level.exclamations = new[] { Hud("Exclamation1"), Hud("Exclamation2"), Hud("Exclamation3") };
        level.questText = new GameObject("QuestText").AddComponent<TextMeshProUGUI>();

        GameObject bar = new GameObject("StaminaBar");
        level.staminaBar = bar.AddComponent<Slider>();
        bar.AddComponent<StaminaBar>();

        // The pickups sit straight ahead on +z at z 4, 8 and 17, at y 1.6, the same height as the
        // camera, so looking level lines them up with the crosshair.
        level.workerMask = Mask("WorkerMask", PlayerController.MaskType.Worker, new Vector3(0f, 1.6f, 4f));
        level.briefcase = Pickup("Briefcase", new Vector3(0f, 1.6f, 8f));
        level.doctorMask = Mask("DoctorMask", PlayerController.MaskType.Doctor, new Vector3(0f, 1.6f, 17f));

        // The markers lie across z 12 at x 3, 0 and -3. Since +x is the player's right, index 0 is
        // the right marker, 1 the middle and 2 the left, the order the quest texts below use.
        level.questTargets = new[]
        {
            QuestTarget("QuestTarget_0", new Vector3(3f, 0f, 12f)),
            QuestTarget("QuestTarget_1", new Vector3(0f, 0f, 12f)),
            QuestTarget("QuestTarget_2", new Vector3(-3f, 0f, 12f))
        };

        PlayerController player = level.player;
        // SetField finds the field by reflection, private ones included. If a name here does not
        // match a field, GetField returns null and the call throws NullReferenceException.
        Engine.SetField(player, "cameraTransform", level.cameraTransform);
        Engine.SetField(player, "crosshairImage", level.crosshair);
        Engine.SetField(player, "interactionText", level.interactionText);
        Engine.SetField(player, "doctorMaskUI", level.maskHud[0]);
        Engine.SetField(player, "workerMaskUI", level.maskHud[1]);
        Engine.SetField(player, "policeMaskUI", level.maskHud[2]);
        Engine.SetField(player, "noMaskUI", level.maskHud[3]);
        // These three are public fields, so they are assigned directly instead of through
        // SetField.
        player.exclamation1 = level.exclamations[0];
        player.exclamation2 = level.exclamations[1];
        player.exclamation3 = level.exclamations[2];
        Engine.SetField(player, "questText", level.questText);
        Engine.SetField(player, "questDescriptions", new List<string>
        {
            "Step on the marker to the right",
            "Step on the middle marker",
            "Bring the briefcase to the marker on the left"
        });
        // The left marker, index 2, is the one the third description asks for the briefcase to be
        // brought to.
        Engine.SetField(player, "finalPointObject", level.questTargets[2]);
        // These are inactive templates at the origin and not pickups in play; see Prefab.
        Engine.SetField(player, "doctorMaskPrefab", Prefab("DoctorMask", PlayerController.MaskType.Doctor));
        Engine.SetField(player, "workerMaskPrefab", Prefab("WorkerMask", PlayerController.MaskType.Worker));
        Engine.SetField(player, "guardMaskPrefab", Prefab("GuardMask", PlayerController.MaskType.Guard));

        // Route points are children at local x -6, 0 and 6, so in world space they lie at (-6, 0,
        // 20), (0, 0, 20) and (6, 0, 20).
        level.patrolRoute = new GameObject("PatrolRoute").transform;
        level.patrolRoute.position = new Vector3(0f, 0f, 20f);
        Child("Point0", level.patrolRoute, new Vector3(-6f, 0f, 0f));
        Child("Point1", level.patrolRoute, new Vector3(0f, 0f, 0f));
        Child("Point2", level.patrolRoute, new Vector3(6f, 0f, 0f));
        // The patrol guard starts on Point0, and yaw 90 turns it to face +x, toward Point1.
        level.patrolGuard = Guard("PatrolGuard", new Vector3(-6f, 0f, 20f), 90f);
        level.patrolGuard.patrolPointsParent = level.patrolRoute;
        level.patrolGuard.maskToCheck = PlayerController.MaskType.Doctor;
        level.patrolGuard.maskCheckMode = PatrolNpc.MaskCheckMode.IgnoreIfHas;

        // Yaw 180 makes this guard face -z, back toward the start. The wall at z 32 stands between
        // it and the player's approach.
        level.standingGuard = Guard("StandingGuard", new Vector3(0f, 0f, 36f), 180f);
        level.standingGuard.maskToCheck = PlayerController.MaskType.Doctor;
        level.standingGuard.maskCheckMode = PatrolNpc.MaskCheckMode.OnlyDetectIfHas;
        // The wall's layer matches the obstacleLayer mask that Guard gives each guard.
        level.wall = new GameObject("Wall") { layer = ObstacleLayer };
        level.wall.transform.position = new Vector3(0f, 1f, 32f);
        // The box is 2 wide, 2 high and 0.5 deep, centred at y 1, so it spans y 0 to 2.
        level.wall.AddComponent<BoxCollider>().size = new Vector3(2f, 2f, 0.5f);
        return level;
    }

    private static GameObject Child(string name, Transform parent, Vector3 localPosition)
    {
        GameObject child = new GameObject(name);
        // The parent is set before localPosition, so the offset is measured from the parent.
        child.transform.parent = parent;
        child.transform.localPosition = localPosition;
        return child;
    }

    private static GameObject Hud(string name)
    {
        GameObject hud = new GameObject(name);
        hud.SetActive(false);
        return hud;
    }

    private static GameObject Pickup(string name, Vector3 position)
    {
        // The tag and the solid 0.4-unit box are shared by every pickup, masks included, since
        // Mask calls this.
        GameObject pickup = new GameObject(name) { tag = "PickupObj" };
        pickup.transform.position = position;
        pickup.AddComponent<BoxCollider>().size = new Vector3(0.4f, 0.4f, 0.4f);
        pickup.AddComponent<PickupScript>();
        return pickup;
    }

    private static GameObject Mask(string name, PlayerController.MaskType maskType, Vector3 position)
    {
        GameObject mask = Pickup(name, position);
        // A mask is a Pickup that also carries a MaskItem naming which mask it is.
        mask.AddComponent<MaskItem>().maskType = maskType;
        return mask;
    }

    /// <summary>A template for Instantiate, kept out of play.</summary>
    private static GameObject Prefab(string name, PlayerController.MaskType maskType)
    {
        GameObject prefab = Mask(name, maskType, Vector3.zero);
        // Inactive, so the frame loop skips its components and it takes no part in play.
        prefab.SetActive(false);
        return prefab;
    }

    /// <summary>A low trigger box, under the crosshair's height.</summary>
    private static GameObject QuestTarget(string name, Vector3 position)
    {
        GameObject target = new GameObject(name);
        target.transform.position = position;
        BoxCollider box = target.AddComponent<BoxCollider>();
        // The centre at 0.25 and the height of 0.5 make the box span y 0 to 0.5 over a 2 by 2
        // footprint. A trigger does not block movement.
        box.center = new Vector3(0f, 0.25f, 0f);
        box.size = new Vector3(2f, 0.5f, 2f);
        box.isTrigger = true;
        return target;
    }

    private static PatrolNpc Guard(string name, Vector3 position, float yaw)
    {
        GameObject guard = new GameObject(name);
        guard.transform.position = position;
        // Quaternion.Euler(0, yaw, 0) turns about +y only. Yaw 0 faces +z and 90 faces +x.
        guard.transform.rotation = Quaternion.Euler(0f, yaw, 0f);
        guard.AddComponent<NavMeshAgent>();
        guard.AddComponent<Animator>();
        guard.AddComponent<AudioSource>();
        // Program's status line finds this Canvas with GetComponentInChildren to report whether it
        // is enabled.
        Child("Canvas", guard.transform, new Vector3(0f, 2.2f, 0f)).AddComponent<Canvas>();
        PatrolNpc npc = guard.AddComponent<PatrolNpc>();
        npc.playerLayer = 1 << PlayerLayer;
        npc.obstacleLayer = 1 << ObstacleLayer;
        npc.susCanvas = Child("SusIcon", guard.transform, new Vector3(0f, 2.5f, 0f));
        // AudioSource.PlayClipAtPoint prints the clip's name, so "sus" is the text that appears on
        // the console.
        npc.susClip = new AudioClip { name = "sus" };
        return npc;
    }
}
