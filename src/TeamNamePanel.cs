/*
 * Floats a name label over each teammate other than the host on the battle HUD. The panel clones
 * its first child once per such teammate and attaches a TeamNameWidget. The widget sets the name
 * and colour once, then in every LateUpdate projects the teammate's position into the parent rect,
 * writes the distance to the camera's attached entity, and shows an aid marker while the teammate
 * is dying. A label is hidden while the camera, teammate or followed entity is invalid, while the
 * teammate is dead, or while it is behind the camera.
 */
using Chiji.Game;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.Gameplay;
using Chiji.Gameplay.UI;
using Chiji.Gameplay.Utilities;
using Chiji.Util;
using UnityEngine;
using UnityEngine.UI;

public class TeamNamePanel : UIComponent
{
	public const string windowPath = "Exporter/UI/Battle/Prefab/TeamNamePanel";

	public static TeamNamePanel CreateWindow()
	{
		UIWindow uIWindow = Singleton<UIWindowManager>.instance.CreateWindow("Exporter/UI/Battle/Prefab/TeamNamePanel", false);
		TeamNamePanel teamNamePanel = ((Component)uIWindow).gameObject.AddComponent<TeamNamePanel>();
		teamNamePanel.Initialize(uIWindow);
		return teamNamePanel;
	}

	protected override bool Init()
	{
		// With no child there is no template, so Init returns false without calling base.Init.
		if (base.transform.childCount <= 0)
		{
			return false;
		}
		GameObject val = ((Component)base.transform.GetChild(0)).gameObject;
		// The first child serves only as a template. It is hidden, and each clone is parented to
		// this transform beside it.
		MonoExtension.SetActiveSafely(val, false);
		global::Google.Protobuf.Collections.RepeatedField<int> teamMembers = Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightPlayerPM()
			.teamMembers;
		for (int i = 0; i < teamMembers.Count; i++)
		{
			// The host is skipped. Every other team member, including a repeated ID, gets its own
			// clone.
			if (teamMembers[i] != Singleton<CtiPlayerManager>.instance.HostPlayerID)
			{
				GameObject val2 = Object.Instantiate<GameObject>(val, base.transform);
				TeamNameWidget teamNameWidget = val2.AddComponent<TeamNameWidget>();
				teamNameWidget.Initialize(m_window);
				teamNameWidget.SetPlayer(teamMembers[i]);
				teamNameWidget.SetActive(true);
			}
		}
		return true;
	}

	public class TeamNameWidget : UIComponent
	{
		private enum EWidget
		{
			NameText,
			AidObj,
			DistText
		}

		private Text nameText;

		private Text distText;

		private GameObject aidObj;

		private RectTransform rectTrans;

		private int playerId;

		protected override bool Init()
		{
			GameObjectInventory component = GetComponent<GameObjectInventory>();
			nameText = component.GetComponent<Text>(0);
			distText = component.GetComponent<Text>(2);
			// The RectTransform comes from inventory slot 0, the same slot that provides the name
			// text, and LateUpdate moves it.
			rectTrans = component.GetComponent<RectTransform>(0);
			aidObj = component.Get(1);
			return base.Init();
		}

		public void SetPlayer(int id)
		{
			playerId = id;
			CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(playerId);
			if (CtiUtility.IsPlayerValid(player))
			{
				nameText.text = player.name;
				// Players outside the host team get a red name; otherwise the prefab's colour is
				// kept.
				if (!player.IsHostTeam)
				{
					((Graphic)nameText).color = Color.red;
				}
				MonoExtension.SetActiveSafely((Component)(object)nameText, true);
			}
			else
			{
				MonoExtension.SetActiveSafely((Component)(object)nameText, false);
			}
		}

