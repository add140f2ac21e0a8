/*
 * Exercises the menu buttons: each waits for its click sound before acting unless the sound is
 * removed. Start fades the comics panel in, and continuing, or starting with no comics panel,
 * loads MainScene.
 */
using UnityEngine;
using Xunit;

public class MenuTests
{
    [Fact]
    public void StartFadesTheComicsInAfterTheClickAndContinueLoadsMainScene()
    {
        // The volume is checked right after MenuScene.Load, so it must be stored before the load.
        PlayerPrefs.SetFloat("VolumeUI", 0.4f);
        MenuScene menu = MenuScene.Load();
        Assert.Equal(0.4f, menu.Menu.GetComponent<AudioSource>().volume);

        menu.Menu.OnStartClicked();
        // One frame after the click the comics are still hidden, because the action is held back
        // while the click sound plays.
        Engine.Step(Host.FrameTime);
        Assert.False(menu.Comics.activeSelf);
        Host.StepUntil(() => menu.Comics.activeSelf);
        var comics = menu.Comics.GetComponent<CanvasGroup>();
        Assert.InRange(comics.alpha, 0.01f, 0.99f);
        Host.StepUntil(() => comics.alpha >= 1f);

        menu.Menu.OnComicsContinueClicked();
        Engine.Step(Host.FrameTime);
        // Continue also holds back at least one frame before the scene changes.
        Assert.Equal("Menu", Engine.ActiveScene);
        Host.StepUntil(() => Engine.ActiveScene == "MainScene");
    }

    [Fact]
    public void WithoutAClickSoundEachButtonActsAtOnceAndStartFadesAgainFromZero()
    {
        MenuScene menu = MenuScene.Load();
        menu.Menu.Set("clickSound", null);
        var comics = menu.Comics.GetComponent<CanvasGroup>();

        menu.Menu.OnStartClicked();
        Assert.True(menu.Comics.activeSelf);
        Host.StepUntil(() => comics.alpha >= 1f);
        // Pressing Start again restarts the fade, so alpha drops back into the lower half.
        menu.Menu.OnStartClicked();
        Assert.InRange(comics.alpha, 0f, 0.5f);

        menu.Menu.OnExitClicked();
        Assert.True(Engine.QuitRequested);
        menu.Menu.OnComicsContinueClicked();
        Engine.Step(Host.FrameTime);
        Assert.Equal("MainScene", Engine.ActiveScene);
    }

    [Fact]
    public void WithoutAComicsPanelStartLoadsMainScene()
    {
        MenuScene menu = MenuScene.Load();
        menu.Menu.Set("comicsObject", null);
        menu.Menu.OnStartClicked();
        Host.StepUntil(() => Engine.ActiveScene == "MainScene");
    }

    [Fact]
    public void ExitQuitsAfterTheClick()
    {
        MenuScene menu = MenuScene.Load();
        menu.Menu.OnExitClicked();
        Assert.False(Engine.QuitRequested);
        Host.StepUntil(() => Engine.QuitRequested);
    }
}
