/*
 * Drives the plug-in end to end through Host. One plug-in instance, started on a folder of tiny
 * PNGs, serves every test. Each test builds objects the way the game does, then runs frames, calls
 * patched game methods or loads scenes. It then checks the materials, textures, log text and name
 * files that result. Because the plug-in and its settings are shared, tests that change Tiling or
 * Enemies set them back in a finally block. Components a test adds but never starts are started by
 * the next test that runs frames.
 */
using System;
using System.IO;
using System.Linq;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;
using static BirthdayPhotos.Tests.Host;

namespace BirthdayPhotos.Tests
{
    public class PluginTests
    {
        /// <summary>
        /// Touching Host runs its static constructor, so the plug-in is started before any
        /// assertion, whichever test comes first.
        /// </summary>
        public PluginTests() => Started();

        [Fact]
        public void AwakeLoadsTheThreeFoldersAndSkipsAFileThatIsNoImage()
        {
            // Photos holds four PNGs plus broken.jpg, Photos2 one PNG and Paintings one;
            // broken.jpg holds plain text, so it is skipped rather than counted, and its full path
            // appears in the start log.
            Assert.Equal(4, Plugin.MainPhotos.Count);
            Assert.Equal(1, Plugin.StorePhotos.Count);
            Assert.Equal(1, Plugin.PaintingPhotos.Count);
            Assert.Null(Plugin.MainPhotos.Get("broken"));
            Assert.Contains("Не удалось прочитать картинку: " + Path.Combine(Dir, "Photos", "broken.jpg"), StartLog);
        }

        [Fact]
        public void MonsterGetsTheMatchingPhotoOnAMaterialCopyOneFrameAfterStart()
        {
            // Tiling 3 must show up on the copy as a texture scale of (3, 3).
            Plugin.Tiling.Value = 3;
            try
            {
                var source = Lit("HoarderBugMat");
                source.SetColor("_BaseColor", new Color(1, 0, 0));
                var monster = Make<EnemyAI>("HoarderBug", source);
                monster.enemyType = new EnemyType { enemyName = "Hoarding bug" };
                var radarDot = Make<MeshRenderer>("MapDot", Lit("MapDotMat"), monster.transform);
                radarDot.gameObject.layer = LayerMask.NameToLayer("MapRadar");
                var heldItem = Make<GrabbableObject>("HeldItem", Lit("HeldItemMat"), monster.transform);

                // The first frame runs Start, yet the source material is still shown; only the
                // second frame brings the copy.
                Frames(1);
                Assert.Same(source, Shown(monster));
                Frames(1);

                var copy = Shown(monster);
                Assert.NotSame(source, copy);
                Assert.Same(Photo(Plugin.MainPhotos, "hoarding bug.png"), copy.GetTexture("_BaseColorMap"));
                // The copy's base color is reset to white, while the source keeps its red and gets
                // no texture.
                Assert.Equal(Color.white, copy.GetColor("_BaseColor"));
                Assert.Equal(new Vector2(3, 3), copy.GetTextureScale("_BaseColorMap"));
                Assert.Null(source.GetTexture("_BaseColorMap"));
                Assert.Equal(new Color(1, 0, 0), source.GetColor("_BaseColor"));
                // A child on the MapRadar layer and a child grabbable item keep their own
                // materials.
                Assert.Equal("MapDotMat", Shown(radarDot).name);
                Assert.Equal("HeldItemMat", Shown(heldItem).name);
            }
            finally { Plugin.Tiling.Value = 1; }
        }

        [Fact]
        public void MaskedEnemyGetsThePhotoAtOnceWhenItsSuitChanges()
        {
            var masked = Make<MaskedPlayerEnemy>("MaskedPlayerEnemy", Lit("ScavengerSuit"));
            masked.enemyType = new EnemyType { enemyName = "Masked" };
            masked.GetComponent<MeshRenderer>().sharedMaterials = new[] { Lit("BunnySuit") };

            // No frame runs here, so the swap must happen inside SetSuit itself.
            masked.SetSuit(2);

            Assert.Same(Plugin.MainPhotos.Choose("Masked", out _).Texture, Shown(masked).GetTexture("_BaseColorMap"));
        }

