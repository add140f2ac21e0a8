/*
 * Scene helpers shared by the tests; StartMain and Enter each advance the engine one frame after
 * changing the scene.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

internal static class Support
{
    public static MainScene StartMain()
    {
        MainScene scene = MainScene.Load();
        Engine.Step(Host.FrameTime);
        return scene;
    }

    public static void Enter(MainScene scene, Quest quest)
    {
        scene.Player.transform.position = quest.PlayerSpot;
        Engine.Step(Host.FrameTime);
    }

    /// <summary>
    /// Unlocks by standing at the quest spot, aiming the camera at the item and dragging the
    /// quest's icon to the screen centre, where the camera now looks.
    /// </summary>
    public static void Unlock(MainScene scene, Quest quest)
    {
        Enter(scene, quest);
        scene.Camera.transform.LookAt(quest.Interaction.transform.position, Vector3.up);
        Host.Drag(quest.Icon, Host.ScreenCentre);
    }

    /// <summary>
    /// Reads a private instance field by reflection; a wrong name makes GetField return null and
    /// the call throw.
    /// </summary>
    public static T Field<T>(object target, string name) =>
        (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);

    public static List<string> Items(PlayerInventory inventory) => Field<List<string>>(inventory, "items");

    public static void Near(Vector3 expected, Vector3 actual)
    {
        // Vectors match when within a thousandth of a unit.
        Assert.True((expected - actual).magnitude < 1e-3f, $"expected {expected}, got {actual}");
    }
}
