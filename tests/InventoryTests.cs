/*
 * Drives drag and drop of inventory icons onto quests in the main scene. The cases are a matching
 * item used on a quest, a wrong item dragged onto one, and several drags that must end with the
 * icon back in its slot. Engine.Step advances single frames between simulated pointer moves.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class InventoryTests
{
    [Fact]
    public void TheRightItemDroppedOnTheQuestUnlocksItAndLeavesTheInventory()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[0];
        quest.IdCollider.tag = "GLUE";
        Support.Unlock(scene, quest);

        // After the unlock the quest's collider is back on and its tooltip changes. The used icon,
        // its slot and the item are gone, leaving only Soap.
        Assert.True(quest.IdCollider.enabled);
        Assert.Equal("Удерживайте E", quest.TooltipText.text);
        Assert.True(quest.Icon == null);
        Assert.True(quest.Slot == null);
        Assert.Equal(new[] { "Soap" }, Support.Items(scene.Inventory));
    }

    [Fact]
    public void AWrongItemFollowsThePointerThenShowsFeedbackAndGoesBackToItsSlot()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[0];
        DraggableInventoryItem icon = scene.Quests[1].Icon;
        var rect = icon.GetComponent<RectTransform>();
        var group = icon.GetComponent<CanvasGroup>();
        Transform slot = icon.transform.parent;
        Vector2 home = rect.anchoredPosition;
        Support.Enter(scene, quest);
        scene.Camera.transform.LookAt(quest.Interaction.transform.position, Vector3.up);

        icon.OnPointerDown(new PointerEventData { position = new Vector2(200f, 100f) });
        // A 3-pixel move from the press point does not lift the icon out of its slot yet.
        Input.mousePosition = new Vector3(203f, 100f, 0f);
        Engine.Step(Host.FrameTime);
        Assert.Same(slot, icon.transform.parent);
        // A large move lifts it: the icon goes under the slot's parent at sibling index 2, and its
        // CanvasGroup stops blocking raycasts while dragged.
        Input.mousePosition = new Vector3(1000f, 600f, 0f);
        Engine.Step(Host.FrameTime);
        Assert.Same(slot.parent, icon.transform.parent);
        Assert.Equal(2, icon.transform.GetSiblingIndex());
        Assert.Equal(new Vector2(40f, 60f), rect.anchoredPosition);
        Assert.False(group.blocksRaycasts);

        // Releasing over a quest that does not take this item shows the refusal text and restores
        // the slot, sibling index, position and raycast blocking.
        icon.OnPointerUp(new PointerEventData { position = new Vector2(1000f, 600f) });
        Assert.Equal("Не подходит!", quest.TooltipText.text);
        Assert.Same(slot, icon.transform.parent);
        Assert.Equal(0, icon.transform.GetSiblingIndex());
        Assert.Equal(home, rect.anchoredPosition);
        Assert.True(group.blocksRaycasts);
        Assert.False(quest.IdCollider.enabled);
        // The refusal text outlasts ten frames, then gives way to the usage hint, and no item is
        // consumed.
        for (int i = 0; i < 10; i++)
            Engine.Step(Host.FrameTime);
        Assert.Equal("Не подходит!", quest.TooltipText.text);
        Host.StepUntil(() => quest.TooltipText.text == "Используйте предмет", 5);
        Assert.Equal(2, Support.Items(scene.Inventory).Count);
    }

    [Fact]
    public void ARefusedDropAMissAPlainClickAndADisableMidDragLeaveTheItemInItsSlot()
    {
        MainScene scene = Support.StartMain();
        Quest quest = scene.Quests[0];
        DraggableInventoryItem icon = quest.Icon;
        Transform slot = icon.transform.parent;

        // Before Support.Enter, a drop toward the quest is refused. Afterwards, a drop with the
        // camera turned away and a release where the press began each leave the icon in its slot.
        scene.Camera.transform.LookAt(quest.Interaction.transform.position, Vector3.up);
        Host.Drag(icon, Host.ScreenCentre);
        Assert.Same(slot, icon.transform.parent);

        Support.Enter(scene, quest);
        scene.Camera.transform.LookAt(new Vector3(-2f, 1.6f, -10f), Vector3.up);
        Host.Drag(icon, Host.ScreenCentre);
        Assert.Same(slot, icon.transform.parent);

        scene.Camera.transform.LookAt(quest.Interaction.transform.position, Vector3.up);
        Host.Drag(icon, icon.transform.position);
        Assert.Same(slot, icon.transform.parent);
        Assert.False(quest.IdCollider.enabled);

        icon.OnPointerDown(new PointerEventData { position = icon.transform.position });
        Input.mousePosition = Host.ScreenCentre;
        Engine.Step(Host.FrameTime);
        Assert.NotSame(slot, icon.transform.parent);
        // Disabling the component mid-drag must at once return the icon to its slot and restore
        // raycast blocking.
        icon.enabled = false;
        Assert.Same(slot, icon.transform.parent);
        Assert.True(icon.GetComponent<CanvasGroup>().blocksRaycasts);

        icon.enabled = true;
        icon.OnPointerDown(new PointerEventData { position = icon.transform.position });
        // Toggling the slot's object during a press must not leave the icon detached after the
        // next frame.
        slot.gameObject.SetActive(false);
        slot.gameObject.SetActive(true);
        Engine.Step(Host.FrameTime);
        Assert.Same(slot, icon.transform.parent);
    }
}