		private void LateUpdate()
		{
			CtiPlayerHandle player = Singleton<CtiPlayerManager>.instance.GetPlayer(playerId);
			BattleCamera battleCamera = Singleton<CameraSystem>.instance.battleCamera;
			bool flag = false;
			if (Singleton<CameraSystem>.instance.IsBattleCameraValid() && CtiUtility.IsPlayerValid(player) && CtiUtility.IsEntityValid(battleCamera.AttachedEntity) && !player.playerEntity.entityHandler.IsDead)
			{
				Vector3 playerPos = GetPlayerPos(player.playerEntity);
				Vector3 playerPos2 = GetPlayerPos(battleCamera.AttachedEntity);
				Vector3 vector = Vector3.zero;
				// The label's lift above the position depends on posture. It is 1.4 units when
				// standing, falling or parachuting; 0.7 when crouching, in a vehicle or dying; 0.1
				// when prone or swimming; and zero for any other state.
				switch (player.playerEntity.playerState)
				{
				case EPlayerState.E_PLAYER_ST_STAND:
				case EPlayerState.E_PLAYER_ST_FALLING:
				case EPlayerState.E_PLAYER_ST_PARACHUTING:
					vector = Vector3.up * 1.4f;
					break;
				case EPlayerState.E_PLAYER_ST_CROUCH:
				case EPlayerState.E_PLAYER_ST_DRIVING:
				case EPlayerState.E_PLAYER_ST_PASSENGER:
				case EPlayerState.E_PLAYER_ST_DYING:
					vector = Vector3.up * 0.7f;
					break;
				case EPlayerState.E_PLAYER_ST_GROVEL:
				case EPlayerState.E_PLAYER_ST_SWIM:
					vector = Vector3.up * 0.1f;
					break;
				}
				// A positive dot product with the camera's forward means the teammate is in front
				// of the camera. Points behind the camera would project to mirrored screen
				// positions, so in those frames the label is hidden instead.
				if (Vector3.Dot(playerPos - ((Component)battleCamera).transform.position, ((Component)battleCamera).transform.forward) > 0f)
				{
					// The distance between the two GetPlayerPos results is truncated to whole
					// units, so 57.9 is shown as 57.
					float magnitude = (playerPos - playerPos2).magnitude;
					distText.text = Singleton<NumericStringManager>.instance.GetNumber((int)magnitude);
					Vector3 val = battleCamera.Camera.WorldToScreenPoint(playerPos + vector);
					// The screen point is converted into the parent rect's local space through the
					// UI camera. If the conversion fails, the label keeps its last position.
					if (RectTransformUtility.ScreenPointToLocalPointInRectangle(base.transform.parent as RectTransform, (Vector2)val, Singleton<UIWindowManager>.instance.m_uiCamera, out var localPoint))
					{
						rectTrans.anchoredPosition = localPoint;
					}
					aidObj.SetActive(player.playerEntity.playerState == EPlayerState.E_PLAYER_ST_DYING);
					flag = true;
				}
			}
			// nameText is shown only in frames that reached the projection step.
			MonoExtension.SetActiveSafely((Component)(object)nameText, flag);
		}

		private Vector3 GetPlayerPos(CtiAbstractPlayer player)
		{
			// When the entity's activity points at an ActionPoint owned by an ActorEntityWrapper,
			// the owner's master transform position is used instead of the player's own.
			ActionPoint val = ((player.entityActivity as CtiAbstractActivity).ActionPointer() as ActionPoint);
			if ((Object)(object)val != (Object)null && (Object)(object)val.Owner != (Object)null && val.Owner is ActorEntityWrapper)
			{
				return val.Owner.master.cachedTrans.position;
			}
			// In the Airplane game state, the airplane's position raised by 5 units is used.
			if (player.gameState == CtiGameState.Airplane && (Object)CtiGameplayFramework.instance.m_airplane != (Object)null && (Object)(object)((Component)CtiGameplayFramework.instance.m_airplane).transform != (Object)null)
			{
				return ((Component)CtiGameplayFramework.instance.m_airplane).transform.position + new Vector3(0f, 5f, 0f);
			}
			// Otherwise the entity transform is raised by half the controller height plus half the
			// character height; for example, 1.8 and 1.6 give a 1.7 unit lift.
			return ((Component)player.entityHandler).transform.position + new Vector3(0f, player.playerController.height / 2f + player.entityData.characterHeight / 2f, 0f);
		}
	}
}
