/*
 * Follows the neighbour's side of the quests. QuestManager counts a quest once the neighbour
 * reaches its target after the player has completed it, and shows the counted share as a
 * percentage. When all are counted, the neighbour, player and music are halted, the victory video
 * plays and the win menu opens. Duplicate marks, resets and late registrations are checked too.
 */
using TMPro;
using UnityEngine;
using UnityEngine.AI;
using UnityEngine.Video;
using Xunit;

public class NeighborTests
{
    private static void CompleteBoth(MainScene scene)
    {
        foreach (Quest quest in scene.Quests)
            scene.Manager.MarkCompleted(quest.Interaction);
    }

    private static void NeighborWalksInto(MainScene scene, Quest quest)
    {
        // Stepping one frame after the move lets the scene react to the neighbour at the target.
        scene.Neighbor.transform.position = quest.NeighborTarget;
        Engine.Step(Host.FrameTime);
    }

    [Fact]
    public void TheNeighbourFallingForBothPranksEndsInTheWinMenu()
    {
        // The cursor starts locked and hidden so the test can see the win menu free it.
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;
        MainScene scene = Support.StartMain();
        CompleteBoth(scene);

        NeighborWalksInto(scene, scene.Quests[0]);
        Assert.Equal("50%", scene.Progress.text);
        Assert.True(scene.Manager.IsNeighborCompleted(scene.Quests[0].Interaction));
        Assert.False(scene.Quests[0].NeighborSpot.activeSelf);

        NeighborWalksInto(scene, scene.Quests[1]);
        Assert.Equal("100%", scene.Progress.text);
        Assert.False(scene.Music.GetComponent<AudioSource>().isPlaying);
        Assert.True(scene.Neighbor.GetComponent<NavMeshAgent>().isStopped);
        Assert.True(scene.Player.GetComponent<Rigidbody>().isKinematic);
        Assert.True(scene.Player.GetComponent<Animator>().GetBool("Victory"));

        Host.StepUntil(() => scene.VictoryVideo.activeSelf, 12);
        int frames = 0;
        // The post-increment makes the first check fail and counts every check, so frames tells
        // how long the video ran before the win menu opened.
        Host.StepUntil(() => frames++ > 0 && scene.WinMenu.activeSelf, 30);
        Assert.InRange(frames, 20, 23);
        Assert.False(scene.VictoryVideo.activeSelf);
        var music = scene.Music.GetComponent<AudioSource>();
        Assert.True(music.isPlaying && music.loop);
        Assert.Equal("MenuTheme", music.clip.name);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }

    [Fact]
    public void EachCompletedQuestCountsOnceAndAResetRollsItBack()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[0];
        // Reaching a quest the player has not completed counts nothing.
        NeighborWalksInto(scene, quest);
        Assert.Equal("0%", scene.Progress.text);

        scene.Manager.MarkCompleted(quest.Interaction);
        // The neighbour leaves and returns so that it reaches the target again.
        scene.Neighbor.transform.position = new Vector3(0f, 1f, 12f);
        Engine.Step(Host.FrameTime);
        NeighborWalksInto(scene, quest);
        Assert.Equal("50%", scene.Progress.text);
        Assert.False(scene.Manager.MarkNeighborCompleted(quest.Interaction));

        // Resetting a quest the neighbour never finished leaves the count unchanged. Resetting the
        // counted one takes it back off and lets it count again.
        scene.Manager.ResetNeighborQuest(scene.Quests[1].Interaction);
        Assert.Equal("50%", scene.Progress.text);
        scene.Manager.ResetNeighborQuest(quest.Interaction);
        Assert.Equal("0%", scene.Progress.text);
        Assert.False(scene.Manager.IsNeighborCompleted(quest.Interaction));
        scene.Neighbor.transform.position = new Vector3(0f, 1f, 12f);
        Engine.Step(Host.FrameTime);
        NeighborWalksInto(scene, quest);
        Assert.Equal("50%", scene.Progress.text);

        var late = new GameObject("Late") { tag = "InteractionObject" }.AddComponent<QuestInteraction>();
        scene.Manager.RegisterQuest(late);
        // Registering the same quest twice counts it once: the two scene quests plus this one make
        // three.
        scene.Manager.RegisterQuest(late);
        Assert.Equal(3, scene.Manager.TotalCount);
    }

    [Fact]
    public void WithoutAVideoTheWinMenuFollowsTheAnimation()
    {
        MainScene scene = Support.StartMain();
        scene.Manager.GetComponent<VictoryVideoController>().Set("videoPlayer", (VideoPlayer)null);
        CompleteBoth(scene);
        NeighborWalksInto(scene, scene.Quests[0]);
        NeighborWalksInto(scene, scene.Quests[1]);
        Host.StepUntil(() => scene.WinMenu.activeSelf, 11);
    }

    [Fact]
    public void WithoutTaggedCollidersProgressReadsFull()
    {
        TMP_Text text = null;
        // With no tagged colliders there are no quests, and the progress text shows 100%.
        Engine.Load("Empty", () =>
        {
            var manager = new GameObject("GameManager");
            text = manager.AddComponent<TextMeshProUGUI>();
            manager.AddComponent<QuestManager>().Set("textProgress", text);
        });
        Assert.Equal("100%", text.text);
    }
}
