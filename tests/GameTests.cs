/*
 * Drives the game scripts through the stub engine. Each test builds a level, feeds the player
 * input contexts or sets state directly, and advances simulated time with Program.Wait or
 * Engine.RunFrame. It then checks positions, stamina, HUD objects, quest text and the active
 * scene. Player controls, pickups, objectives and strikes come first, then the guards' patrol,
 * approach, return and detection rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using MaskType = PlayerController.MaskType;
using Mode = PatrolNpc.MaskCheckMode;

// The scene and the frame loop are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// xUnit makes a new GameTests for every test, so each test gets its own Level.Build() result.
    /// </summary>
    private readonly Level level = Level.Build();
    private PlayerController Player { get { return level.player; } }

    /// <summary>
    /// Runs whole frames until done holds or maxSeconds of simulated time have passed, then checks
    /// done once more, so a condition met on the last frame still counts.
    /// </summary>
    private static bool RunUntil(Func<bool> done, float maxSeconds)
    {
        for (float time = 0f; time < maxSeconds && !done(); time += Program.FrameTime)
        {
            Engine.RunFrame(Program.FrameTime);
        }
        return done();
    }

    private static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.True((expected - actual).magnitude < 0.05f, $"expected {expected}, was {actual}");
    }

    /// <summary>
    /// The one frame after the move lets the scripts react at the new spot.
    /// </summary>
    private void Place(Vector3 position)
    {
        Player.transform.position = position;
        Program.Wait(Program.FrameTime);
    }

    /// <summary>
    /// True only when the entry at index is the single active HUD entry; an index outside the array
    /// asks for all of them to be off.
    /// </summary>
    private bool HudShows(int index)
    {
        for (int i = 0; i < level.maskHud.Length; i++)
        {
            if (level.maskHud[i].activeSelf != (i == index)) return false;
        }
        return true;
    }

    [Fact]
    public void WalkingMovesAtWalkSpeedOnTheGround()
    {
        Player.OnMove(Program.Context(new Vector2(0f, 1f)));
        Program.Wait(1f);

        // One second of forward input ends 3 units along +z, so walking moves 3 units per second.
        Near(new Vector3(0f, 0f, 3f), Player.transform.position);
        Assert.True(Player.GetComponent<CharacterController>().isGrounded);
    }

    [Fact]
    public void LookingTurnsTheBodyAndTiltsTheCameraWithinNinetyDegrees()
    {
        Player.OnLook(Program.Context(new Vector2(10f, 5f)));
        Program.Wait(Program.FrameTime);
        Player.OnLook(Program.Context(new Vector2(0f, 0f)));
        Program.Wait(0.5f);

        // One frame of look input (10, 5) gives 20 degrees of yaw and 10 of pitch, that is 2
        // degrees per unit.
        float yaw = 20f * MathF.PI / 180f;
        Near(new Vector3(MathF.Sin(yaw), 0f, MathF.Cos(yaw)), Player.transform.forward);
        Assert.Equal(MathF.Sin(10f * MathF.PI / 180f), level.cameraTransform.forward.y, 3);

        // At that rate -500 would tilt 1000 degrees down; the camera stops at straight down,
        // forward.y = -1.
        Player.OnLook(Program.Context(new Vector2(0f, -500f)));
        Program.Wait(Program.FrameTime);
        Player.OnLook(Program.Context(new Vector2(0f, 0f)));
        Program.Wait(0.5f);
        Assert.Equal(-1f, level.cameraTransform.forward.y, 3);
    }

    [Fact]
    public void CrouchTogglesHeightCameraAndSpeed()
    {
        CharacterController body = Player.GetComponent<CharacterController>();
        // Crouch is a toggle: one press takes the controller to height 1 and the camera from 1.6
        // to 0.8, and the next press restores both.
        Player.OnCrouch(Program.Context(1f));
        Program.Wait(1f);
        Assert.Equal(1f, body.height, 2);
        Assert.Equal(0.8f, level.cameraTransform.localPosition.y, 2);

        Player.OnMove(Program.Context(new Vector2(0f, 1f)));
        Program.Wait(1f);
        // Crouched, one second forward covers 1.5 units, half the walking speed.
        Assert.Equal(1.5f, Player.transform.position.z, 2);

        Player.OnMove(Program.Context(new Vector2(0f, 0f)));
        Player.OnCrouch(Program.Context(1f));
        Program.Wait(1f);
        Assert.Equal(2f, body.height, 2);
        Assert.Equal(1.6f, level.cameraTransform.localPosition.y, 2);
    }

    [Fact]
    public void SprintingIsFasterAndDrainsStaminaWhichRefillsToTheMaximum()
    {
        Player.OnSprint(Program.Context(1f));
        Program.Wait(1f);
        Assert.Equal(100f, Player.CurrentStamina);

        Player.OnMove(Program.Context(new Vector2(0f, 1f)));
        Program.Wait(1f);
        Assert.True(Player.transform.position.z > 5.9f);
        // One second of sprinting drains 20 stamina, 100 to 80, and the bar shows the fraction 80
        // / 100 = 0.8.
        Assert.Equal(80f, Player.CurrentStamina, 1);
        Assert.Equal(0.8f, level.staminaBar.value, 2);

        Player.OnCrouch(Program.Context(1f));
        Program.Wait(1f);
        // With sprint still held, crouching makes stamina climb from 80 to 90 in a second.
        Assert.Equal(90f, Player.CurrentStamina, 1);

        Player.OnSprint(Program.Context(0f));
        Program.Wait(2f);
        // Two more seconds at that rate would reach 110, but stamina stops at its maximum of 100.
        Assert.Equal(100f, Player.CurrentStamina);
        Assert.Equal(1f, level.staminaBar.value);
    }

    [Fact]
    public void CrosshairHighlightsAPickupInRangeOnly()
    {
        // The same pickup is highlighted from z = 1 but not from z = 0.5 or after a 90 degree
        // turn; highlighted means a yellow crosshair plus the interaction text.
        Place(new Vector3(0f, 0f, 1f));
        Assert.Equal(Color.yellow, level.crosshair.color);
        Assert.True(level.interactionText.activeSelf);

        Place(new Vector3(0f, 0f, 0.5f));
        Assert.Equal(Color.white, level.crosshair.color);
        Assert.False(level.interactionText.activeSelf);

        Place(new Vector3(0f, 0f, 1f));
        Player.transform.rotation = Quaternion.Euler(0f, 90f, 0f);
        Program.Wait(Program.FrameTime);
        Assert.Equal(Color.white, level.crosshair.color);
        Assert.False(level.interactionText.activeSelf);
    }

    [Fact]
    public void InteractWearsAMaskAndSwapsTheWornOneForTheNext()
    {
        Program.Wait(Program.FrameTime);
        // With no pickup in view, interacting changes nothing and HUD entry 3 is the one shown.
        Player.OnInteract(Program.Context(1f));
        Assert.Equal(MaskType.None, Player.CurrentMask);
        Assert.True(HudShows(3));

        Place(new Vector3(0f, 0f, 1f));
        Player.OnInteract(Program.Context(1f));
        Program.Wait(0.1f);
        Assert.Equal(MaskType.Worker, Player.CurrentMask);
        Assert.True(HudShows(1));
        Assert.Equal(Color.white, level.crosshair.color);

        // Taking a second mask while wearing one swaps them: the Worker mask is dropped and is the
        // only collider within 0.1 of (0, 0.5, 15).
        Place(new Vector3(0f, 0f, 14f));
        Player.OnInteract(Program.Context(1f));
        Program.Wait(Program.FrameTime);
        Assert.Equal(MaskType.Doctor, Player.CurrentMask);
        Assert.True(HudShows(0));
        Collider[] dropped = Physics.OverlapSphere(new Vector3(0f, 0.5f, 15f), 0.1f, ~0);
        Assert.Equal(MaskType.Worker, Assert.Single(dropped).GetComponent<MaskItem>().maskType);
    }

    [Fact]
    public void TakingTheBriefcaseTurnsTheFinalPointOn()
    {
        Place(new Vector3(0f, 0f, 5.5f));
        Assert.False(level.questTargets[2].activeSelf);

        Player.OnInteract(Program.Context(1f));
        Assert.True(Player.HasBriefcase);
        Assert.True(level.questTargets[2].activeSelf);
    }

    [Fact]
    public void ObjectivesAdvanceOnlyInOrder()
    {
        // At (0, 0, 12) with nothing done the middle spot does not count; the right-hand marker at
        // x = 3 must come first.
        Place(new Vector3(0f, 0f, 12f));
        Assert.Equal("Objective: Step on the marker to the right", level.questText.text);

        Place(new Vector3(3f, 0f, 12f));
        Assert.Equal("Objective: Step on the middle marker", level.questText.text);
        Place(new Vector3(0f, 0f, 12f));
        // Target 2 is switched on by hand here, as taking the briefcase does, before the last
        // marker at x = -3.
        level.questTargets[2].SetActive(true);
        Place(new Vector3(-3f, 0f, 12f));
        Assert.Equal("All Objectives Complete!", level.questText.text);
        Assert.Equal(Color.greenYellow, level.questText.color);
    }

    [Fact]
    public void StrikesLightExclamationsAndThreeEndTheGame()
    {
        Program.Wait(Program.FrameTime);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        // Strikes are written straight to triggerMeter; each lights one exclamation, and the third
        // loads GameOverScene and unlocks and shows the cursor.
        Player.triggerMeter = 1;
        Program.Wait(Program.FrameTime);
        Player.triggerMeter = 2;
        Program.Wait(Program.FrameTime);
        Assert.True(level.exclamations[0].activeSelf && level.exclamations[1].activeSelf);
        Assert.False(level.exclamations[2].activeSelf);

        Player.triggerMeter = 3;
        Program.Wait(Program.FrameTime);
        Assert.Equal("GameOverScene", SceneManager.GetActiveScene().name);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void PatrolGuardWalksItsPointsBackAndForthPausingAtEach()
    {
        // Each frame notes the route point the guard stands on exactly, starting a new visit only
        // when the index changes and adding the frame time to that visit's pause.
        List<int> visits = new List<int>();
        List<float> pauses = new List<float>();
        for (int frame = 0; frame < 18 * 60; frame++)
        {
            Engine.RunFrame(Program.FrameTime);
            for (int i = 0; i < level.patrolRoute.childCount; i++)
            {
                if (level.patrolRoute.GetChild(i).position.Equals(level.patrolGuard.transform.position))
                {
                    if (visits.Count == 0 || visits[visits.Count - 1] != i)
                    {
                        visits.Add(i);
                        pauses.Add(0f);
                    }
                    pauses[pauses.Count - 1] += Program.FrameTime;
                }
            }
        }

        // The route is walked 0, 1, 2, then back 1, 0, with at least 2 seconds at each of the
        // first four stops.
        Assert.Equal(new[] { 0, 1, 2, 1, 0 }, visits.GetRange(0, 5));
        Assert.All(pauses.GetRange(0, 4), pause => Assert.True(pause >= 2f, $"paused {pause} s"));

        // A route of one point: the guard stays at it.
        Level single = Level.Build();
        // Detaching index 2 before index 1 keeps both indices valid; removing 1 first would shift
        // the old 2 down and make GetChild(2) out of range.
        single.patrolRoute.GetChild(2).parent = null;
        single.patrolRoute.GetChild(1).parent = null;
        Program.Wait(4f);
        Near(new Vector3(-6f, 0f, 20f), single.patrolGuard.transform.position);
    }

    [Fact]
    public void SpottingGuardApproachesStrikesOnceWaitsAndReturnsHome()
    {
        PatrolNpc guard = level.patrolGuard;
        Quaternion home = guard.transform.rotation;
        Canvas canvas = guard.GetComponentInChildren<Canvas>();
        Place(new Vector3(0f, 0f, 16f));

        Assert.True(RunUntil(() => Player.triggerMeter == 1, 5f));
        // Spotted at z = 16, the guard strikes once and stops 1.5 units short, at z = 17.5, facing
        // -z toward the player.
        Near(new Vector3(0f, 0f, 17.5f), guard.transform.position);
        Near(new Vector3(0f, 0f, -1f), guard.transform.forward);
        Assert.True(canvas.enabled && guard.susCanvas.activeSelf);

        // Stands where the returning guard would see it.
        Player.transform.position = new Vector3(-3f, 0f, 19f);
        // The canvas is still on 2.9 seconds after the move and off by 3.1, so the wait lasts
        // about 3 seconds.
        Program.Wait(2.9f);
        Assert.True(canvas.enabled);
        Program.Wait(0.2f);
        Assert.False(canvas.enabled || guard.susCanvas.activeSelf);

        // Seeing the player beside its path on the way home must not add a strike.
        Assert.True(RunUntil(() => guard.transform.rotation.Equals(home) || Player.triggerMeter > 1, 5f));
        Assert.Equal(1, Player.triggerMeter);
        Near(new Vector3(-6f, 0f, 20f), guard.transform.position);
    }

    [Fact]
    public void StandingGuardApproachesThenStopsAtHome()
    {
        PatrolNpc guard = level.standingGuard;
        guard.maskCheckMode = Mode.IgnoreNone;
        // Turning home at once must not block the next return.
        guard.rotationRestoreDuration = 0f;
        Quaternion home = guard.transform.rotation;
        // Each round the guard stops 1.5 units short of the player, then with the player far away
        // is back at (0, 0, 36) within 8 seconds, facing exactly home, with its agent stopped.
        for (int strikes = 1; strikes <= 2; strikes++)
        {
            Place(new Vector3(3f, 0f, 30f));
            Assert.True(RunUntil(() => Player.triggerMeter == strikes, 3f));
            Near(new Vector3(3f, 0f, 31.5f), guard.transform.position);

            Player.transform.position = new Vector3(30f, 0f, 0f);
            Program.Wait(8f);
            Near(new Vector3(0f, 0f, 36f), guard.transform.position);
            Assert.Equal(home, guard.transform.rotation);
            Assert.True(guard.GetComponent<UnityEngine.AI.NavMeshAgent>().isStopped);
        }
    }

    [Fact]
    public void GizmoDrawsTheViewSphereAndConeEdges()
    {
        Program.Wait(Program.FrameTime);
        TextWriter console = Console.Out;
        StringWriter drawn = new StringWriter();
        // The gizmo drawing is read from Console.Out, swapped for a StringWriter around the call
        // and put back after.
        Console.SetOut(drawn);
        level.patrolGuard.gameObject.SendMessage("OnDrawGizmosSelected");
        Console.SetOut(console);

        Assert.Contains("wire sphere at (-6.00, 0.00, 20.00), radius 8.00", drawn.ToString());
        // Both cone edges are 8 long, the sphere's radius: 8 · cos 45° ≈ 5.66 on each axis, so
        // they lie 45 degrees either side of +x.
        Assert.Contains("along (5.66, 0.00, 5.66)", drawn.ToString());
        Assert.Contains("along (5.66, 0.00, -5.66)", drawn.ToString());
    }

    [Theory]
    [InlineData(Mode.IgnoreIfHas, MaskType.Doctor, false)]
    [InlineData(Mode.IgnoreIfHas, MaskType.Worker, true)]
    [InlineData(Mode.IgnoreIfHas, MaskType.None, true)]
    [InlineData(Mode.OnlyDetectIfHas, MaskType.Doctor, true)]
    [InlineData(Mode.OnlyDetectIfHas, MaskType.Worker, false)]
    [InlineData(Mode.OnlyDetectIfHas, MaskType.None, false)]
    [InlineData(Mode.IgnoreNone, MaskType.Doctor, true)]
    [InlineData(Mode.IgnoreNone, MaskType.Worker, true)]
    [InlineData(Mode.IgnoreNone, MaskType.None, true)]
    public void MaskCheckModeDecidesWhetherTheDoctorCheckingGuardSpots(Mode mode, MaskType worn, bool spotted)
    {
        level.patrolGuard.maskCheckMode = mode;
        // SetField writes the private currentMask directly; the table shows this guard keys on the
        // Doctor mask.
        Engine.SetField(Player, "currentMask", worn);
        Place(new Vector3(0f, 0f, 16f));
        Program.Wait(2f);
        Assert.Equal(spotted ? 1 : 0, Player.triggerMeter);
    }

    [Theory]
    [InlineData(3f, 30f, true)]
    [InlineData(3f, 27.5f, false)]
    [InlineData(6f, 33f, false)]
    [InlineData(0f, 29f, false)]
    public void DetectionNeedsRangeViewAngleAndLineOfSight(float x, float z, bool spotted)
    {
        level.standingGuard.maskCheckMode = Mode.IgnoreNone;
        // Distances from the home at (0, 0, 36): (3, 30) is 6.7 and spotted; (3, 27.5) is 9.0; (6,
        // 33) is also 6.7 and (0, 29) is 7.0 straight along z, yet neither is spotted.
        Place(new Vector3(x, 0f, z));
        Program.Wait(1.5f);
        Assert.Equal(spotted ? 1 : 0, Player.triggerMeter);
    }
}
