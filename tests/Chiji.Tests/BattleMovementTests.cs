using Chiji.Game.Player;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.resources;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Chiji.Tests
{
    // The host's body in the tutorial battle as the battle HUD drives it: turning with the view, stance and jump, and
    // how far a drag of the camera joystick turns the view.
    public class BattleMovementTests
    {
        static CtiAbstractPlayer Host() { return TutorialBattleTests.Host(); }

        static void Play(int frames) { TutorialBattleTests.Play(frames); }

        static void DragCamera(EventID drag, float dx)
        {
            // A horizontal drag only, so just the yaw is meant to change.
            EventManager.instance.BroadCast(drag, new JoystickContext { isValid = true, delta = new Vector2(dx, 0f) });
        }

        // A quarter turn of the camera joystick turns the body with the view, and the move stick's forward then
        // walks along the new view.
        [Fact]
        public void Tutorial_CameraTurnedAQuarter_TurnsTheBody_AndForwardWalksAlongTheView()
        {
            using (new TutorialBattleTests.Tutorial())
            {
                BattleCamera camera = Singleton<CameraSystem>.instance.battleCamera;
                Play(10);
                float yaw = Host().cachedTrans.eulerAngles.y;

                // The turn is the drag times the camera's sensitivity, so this drag turns the view
                // 90 degrees; with a sensitivity of 0.4 the drag is 225.
                DragCamera(EventID.Joystick_Camera_DragUpdate, 90f / camera.sensitivity);
                Play(5);
                // DeltaAngle absorbs the wrap past 360 (a yaw of 350 expects 80, not 440); a
                // precision of 0 compares whole degrees.
                Assert.Equal(0f, Mathf.DeltaAngle(yaw + 90f, Host().cachedTrans.eulerAngles.y), 0);

                Vector3 view = Quaternion.Euler(0f, yaw + 90f, 0f) * Vector3.forward;
                Vector3 start = Host().cachedTrans.position;
                EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = true, direction = Vector2.up, rate = 1f });
                Play(30);
                // An invalid context ends the move before the distance is measured.
                EventManager.instance.BroadCast(EventID.Joystick_Move_DragUpdate, new JoystickContext { isValid = false });
                Vector3 moved = Host().cachedTrans.position - start;
                // The body must move over one unit along the new view and less than 0.1 off it.
                Assert.True(Vector3.Dot(moved, view) > 1f && Vector3.Cross(moved, view).magnitude < 0.1f, "moved " + moved + " view " + view);
            }
        }

        // Crouch, prone and stand from the HUD's buttons change the host's stance (a tap on the fire button keeps
        // it); jump lifts it off the ground and it lands again.
        [Fact]
        public void Tutorial_CrouchProneStandAndJump_ChangeTheHostsStance()
        {
            using (new TutorialBattleTests.Tutorial())
            {
                Play(10);
                InputHandler.instance.Crouch();
                Assert.True(GameServerTests.StepUntil(() => Host().playerState == EPlayerState.E_PLAYER_ST_CROUCH), Host().playerState.ToString());
                // A tap on the fire button while crouched must leave the stance unchanged.
                PointerInput.Click(UIWindowManager.instance.m_uiRoot.transform.Find("BattleMainPanel/BattleRoot/ShootBtn").gameObject);
                Play(10);
                Assert.Equal(EPlayerState.E_PLAYER_ST_CROUCH, Host().playerState);
                InputHandler.instance.Grovel();
                Assert.True(GameServerTests.StepUntil(() => Host().playerState == EPlayerState.E_PLAYER_ST_GROVEL), Host().playerState.ToString());
                InputHandler.instance.Stand();
                Assert.True(GameServerTests.StepUntil(() => Host().playerState == EPlayerState.E_PLAYER_ST_STAND), Host().playerState.ToString());

                float ground = Host().cachedTrans.position.y;
                // Tracks the highest point reached across the steps, since the end state alone
                // shows only the landing.
                float top = ground;
                InputHandler.instance.Jump();
                Assert.True(GameServerTests.StepUntil(() =>
                {
                    top = Mathf.Max(top, Host().cachedTrans.position.y);
                    // Both are needed: the body rose over 0.5 above the ground and stands again.
                    return top > ground + 0.5f && Host().playerState == EPlayerState.E_PLAYER_ST_STAND;
                }), "top " + (top - ground) + " " + Host().playerState);
                // Lands back at the starting height, to 2 decimals.
                Assert.Equal(ground, Host().cachedTrans.position.y, 2);
            }
        }

        // The camera joystick turns the view by the normal speed of the settings, the eye (free look) by its own.
        [Fact]
        public void Tutorial_CameraSpeedSettings_SetHowFarADragTurnsTheView()
        {
            SettingManager settings = SettingManager.instance;
            // Both speeds are saved here and restored in finally, so later tests get the player's
            // own settings back.
            float normal = settings.GetFloat(ESettingType.NormalCameraSpeed);
            float eye = settings.GetFloat(ESettingType.EyeCameraSpeed);
            try
            {
                using (new TutorialBattleTests.Tutorial())
                {
                    BattleCamera camera = Singleton<CameraSystem>.instance.battleCamera;
                    settings.SetFloat(ESettingType.NormalCameraSpeed, 0.4f);
                    settings.SetFloat(ESettingType.EyeCameraSpeed, 0.1f);

                    float yaw = camera.EulerAngles.y;
                    DragCamera(EventID.Joystick_Camera_DragUpdate, 50f);
                    // 50 × 0.4 gives a 20 degree turn.
                    Assert.Equal(20f, Mathf.DeltaAngle(yaw, camera.EulerAngles.y), 2);

                    EventManager.instance.BroadCast(EventID.Joystick_Eye_StateChanged, new JoystickContext { state = EInputState.Down });
                    DragCamera(EventID.Joystick_Eye_DragUpdate, 50f);
                    // The eye drag adds 50 × 0.1 = 5 degrees, so the view ends 25 degrees from
                    // where it started.
                    Assert.Equal(25f, Mathf.DeltaAngle(yaw, camera.EulerAngles.y), 2);
                    // Up ends free look before the tutorial is left.
                    EventManager.instance.BroadCast(EventID.Joystick_Eye_StateChanged, new JoystickContext { state = EInputState.Up });
                }
            }
            finally
            {
                settings.SetFloat(ESettingType.NormalCameraSpeed, normal);
                settings.SetFloat(ESettingType.EyeCameraSpeed, eye);
            }
        }
    }
}
