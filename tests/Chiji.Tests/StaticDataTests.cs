/*
 * Loads the static data through a newly made StaticDataManager singleton and checks rows by id,
 * first from the shipped folder, then from a temporary copy with one file overwritten by bytes the
 * loader rejects. The damaged-file test points FileSystem.s_ifsExtractPath at the copy and
 * collects error logs through EngineHost.logMessageReceived. In finally it restores the path and
 * handler and drops the singleton.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Chiji.Game.Data;
using io.dranonix.chiji.fbs;
using SA.Common;
using UnityEngine;
using Chiji.resources;
using Xunit;

namespace Chiji.Tests
{
    // The static data as shipped beside the program, loaded as the program loads it: on first use of the manager.
    public class StaticDataTests
    {
        static StaticDataManager LoadFresh()
        {
            // Destroying first makes the next instance access build a new manager, and the
            // damaged-file test relies on this so its copy is read.
            Singleton<StaticDataManager>.DestroyInstance();
            return Singleton<StaticDataManager>.instance;
        }

        [Fact]
        public void ShippedData_Loads_AndLookupsReturnTheRowsWrittenInTheData()
        {
            TestGame.Fresh();
            StaticDataManager data = LoadFresh();
            Assert.True(data.IsInitialized);

            TutorialInfo tutorial = data.getTutorialInfo(900001);
            Assert.Equal(900001, tutorial.Rid);
            Assert.Equal(100, tutorial.PlayerInitialHP);

            Agent agent = data.GetAgent(20001);
            Assert.Equal("Exporter/UI/Icon/Hero/Hero_20001", agent.Icon);
            Assert.Equal(new[] { 30001, 30003 }, new[] { agent.Skill(0), agent.Skill(1) });

            Firearms firearm = data.GetFirearms(13001);
            Assert.Equal(49, firearm.Damage);
            Assert.Equal(30, firearm.AmmoPerMag);

            ShopItem item = data.GetShopItem(50001);
            Assert.Equal(38032, item.ItemID);
            Assert.Equal(500, item.Cash(0).Value.Count);
        }

        [Fact]
        public void DamagedFile_IsReported_AndTheRestStillLoads()
        {
            TestGame.Fresh();
            string shipped = Path.Combine(FileSystem.s_ifsExtractPath, "staticdata");
            // A unique folder name, so copies from earlier runs never collide.
            string copy = Path.Combine(Path.GetTempPath(), "chiji-tests-staticdata-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(copy, "staticdata"));
            foreach (string file in Directory.GetFiles(shipped))
            {
                File.Copy(file, Path.Combine(copy, "staticdata", Path.GetFileName(file)));
            }
            // Written after the copy, so only SkillList_FBS is damaged and every other file stays
            // as shipped.
            File.WriteAllBytes(Path.Combine(copy, "staticdata", "SkillList_FBS.flat"), new byte[] { 0x13, 0x37, 0xFF, 0x00, 0x42 });

            var errors = new List<string>();
            Action<string, string, LogType> onLog = (message, stack, type) => { if (type == LogType.Error) errors.Add(message); };
            // Saved so finally can put it back for later tests that read the shipped folder.
            string original = FileSystem.s_ifsExtractPath;
            FileSystem.s_ifsExtractPath = copy;
            EngineHost.logMessageReceived += onLog;
            try
            {
                StaticDataManager data = LoadFresh();
                // The error must name the damaged file, and rows from the other files must still
                // resolve.
                Assert.Contains(errors, e => e.Contains("SkillList_FBS"));
                Assert.True(data.IsInitialized);
                Assert.Equal(49, data.GetFirearms(13001).Damage);
                Assert.Equal("Exporter/UI/Icon/Hero/Hero_20001", data.GetAgent(20001).Icon);
            }
            finally
            {
                EngineHost.logMessageReceived -= onLog;
                FileSystem.s_ifsExtractPath = original;
                Directory.Delete(copy, true);
                Singleton<StaticDataManager>.DestroyInstance();   // the next user loads the shipped data again
            }
        }
    }
}
