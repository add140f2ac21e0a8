using System;
using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Does Unity's part once: loads the menu, clicks through it to MainScene, then plays both pranks
/// until the neighbour has fallen for them all and the win menu shows.
/// </summary>
internal static class Program
{
    private static void Main()
    {
        MainScene main = null;
        Engine.Scenes["MainScene"] = () => main = new MainScene();

        MenuScene menu = MenuScene.Load();
        Console.WriteLine("> Start clicked");
        menu.Menu.OnStartClicked();
        var comics = menu.Comics.GetComponent<CanvasGroup>();
        Host.StepUntil(() =>
        {
            if (menu.Comics.activeSelf)
                Console.WriteLine($"  comics alpha {comics.alpha:F2}");
            return menu.Comics.activeSelf && comics.alpha >= 1f;
        });
        Console.WriteLine("> Continue clicked");
        menu.Menu.OnComicsContinueClicked();
        Host.StepUntil(() => Engine.ActiveScene == "MainScene");
        Console.WriteLine($"  active scene: {Engine.ActiveScene}");
        Engine.Step(Host.FrameTime);

        foreach (Quest quest in main.Quests)
        {
            Console.WriteLine($"> The player walks up to '{quest.Interaction.QuestName}'");
            main.Player.transform.position = quest.PlayerSpot;
            Engine.Step(Host.FrameTime);
            Console.WriteLine($"  tooltip: {quest.TooltipText.text}");

            Console.WriteLine($"> The player drags '{quest.Slot.name}' onto it");
            main.Camera.transform.LookAt(quest.Interaction.transform.position, Vector3.up);
            Host.Drag(quest.Icon, Host.ScreenCentre);
            Console.WriteLine($"  tooltip: {quest.TooltipText.text}");

            Console.WriteLine("> The player holds E");
            Keyboard.current.eKey.isPressed = true;
            Host.StepUntil(() =>
            {
                Console.WriteLine($"  tooltip: {quest.TooltipText.text}");
                return quest.Interaction.IsCompleted;
            });
            Keyboard.current.eKey.isPressed = false;
            Console.WriteLine($"  room: {quest.Interaction.CurrentRoomTag}");

            if (quest == main.Quests[0])
            {
                Console.WriteLine("> The player passes a collectible");
                main.Bubble.Show();
                Engine.Step(Host.FrameTime);
                Console.WriteLine($"  bubble shown: {main.Bubble.transform.Find("Bubble").gameObject.activeSelf}");
            }

            Console.WriteLine($"> The neighbour walks into '{quest.Interaction.QuestName}'");
            main.Neighbor.transform.position = quest.NeighborTarget;
            Engine.Step(Host.FrameTime);
            Console.WriteLine($"  progress: {main.Progress.text}");
        }

        Host.StepUntil(() => main.WinMenu.activeSelf);
        Console.WriteLine($"Progress {main.Progress.text}, win menu shown: {main.WinMenu.activeSelf}");
    }
}