        [Fact]
        public void MonsterKeepsItsMaterialWithEnemiesOff()
        {
            Plugin.Enemies.Value = false;
            try
            {
                var source = Lit("BeeMat");
                var bees = Make<EnemyAI>("Bees", source);
                bees.enemyType = new EnemyType { enemyName = "Bee" };
                // Two frames are enough for the swap in the monster test, so an unchanged material
                // here comes from the switch alone.
                Frames(2);
                Assert.Same(source, Shown(bees));
            }
            finally { Plugin.Enemies.Value = true; }
        }

        [Fact]
        public void ShaderWithoutABaseTextureIsLeftAloneAndTheSwapLineSaysSo()
        {
            var masked = Make<MaskedPlayerEnemy>("MaskedPlayerEnemy", Lit("Suit"));
            masked.enemyType = new EnemyType { enemyName = "Masked" };
            var eyes = new Material(new Shader("Custom/Eyes", "_Color")) { name = "Eyes" };
            Make<MeshRenderer>("Eyes", eyes, masked.transform);

            // The child's shader has only _Color, so one of the two materials is swapped and the
            // log names Custom/Eyes as lacking both base-texture properties.
            var log = LogOf(() => masked.SetSuit(1));

            Assert.Contains("заменено материалов: 1 из 2", log);
            Assert.Contains("без _BaseColorMap/_MainTex: Custom/Eyes", log);
            // Index 1 is the eyes, because the masked object's own renderer is listed before its
            // child's.
            Assert.Same(eyes, masked.GetComponentsInChildren<MeshRenderer>()[1].sharedMaterials[0]);
        }

        [Fact]
        public void ScrapGetsAPhotoAfterStartAndAgainWhenItsValuesAreSynced()
        {
            var source = Lit("AxleMat");
            var scrap = MakeItem<GrabbableObject>("Large axle", true, source);
            // A ragdoll body counts as scrap yet must keep its material, both after Start and
            // after the sync.
            var body = MakeItem<RagdollGrabbableObject>("Body", true, Lit("BodyMat"));
            Frames(2);
            var photo = Plugin.MainPhotos.Choose("Large axle", out _).Texture;
            Assert.Same(photo, Shown(scrap).GetTexture("_BaseColorMap"));
            Assert.Equal("BodyMat", Shown(body).name);

            // The original material is put back so the next assertion shows the value sync
            // reapplying the photo.
            scrap.GetComponent<MeshRenderer>().sharedMaterials = new[] { source };
            new GameObject("RoundManager").AddComponent<RoundManager>().SyncScrapValuesClientRpc(
                new[] { new NetworkObjectReference(scrap.NetworkObject), new NetworkObjectReference(body.NetworkObject) },
                new[] { 40, 0 });

            Assert.Same(photo, Shown(scrap).GetTexture("_BaseColorMap"));
            Assert.Equal("BodyMat", Shown(body).name);
        }

        [Fact]
        public void StoreItemGetsAPhotos2PhotoButClipboardAndCaveDwellerGetNone()
        {
            // Photos2 holds only grandma.png, so the flashlight must get that one; the clipboard
            // and the cave dweller prop must keep theirs.
            var flashlight = MakeItem<GrabbableObject>("Flashlight", false, Lit("FlashlightMat"));
            var clipboard = MakeItem<GrabbableObject>("Clipboard", false, Lit("ClipboardMat"));
            var caveDweller = MakeItem<CaveDwellerPhysicsProp>("Maneater", false, Lit("ManeaterMat"));
            Frames(2);

            Assert.Same(Photo(Plugin.StorePhotos, "grandma.png"), Shown(flashlight).GetTexture("_BaseColorMap"));
            Assert.Equal("ClipboardMat", Shown(clipboard).name);
            Assert.Equal("ManeaterMat", Shown(caveDweller).name);
        }

