/*
 * Checks that boss Vegvisir stones are taken out of the world while Hildir's stone is left
 * working. Each test starts a PluginHost in a using block and then spawns or builds a stone. It
 * lets at least one frame run so the plugin can act, and then inspects the object, its Vegvisir
 * component and its ZDO. The config text given to PluginHost chooses between destroying the whole
 * object and removing only the component.
 */
using UnityEngine;
using Xunit;

namespace PathOfTheFallen.Tests
{
    public class NoVegvisirTests
    {
        /// <summary>
        /// Spawns at a fixed point and runs one frame, so the plugin has already removed the stone
        /// or its component by the time the caller sees the object.
        /// </summary>
        private static GameObject Spawn(string prefab)
        {
            GameObject go = PluginHost.Spawn(prefab, new Vector3(10f, 30f, 10f));
            GameHost.RunFrames(1);
            return go;
        }

        [Fact]
        public void BossVegvisir_SpawnedInTheWorld_IsRemovedWholeWithItsZdo()
        {
            using var host = new PluginHost();

            // The stone is spawned through ZNetScene directly because its ZDO id has to be read
            // before the frame in which the plugin removes it.
            GameObject stone = ZNetScene.instance.SpawnObject(new Vector3(10f, 30f, 10f), Quaternion.identity, ZNetScene.instance.GetPrefab("Vegvisit_Eikthyr"));
            ZDOID id = stone.GetComponent<ZNetView>().GetZDO().m_uid;
            // After this frame both the object and its ZDO must be gone, not just the visible
            // stone.
            GameHost.RunFrames(1);

            // Unity's overloaded == reports a destroyed object as null, which Assert.Null would
            // not see on the managed wrapper.
            Assert.True(stone == null);
            Assert.Null(ZDOMan.instance.GetZDO(id));
        }

        [Fact]
        public void HildirVegvisir_IsSpared_AndStillShowsItsPin()
        {
            using var host = new PluginHost();

            GameObject stone = Spawn("Vegvisit_Hildir_cave");

            // Hildir's cave stone keeps its object and a working Vegvisir: hover text, a
            // successful Interact and the found message.
            Assert.True(stone != null);
            Vegvisir vegvisir = stone.GetComponent<Vegvisir>();
            Assert.True(vegvisir != null);
            Assert.NotEmpty(vegvisir.GetHoverText());
            Assert.True(vegvisir.Interact(host.Player, false, false));
            Assert.Contains("$msg_vegvisir_found", host.Output);
        }

        [Fact]
        public void DestroyEntireGameObjectOff_KeepsTheStone_ButTakesItsVegvisirAway()
        {
            // With this flag off the stone object survives and only its Vegvisir component is
            // stripped.
            using var host = new PluginHost("[06. No Vegvisir]\nDestroyEntireGameObject = false\n");

            GameObject stone = Spawn("Vegvisit_Bonemass");

            Assert.True(stone != null);
            Assert.True(stone.GetComponent<Vegvisir>() == null);
        }

        [Fact]
        public void StoneThatWasNeverCleaned_RefusesInteractionAndHover_UnlessHildirIsInItsHierarchy()
        {
            using var host = new PluginHost();
            // These stones are built with AddComponent rather than spawned, so they were never
            // removed. The guard inside Interact and GetHoverText must still refuse the boss
            // stone, while a parent with Hildir in its name is enough to spare the child.
            var boss = new GameObject("BossStone").AddComponent<Vegvisir>();
            var hildirRoot = new GameObject("HILDIR_Tower");
            var hildir = new GameObject("Stone").AddComponent<Vegvisir>();
            hildir.transform.SetParent(hildirRoot.transform, false);

            Assert.False(boss.Interact(host.Player, false, false));
            Assert.Equal(string.Empty, boss.GetHoverText());
            Assert.DoesNotContain("$msg_vegvisir_found", host.Output);

            Assert.True(hildir.Interact(host.Player, false, false));
            Assert.NotEmpty(hildir.GetHoverText());
        }

        [Fact]
        public void DungeonRoom_OnAwake_RemovesStonesInside_EvenOnInactiveChildren()
        {
            using var host = new PluginHost();
            var roomObject = new GameObject("SomeRoom");
            // The room and its child start inactive, so the Room's Awake only runs when the room
            // is activated below, while the Vegvisir still sits on an inactive child; passing true
            // to GetComponentsInChildren counts inactive children too.
            roomObject.SetActive(false);
            var hidden = new GameObject("Hidden");
            hidden.transform.SetParent(roomObject.transform, false);
            hidden.SetActive(false);
            hidden.AddComponent<Vegvisir>();
            roomObject.AddComponent<Room>();

            roomObject.SetActive(true);
            GameHost.RunFrames(1);

            Assert.True(hidden == null);
            Assert.Empty(roomObject.GetComponentsInChildren<Vegvisir>(true));
        }
    }
}
