using System;
using Chiji.cache.proxy_model;
using Chiji.Game;
using Chiji.Game.Entity;
using Chiji.Game.Player;
using Chiji.GameServer;
using Chiji.Gameplay;
using Chiji.Network;
using Chiji.resources;
using EVP;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static Chiji.Tests.LobbyFlowTests;

namespace Chiji.Tests
{
    // The fight map's vehicles in an online fight on the stand-in server, reached as a new player reaches them.
    public class VehicleTests
    {
        static FightScenePM Scene() { return Singleton<ProxyModelManager>.instance.chijiProxyModelHandler().FightScenePM(); }

        // Beside a car the Drive button seats the host at the wheel through the server (FightVehiclePM.passengers,
        // driverUId) and the host's vehicle state is told (the camera follows the car); the drive widget's up button drives the car forward,
        // the driver staying in her seat; its change button moves the host
        // to a free seat and its get-off button lets the host out, the seats free again on the server.
        [Fact]
        public void DriveButton_SeatsTheHostAtTheWheel_TheWidgetDrivesTheCar_ChangesSeat_AndGetsOff()
        {
            GameManager manager = BattleFlowTests.BootForBattle();
            using (GameServerHost server = GameServerTests.StartServer())
            {
                BattleFlowTests.StartSolo(LogInToLobby(manager, server, "drive-" + Guid.NewGuid().ToString("N"), "Dee"));
                // Loading must finish and the scene reach its fight status before the host can
                // leave the plane.
                Until(() => MonoSingleton<BattleLoader>.instance.mbFinishLoad && Scene().sceneStatus == 2, "the fight");
                // The chute is opened on every poll until the host is spawned on the ground.
                Until(() =>
                {
                    CtiCommoncmd.instance.Parachute((int)ParachutePacket.EParachuteStatus.OPEN, false);
                    return Scene().isHostPlayerSpawned;
                }, "out of the plane");
                int host = Singleton<CtiPlayerManager>.instance.HostPlayerID;
                CtiAbstractActivity activity = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.entityActivity as CtiAbstractActivity;
                // The map's car is found by the name Unity gives its instantiated clone.
                VehicleController car = GameObject.Find("default_vehicle(Clone)").GetComponent<VehicleController>();
                FightVehiclePM pm = Scene().vehicles[car.MasterID];
                // One unit beside the steering point puts the host in reach without putting her in
                // a seat.
                Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans.position = car.SteerPoint.transform.position + Vector3.left;
                CtiColliderCollector collector = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans.GetComponent<CtiColliderCollector>();
                // The Drive button works on the collector's active vehicle, so it is pressed only
                // after the car has been picked up.
                Until(() => collector.activeVehicle == car, "the car beside the host");
                Click("BattleMainPanel/BattleRoot/DriveBtn");
                Until(() => pm.driverUId == host && activity.IsDriver, "at the wheel");
                Assert.Equal(ECameraStateType.Vehicle, CameraSystem.instance.battleCamera.State);   // the host's vehicle state told

                Vector3 from = car.transform.position;
                // Holding up for 60 frames and then releasing must move the car more than one unit
                // along z.
                PointerInput.Down(Find("BattleMainPanel/DriveRoot/UpBtn"));
                TestGame.Frames(60);
                PointerInput.Up();
                Assert.True(car.transform.position.z - from.z > 1f, "from " + from + " to " + car.transform.position);
                Vector3 body = Singleton<CtiPlayerManager>.instance.HostPlayer.playerEntity.cachedTrans.position;
                Assert.True(Vector3.Distance(body, car.SteerPoint.transform.position) < 0.01f, "driver at " + body + ", seat at " + car.SteerPoint.transform.position);

                Run(20);   // the change button takes one press in 0.3 s
                Click("BattleMainPanel/DriveRoot/ChangeBtn");
                // A zero uid marks an empty seat, so the wheel is free and seat 1 holds the host.
                Until(() => pm.driverUId == 0 && pm.passengers[1].ownerUId == host && activity.IsSteer && !activity.IsDriver, "in the next seat");

                Click("BattleMainPanel/DriveRoot/GetOffBtn");
                Until(() => pm.passengers[1].ownerUId == 0 && !activity.IsSteer, "out of the car");
                // The battle is left inside the using block, while the server is still running.
                BattleFlowTests.LeaveBattle();
            }
        }
    }
}
