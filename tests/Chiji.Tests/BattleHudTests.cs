using System;
using Chiji.Game;
using Chiji.Game.Data;
using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.resources;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using T = Chiji.Tests.TutorialBattleTests;

namespace Chiji.Tests
{
    // The tutorial battle's HUD as a new player uses it: the guide's steps, the scope, the backpack.
    public class BattleHudTests
    {
        static Transform Ui(string path) { return UIWindowManager.instance.m_uiRoot.transform.Find(path); }

        static void Click(string path)
        {
            PointerInput.Click(Ui(path).gameObject);
            T.Play(10);
        }

        /// <summary>Opens the backpack and selects the item cell showing this name.</summary>
        static void SelectInBackpack(string name)
        {
            if (Ui("PackPanel.prefab") == null || !Ui("PackPanel.prefab").gameObject.activeSelf) Click("BattleMainPanel/BattleRoot/PackBtn");
            Transform grid = Ui("PackPanel.prefab/ItemListRoot/Grid");
            for (int i = 0; i < grid.childCount; i++)
            {
                Transform cell = grid.GetChild(i);
                if (cell.gameObject.activeSelf && cell.Find("1").GetComponent<Text>().text == name)
                {
                    PointerInput.Click(cell.gameObject);
                    T.Play(5);
                    return;
                }
            }
            Assert.Fail("no " + name + " in the backpack");
        }

        // From the box the guide runs its steps in order: walk to the first mark, open the door beside it, walk
        // to the second mark and pick up every item from where the guide stops the player.
        [Fact]
        public void Tutorial_DoorAndPickUpSteps_RunInOrder()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                T.EnterTutorial(server);
                try
                {
                int step = 0;
                EventManager.instance.RegisterListener<int>(EventID.EVT_TUTORIAL_STEP, s => step = s);
                EventManager.instance.BroadCast(EventID.GuideToNext);   // the first text's touch
                T.Play(2);
                Assert.Equal(5, step);

                T.Walk(Vector2.up, () => step == 6);
                Click("BattleMainPanel/BattleRoot/DoorBtn");
                Assert.Equal(7, step);
                Assert.NotEqual(0, Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM().doors[1]);

                T.Walk(Vector2.up, () => step == 8);
                for (int i = 0; i < 12 && step == 8; i++) Click("BattleMainPanel/BattleRoot/PickRoot/Grid/0");
                Assert.Equal(9, step);
                }
                finally { T.LeaveTutorial(); }
            }
        }

        // The red-dot sight picked up and fitted from the backpack; the scope button turns its camera on.
        [Fact]
        public void RedDotSight_ScopeButton_TurnsTheSightCameraOn()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                T.EnterTutorial(server);
                try
                {
                T.PickUp(13001);
                T.PickUp(14003);
                SelectInBackpack("Red Dot Sight");
                Click("PackPanel.prefab/BottomRoot/DescRoot/EquipBtn1");
                Click("PackPanel.prefab/ReturnBtn");
                T.Play(30);

                Click("BattleMainPanel/BattleRoot/ScopeBtn");
                T.Play(30);
                CtiWeaponCamera sight = null;
                foreach (GameObject root in EngineHost.GetRootGameObjects()) sight = sight ?? root.GetComponentInChildren<CtiWeaponCamera>(true);
                Assert.True(sight != null, string.Join(",", T.Fighter().backpack.items.Keys) + " weapon " + T.Host().WeaponModule.GetCurrentWeapon() + " scope " + T.Host().entityHandler.IsOpenScope);
                Assert.True(sight.GetComponent<Camera>().enabled);
                Assert.True(sight.GetComponent<Renderer>().enabled);
                }
                finally { T.LeaveTutorial(); }
            }
        }

        // The backpack lists what was picked up; Use spends one item on its effect, Drop with a count leaves the rest;
        // a helmet put on shows its durability bar full.
        [Fact]
        public void Backpack_UseAndDropWithACount_AWornHelmetsDurabilityIsFull()
        {
            using (GameServerHost server = GameServerTests.StartServer())
            {
                T.EnterTutorial(server);
                try
                {
                    T.PickUp(15004);
                    T.PickUp(15001);
                    int energy = T.Fighter().energy;
                    SelectInBackpack("Energy Drink");
                    Click("PackPanel.prefab/BottomRoot/DescRoot/UseBtn");
                    Assert.True(GameServerTests.StepUntil(() => T.Fighter().energy > energy), "energy " + T.Fighter().energy);
                    Assert.False(T.Fighter().backpack.items.ContainsKey(15004) && T.Fighter().backpack.items[15004].count > 0);

                    int count = T.Fighter().backpack.items[15001].count;
                    SelectInBackpack("Bandage");
                    Click("PackPanel.prefab/BottomRoot/DescRoot/DropBtn");
                    Ui("PackPanel.prefab/BottomRoot/DropRoot/CountSlider").GetComponent<Slider>().value = 2;
                    Click("PackPanel.prefab/BottomRoot/DropRoot/ConfirmBtn");
                    Assert.Equal(count - 2, T.Fighter().backpack.items[15001].count);

                    T.PickUp(12001);
                    T.Play(10);
                    Assert.Equal(1f, Ui("PackPanel.prefab/EquipmentRoot/EquipmentStart/DurabilityImage").GetComponent<Image>().fillAmount);
                }
                finally { T.LeaveTutorial(); }
            }
        }
    }
}
