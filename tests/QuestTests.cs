/*
 * Drives the main scene frame by frame and checks quest interaction from outside: proximity
 * prompts and glow, the E-key hold with progress text, animation and sound, completion effects,
 * and room tagging of the unlocked item. Each test starts with Support.StartMain, changes
 * positions or key state, then advances the engine before asserting.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using Xunit;

public class QuestTests
{
    /// <summary>
    /// Cached property ID for reading the quest material's emission colour.
    /// </summary>
    private static readonly int EmissionColor = Shader.PropertyToID("_EmissionColor");

    [Fact]
    public void HoldingEOnAnUnlockedQuestCompletesIt()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[1];
        var animator = scene.Player.GetComponent<Animator>();
        var sound = scene.Player.GetComponent<AudioSource>();
        // Copies the second quest's private interaction sound into the first quest's interaction
        // before the player enters it.
        scene.Quests[0].Interaction.Set("interactionSound", Support.Field<AudioClip>(quest.Interaction, "interactionSound"));
        Support.Enter(scene, scene.Quests[0]);
        Support.Unlock(scene, quest);
        Assert.Equal("Удерживайте E", quest.TooltipText.text);

        Keyboard.current.eKey.isPressed = true;
        Engine.Step(Host.FrameTime);
        // One held frame appends a percentage to the hold prompt and starts the button-pushing
        // animation; sound is checked only after a second frame.
        Assert.Equal("Удерживайте E... 10%", quest.TooltipText.text);
        Assert.True(animator.GetBool("ButtonPushing"));
        Engine.Step(Host.FrameTime);
        Assert.True(sound.isPlaying);
        // Steps frames until the interaction reports completion, then checks the completion
        // effects on quest, scene and manager.
        Host.StepUntil(() => quest.Interaction.IsCompleted, 15);

        Assert.True(animator.GetBool("Victory"));
        Assert.False(sound.isPlaying);
        Assert.False(quest.Tooltip.activeSelf);
        Assert.False(quest.Clean.activeSelf);
        Assert.True(quest.Pranked.activeSelf);
        Assert.True(scene.Advert.activeSelf);
        Assert.Equal(1, scene.Manager.CompletedCount);
        Assert.Equal(50f, scene.Manager.ProgressPercent);

        // Walking away and re-entering a completed quest must not bring its tooltip back.
        scene.Player.transform.position = new Vector3(0f, 1f, -3f);
        Engine.Step(Host.FrameTime);
        Support.Enter(scene, quest);
        Assert.False(quest.Tooltip.activeSelf);
    }

    [Fact]
    public void EnteringShowsTheLockedPromptAndGlowAboveTheObjectAndLeavingClearsThem()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[0];
        Support.Enter(scene, quest);

        Assert.True(quest.Tooltip.activeSelf);
        Assert.Equal("Используйте предмет", quest.TooltipText.text);
        // Standing near a quest gives its material a warm emission scaled by 0.3; leaving resets
        // it to black.
        Assert.Equal(new Color(1f, 0.9f, 0.3f, 1f) * 0.3f, quest.Material.GetColor(EmissionColor));
        Transform camera = scene.Camera.transform;
        var aboveIdCollider = new Vector3(-2f, 2f, 5f);
        // The tooltip sits 0.2 units from the point above the item, toward the camera, and copies
        // the camera's rotation so it faces the viewer.
        Support.Near(aboveIdCollider + (camera.position - aboveIdCollider).normalized * 0.2f, quest.Tooltip.transform.position);
        Assert.Equal(camera.rotation, quest.Tooltip.transform.rotation);

        scene.Player.transform.position = new Vector3(0f, 1f, -3f);
        Engine.Step(Host.FrameTime);
        Assert.False(quest.Tooltip.activeSelf);
        Assert.Equal(Color.black, quest.Material.GetColor(EmissionColor));
    }

    [Fact]
    public void HoldingWhileLockedDoesNothingAndAnEarlyReleaseResets()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[0];
        var sound = scene.Player.GetComponent<AudioSource>();
        Support.Enter(scene, quest);
        Keyboard.current.eKey.isPressed = true;
        Engine.Step(Host.FrameTime);
        Engine.Step(Host.FrameTime);
        // While locked, two held frames leave progress at zero and the locked prompt unchanged,
        // with no sound.
        Assert.Equal(0f, quest.Interaction.HoldProgress);
        Assert.Equal("Используйте предмет", quest.TooltipText.text);
        Assert.False(sound.isPlaying);

        Keyboard.current.eKey.isPressed = false;
        Support.Unlock(scene, quest);
        Keyboard.current.eKey.isPressed = true;
        Engine.Step(Host.FrameTime);
        Engine.Step(Host.FrameTime);
        Assert.True(sound.isPlaying);
        Keyboard.current.eKey.isPressed = false;
        Engine.Step(Host.FrameTime);
        // Releasing before completion drops progress to zero, restores the plain hold prompt and
        // stops the sound.
        Assert.Equal(0f, quest.Interaction.HoldProgress);
        Assert.Equal("Удерживайте E", quest.TooltipText.text);
        Assert.False(sound.isPlaying);
        Assert.False(quest.Interaction.IsCompleted);
    }

    [Fact]
    public void TheUnlockedIdColliderTakesTheRoomTagUntilItLeavesTheRoom()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[0];
        Engine.Step(Host.FrameTime);
        Assert.Null(quest.Interaction.CurrentRoomTag);

        Support.Unlock(scene, quest);
        Assert.Equal("Kitchen", quest.Interaction.CurrentRoomTag);
        // Moving the item far outside the room clears its tag after one frame.
        quest.Interaction.transform.position = new Vector3(-2f, 1f, 20f);
        Engine.Step(Host.FrameTime);
        Assert.Null(quest.Interaction.CurrentRoomTag);
    }
}
