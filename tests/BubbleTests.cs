/*
 * Checks that a hidden bubble, shown after the main camera went missing for a frame, turns to face
 * the same way as the camera and hides again.
 */
using UnityEngine;
using Xunit;

public class BubbleTests
{
    [Fact]
    public void ShownBubbleTurnsToACameraThatAppearsLateAndTurns()
    {
        MainScene scene = MainScene.Load();
        GameObject bubble = scene.Bubble.transform.Find("Bubble").gameObject;
        Assert.False(bubble.activeSelf);
        // Camera.main finds only cameras tagged MainCamera, so for this one step there is no main
        // camera.
        scene.Camera.tag = "Untagged";
        Engine.Step(Host.FrameTime);
        scene.Camera.tag = "MainCamera";

        scene.Bubble.Show();
        scene.Camera.transform.LookAt(new Vector3(5f, 3f, 2f), Vector3.up);
        Engine.Step(Host.FrameTime);
        Engine.Step(Host.FrameTime);
        Assert.True(bubble.activeSelf);
        Support.Near(scene.Camera.transform.rotation * Vector3.forward, scene.Bubble.transform.rotation * Vector3.forward);
        Support.Near(scene.Camera.transform.rotation * Vector3.up, scene.Bubble.transform.rotation * Vector3.up);

        scene.Bubble.Hide();
        Assert.False(bubble.activeSelf);
    }
}