        [Fact]
        public void SceneLoadPutsPaintingPhotosInPlaceAndWarnsOnceOfAMissingFile()
        {
            // The (Instance) suffix must not stop the match; RuinsByTheSea is expected to find
            // manor_painting_1.jpg, which Paintings lacks.
            var painting = Lit("LethalGothicPainting (Instance)");
            Lit("RuinsByTheSea");

            var log = LogOf(() =>
            {
                SceneManager.LoadScene("Level1");
                SceneManager.LoadScene("Level2");
            });

            Assert.Same(Photo(Plugin.PaintingPhotos, "classic_painting.png"), painting.GetTexture("_BaseColorMap"));
            // Two scene loads, yet the missing-file warning must appear on only one line.
            Assert.Single(log.Split('\n'), line => line.Contains("RuinsByTheSea: нет файла manor_painting_1.jpg"));
        }

        [Fact]
        public void ShipStartWritesTheNameFiles()
        {
            // A loose EnemyType named Bracken and a level entry named " bracken " must end up as
            // one line; names must be trimmed, sorted and unique ignoring case, with blank ones
            // dropped.
            new EnemyType { enemyName = "Bracken" };
            var level = new SelectableLevel();
            level.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = " bracken " } });
            level.OutsideEnemies.Add(new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = " Forest giant " } });
            level.DaytimeEnemies.Add(new SpawnableEnemyWithRarity { enemyType = new EnemyType { enemyName = " " } });
            var ship = new GameObject("StartOfRound").AddComponent<StartOfRound>();
            ship.levels = new[] { level };
            ship.allItemsList = new AllItemsList { itemsList = { new Item { itemName = "Gold bar", isScrap = true }, new Item { itemName = "Shovel" }, new Item { itemName = "Large axle", isScrap = true } } };

            Frames(1);

            var enemies = File.ReadAllLines(Path.Combine(Dir, "Photos", "_enemy_names.txt"));
            Assert.Equal(enemies.OrderBy(n => n, StringComparer.OrdinalIgnoreCase), enemies);
            Assert.Equal(enemies.Distinct(StringComparer.OrdinalIgnoreCase), enemies);
            Assert.Single(enemies, n => n.Equals("bracken", StringComparison.OrdinalIgnoreCase));
            Assert.Contains("Forest giant", enemies);
            Assert.DoesNotContain(enemies, string.IsNullOrWhiteSpace);
            // Scrap names go to Photos and the other item names to Photos2.
            Assert.Equal(new[] { "Gold bar", "Large axle" }, File.ReadAllLines(Path.Combine(Dir, "Photos", "_scrap_names.txt")));
            Assert.Equal(new[] { "Shovel" }, File.ReadAllLines(Path.Combine(Dir, "Photos2", "_item_names.txt")));
        }

        [Fact]
        public void ChoosePrefersTheShortestMatchingNameThenAStableHash()
        {
            // Bee matches both bee.png and bee hive.png, and the shorter name wins; Hoarding_bug
            // shows that underscore and case are evened out before matching.
            Assert.Equal("bee.png", Plugin.MainPhotos.Choose("Bee", out var reason).FileName);
            Assert.Equal("hoarding bug.png", Plugin.MainPhotos.Choose("Hoarding_bug", out var normalisedReason).FileName);
            Assert.Equal(new[] { "по имени файла", "по имени файла" }, new[] { reason, normalisedReason });

            // Fresh libraries, so the hash and not a cached choice is what gives the same photo.
            PhotoLibrary Fresh() { var library = new PhotoLibrary("Photos"); library.Load(Path.Combine(Dir, "Photos")); return library; }
            var first = Fresh();
            var second = Fresh();
            // No file name matches Thumper, yet two separate libraries must agree, so the pick
            // comes from a stable hash.
            Assert.Equal(first.Choose("Thumper", out reason).FileName, second.Choose("Thumper", out _).FileName);
            Assert.Equal("по хешу", reason);
            // Salts 1 to 20 must not all give the same file, so the salt takes part in the pick.
            var perInstance = Enumerable.Range(1, 20).Select(salt => first.Choose("Thumper", out _, (ulong)salt).FileName);
            Assert.True(perInstance.Distinct().Count() > 1);

            // A library that was never loaded has nothing to choose and gives null.
            Assert.Null(new PhotoLibrary("Empty").Choose("Thumper", out _));
        }
    }
}
