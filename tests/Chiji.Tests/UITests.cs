/*
 * Each test resets the game with TestGame.Fresh, opens windows through their own CreateWindow or
 * Show calls, then advances frames before checking what sits under the UI root or what the window
 * manager returns. No state carries between the tests.
 */
using Chiji.Gameplay.UI;
using UnityEngine;
using UnityEngine.EventSystems;
using Chiji.resources;
using Xunit;

namespace Chiji.Tests
{
    // Windows as the program opens them: widgets from the view, clicks, immortal windows, message boxes.
    public class UITests
    {
        [Fact]
        public void LoginWindow_OpensWithItsWidgets_AndStartReachesTheLogin()
        {
            TestGame.Fresh();
            CheckPing.msFastUrl = "http://127.0.0.1:9/api/login";   // the server the ping found
            LoginPanel.CreateWindow();
            TestGame.Frames(2);

            UIWindow window = Singleton<UIWindowManager>.instance.GetWindow("Exporter/UI/Login/Prefabs/LoginPanel");
            Assert.NotNull(window);
            Transform start = window.transform.Find("StartBtn");
            Assert.NotNull(start);

            // The click's success is asserted on its own, so a missed click fails here rather than
            // at the later waiting-panel check.
            Assert.True(PointerInput.Click(start.gameObject));
            TestGame.Frames(1);
            // The waiting panel appearing one frame after the click is taken as the sign that the
            // login began.
            Assert.NotNull(Singleton<UIWindowManager>.instance.GetWindow("Exporter/UI/Common/Prefabs/WaitingPanel"));
        }

        [Fact]
        public void CloseAllWindow_KeepsImmortalWindows()
        {
            TestGame.Fresh();
            MessageBox.CreateWindow();
            LoginPanel.CreateWindow();
            Singleton<UIWindowManager>.instance.CloseAllWindow();
            TestGame.Frames(1);

            Transform root = Singleton<UIWindowManager>.instance.m_uiRoot.transform;
            // Both windows were open when all were closed, so this shows the message box survived
            // while the login panel did not.
            Assert.NotNull(root.Find("MessageBox"));
            Assert.Null(root.Find("LoginPanel"));
        }

        [Fact]
        public void MessageBox_ShowsTheButtonsItAsksFor()
        {
            TestGame.Fresh();
            MessageBox.Show(19059, 18011, EMsgBtnType.Confirm, null, EMsgBtnType.Cancel, null);
            TestGame.Frames(1);

            Transform group = Singleton<UIWindowManager>.instance.m_uiRoot.transform.Find("MessageBox/ButtonGroup");
            int shown = 0;
            // Only active buttons are counted, so Confirm and Cancel must give exactly two even
            // though the group holds more children.
            foreach (Transform button in group) if (button.gameObject.activeSelf) shown++;
            Assert.Equal(2, shown);
        }
    }
}
