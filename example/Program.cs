/*
 * Drives the level from standard input: one command per line, mapped onto the player's input
 * callbacks, and frames advance only through look and wait. The loop stops on quit, at the end of
 * input, or once a frame has loaded a scene other than "Level". wait prints one status line built
 * from the objects that Level holds.
 */
using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

/// <summary>
/// The start: does the host's part, as Unity's scene and Input System would. Builds the level,
/// turns commands read from standard input into the player's input callbacks, and runs frames.
/// </summary>
public static class Program
{
    /// <summary>
    /// 60 frames per simulated second.
    /// </summary>
    public const float FrameTime = 1f / 60f;
    private const string Commands =
        "commands: move X Y | look X Y | crouch | sprint on | sprint off | interact | wait S | gizmos | quit";

    public static void Main()
    {
        // Status uses format strings such as :F1 and :F2, which follow the current culture, so
        // this makes its decimals print with a point.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        Level level = Level.Build();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            // Runs of spaces count as one separator, so a blank or all-space line gives no words
            // and is skipped.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            if (words[0] == "quit") return;
            if (!Run(level, words)) Console.WriteLine(Commands);

            // Checked after every command, because look and wait run frames, and a frame that asks
            // for another scene switches to it at its end.
            string scene = SceneManager.GetActiveScene().name;
            if (scene != "Level")
            {
                Console.WriteLine("Loaded scene: " + scene);
                return;
            }
        }
    }

    /// <summary>Carries out one command; false if it is unknown or malformed.</summary>
    private static bool Run(Level level, string[] words)
    {
        PlayerController player = level.player;
        float x = 0f;
        float y = 0f;
        // The second argument is checked only when exactly three words are given, and both must
        // parse. For "move 1", pair is false, so the move case falls through to default and the
        // usage line is printed.
        bool pair = words.Length == 3 && Number(words[1], out x) && Number(words[2], out y);
        switch (words[0])
        {
            case "move" when pair:
                // No frame runs here: the new move value takes effect during later frames, such as
                // those of wait.
                player.OnMove(Context(new Vector2(x, y)));
                return true;
            case "look" when pair:
                player.OnLook(Context(new Vector2(x, y)));
                // The look value is held for exactly one frame and then reset to zero, so it acts
                // like a single mouse movement rather than a steady turn.
                Engine.RunFrame(FrameTime);
                player.OnLook(Context(new Vector2(0f, 0f)));
                return true;
            case "crouch" when words.Length == 1:
                player.OnCrouch(Context(1f));
                return true;
            case "sprint" when words.Length == 2 && (words[1] == "on" || words[1] == "off"):
                player.OnSprint(Context(words[1] == "on" ? 1f : 0f));
                return true;
            case "interact" when words.Length == 1:
                player.OnInteract(Context(1f));
                return true;
            case "wait" when words.Length == 2 && Number(words[1], out float seconds):
                // No status line is printed if the wait ended because another scene loaded.
                if (Wait(seconds)) Console.WriteLine(Status(level));
                return true;
            case "gizmos" when words.Length == 1:
                level.patrolGuard.gameObject.SendMessage("OnDrawGizmosSelected");
                level.standingGuard.gameObject.SendMessage("OnDrawGizmosSelected");
                return true;
            default:
                return false;
        }
    }

    /// <summary>Runs frames for the given seconds; false if another scene is loaded on the way.</summary>
    public static bool Wait(float seconds)
    {
        // The frame count is seconds / FrameTime rounded to the nearest integer: wait 1 runs 60
        // frames, wait 0.01 runs 1 (0.6 rounds up), and wait 0.005 runs none (0.3 rounds down).
        for (int frame = 0; frame < Math.Round(seconds / FrameTime); frame++)
        {
            Engine.RunFrame(FrameTime);
            // Stops right after the frame that switched scenes, so no frames run in the new one.
            if (SceneManager.GetActiveScene().name != "Level") return false;
        }
        return true;
    }

    public static InputAction.CallbackContext Context(object value)
    {
        // Every context is marked performed.
        return new InputAction.CallbackContext(value, true);
    }

    private static bool Number(string word, out float value)
    {
        return float.TryParse(word, NumberStyles.Float, CultureInfo.InvariantCulture, out value);
    }

    /// <summary>One line of what the screen shows.</summary>
    private static string Status(Level level)
    {
        PlayerController player = level.player;
        CharacterController body = player.GetComponent<CharacterController>();
        Vector3 facing = player.transform.forward;
        Vector3 view = level.cameraTransform.forward;
        // The name of the first active mask HUD object, or "-" when none is active.
        string hud = level.maskHud.FirstOrDefault(o => o.activeSelf)?.name ?? "-";
        // One character per exclamation, "!" if active and "." if not, so "!.." means only the
        // first is shown.
        string lit = string.Concat(level.exclamations.Select(o => o.activeSelf ? "!" : "."));
        // Yaw is atan2(x, z) of the body's forward, so +z reads 0 and +x reads 90. Pitch is
        // asin(-y) of the view, so looking down is positive. The clamp keeps rounding past ±1 from
        // giving NaN.
        string status = $"player {player.transform.position} yaw {Degrees(MathF.Atan2(facing.x, facing.z)):F1} pitch {Degrees(MathF.Asin(Math.Clamp(-view.y, -1f, 1f))):F1}"
            + $" height {body.height:F2} camera {level.cameraTransform.localPosition.y:F2} stamina {level.staminaBar.value:F2}"
            + $" | crosshair {level.crosshair.color} text {(level.interactionText.activeSelf ? "on" : "off")} hud {hud}"
            + $" | {level.questText.text} | strikes {player.triggerMeter} {lit} briefcase {(player.HasBriefcase ? "yes" : "no")}";
        foreach (PatrolNpc guard in new[] { level.patrolGuard, level.standingGuard })
        {
            string walking = guard.GetComponent<Animator>().GetBool("isWalking") ? "walking" : "still";
            string canvas = guard.GetComponentInChildren<Canvas>().enabled ? "on" : "off";
            status += $" | {guard.name} {guard.transform.position} {walking} canvas {canvas}";
        }
        return status;
    }

    private static float Degrees(float radians)
    {
        return radians * 180f / MathF.PI;
    }
}
