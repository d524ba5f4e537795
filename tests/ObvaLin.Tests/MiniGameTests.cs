/*
 * Engine tests for the mini game and its popups. Helpers build a disabled MiniGame and a
 * FieldCellUI that holds every child part the screen's prefab would give it; the cell is activated
 * only after all its references are set. The tests cover how found patterns are credited to lots
 * and where a cell's element sprite returns between rounds. They also check how a tapped coin
 * spreads its flying coins, how the end popup lays out its coin count, and that a closed attempts
 * popup stops answering ad results.
 */
using System.Linq;
using ObvaLin.GameData;
using UnityEngine;
using Xunit;

namespace ObvaLin.Tests
{
    [Collection("Engine")]
    public class MiniGameTests
    {
        [Fact]
        public void AFoundPatternCreditsItsOwnLotAndCoinCellsAreCountedApart()
        {
            var core = GameTestHost.Start();
            // The static zone index is set before the game is built; each found item is later
            // expected to carry this same index.
            MiniGame.ZoneIndex = Tables.GetZoneIndex("Zigot");
            var game = new GameObject("MiniGame").AddComponent<MiniGame>();
            // An empty bundle array leaves no sprite bundles to preload before the two frames run
            // next.
            game.bundlesToPreload = new PPSpriteBundle[0];
            EngineHost.RunFrames(2);

            var cells = game.fieldCells.Cast<FieldCell>().ToList();
            // Each coin-pattern cell must match one entry in coinsGonnaDrop, and no coin pattern
            // may appear among the items on the field.
            Assert.Equal(game.coinsGonnaDrop.Count, cells.Count(c => c.type == Tables.CoinPatternName));
            Assert.DoesNotContain(game.itemsAtField, i => i.type == Tables.CoinPatternName);

            foreach (var cell in cells) cell.Open();
            // Pearls are left out of the credited patterns, so at least two other patterns must be
            // found once every cell is open.
            var found = game.itemsAtField.Where(i => i.type != Tables.PearlPatternName).ToList();
            Assert.True(found.Count >= 2);
            // Both lists are sorted and compared item by item, so each found item, duplicates
            // included, must be credited once.
            Assert.Equal(found.Select(i => i.type).OrderBy(t => t), game.lotsCollectedLastGame.OrderBy(t => t));
            foreach (var item in found)
            {
                // Each item's zone and lot indexes must point at a table lot whose pattern name is
                // the item's type, and the core must hold that lot.
                Assert.Equal((MiniGame.ZoneIndex, item.type), (item.zoneIndex, Tables.zones[item.zoneIndex].lots[item.lotIndex].patternName));
                Assert.NotNull(core.FindLot(MiniGame.ZoneIndex, item.lotIndex));
            }
            // One waiting-to-build lot is expected per found item.
            Assert.Equal(found.Count, core.lotsWaitingToBuild.Count);
        }

        /// <summary>The mini game as its scene has it, without a field of its own.</summary>
        static MiniGame Game()
        {
            var game = new GameObject("MiniGame").AddComponent<MiniGame>();
            // Disabling it keeps its Start and Update from running; the tests fill only the
            // fieldCells entries they use.
            game.enabled = false;
            return game;
        }

        /// <summary>
        /// Adds a new child object carrying a component of type T under the parent and returns that
        /// component.
        /// </summary>
        static T Part<T>(Component parent, string name) where T : Component
        {
            var part = new GameObject(name).AddComponent<T>();
            part.transform.parent = parent.transform;
            return part;
        }

        /// <summary>A field cell as the screen's prefab gives it.</summary>
        static FieldCellUI Cell(int i, int j)
        {
            var go = new GameObject("Cell");
            // The object stays inactive while parts are added and linked, so FieldCellUI's Awake
            // and OnEnable run at SetActive(true) with every reference already set.
            go.SetActive(false);
            go.AddComponent<PPSprite>();
            go.AddComponent<PPSpriteButton>();
            var cell = go.AddComponent<FieldCellUI>();
            (cell.indexI, cell.indexJ) = (i, j);
            cell.uiJob = Part<UIJob>(cell, "UIJob");
            cell.uiJob.enabled = false;
            // One empty sprite bundle slot per zone.
            cell.uiJob.zonesSpriteBundles = new PPSpriteBundle[Tables.zones.Length];
            cell.uiJob.cellOpenParticle = new GameObject("Particle");
            cell.uiJob.panelOpenSound = new PPAudioClipAlias();
            cell.uiJob.gatherSpot = new GameObject("GatherSpot").transform;
            // The gather spot sits 300 units up, away from the element, so the test can tell
            // whether the element came back to its place.
            cell.uiJob.gatherSpot.position = new Vector3(0f, 300f, 0f);
            cell.cornersObj = Part<CornersUI>(cell, "Corners");
            cell.cloudObj = Part<PPSprite>(cell, "Cloud");
            cell.cellElementSprite = Part<PPSprite>(cell, "Element");
            cell.cellBackSprite = Part<PPSprite>(cell, "Back");
            go.SetActive(true);
            return cell;
        }

        [Fact]
        public void AnItemOpenedOrRevealedGoesBackToItsPlaceForTheNextRound()
        {
            GameTestHost.Start();
            var game = Game();
            var cell = Cell(2, 3);
            var element = cell.cellElementSprite.transform;
            // The element's starting world position, to which both parts of the test expect it to
            // return.
            var place = element.position;

            // Tapped open, then gathered once its item is complete.
            game.fieldCells[2, 3] = new FieldCell { type = "shell" };
            cell.GetComponent<PPSpriteButton>().Tap(null);
            EngineHost.RunFrames(10);
            cell.StartCoroutine(cell.MoveToGatherPoint());
            EngineHost.RunFrames(30);
            Assert.True(cell.isGathered);
            Assert.Equal(place, element.position);

            // Left unopened and revealed at the end, two rounds running: the same depth each time.
            for (int round = 0; round < 2; ++round)
            {
                // Each round starts with the game's restart event, then puts a fresh model cell of
                // the same type in place.
                game.events.DispatchEvent(MiniGame.GameRestartEvent, game);
                game.fieldCells[2, 3] = new FieldCell { type = "shell" };
                cell.StartCoroutine(cell.OpenIfNotEmpty());
                // Checked right after the coroutine starts, before any frame runs: the element is
                // 0.13 above its place in z, to four decimals, and the second round must not add
                // another 0.13.
                Assert.Equal(place.z + 0.13f, element.position.z, 4);
            }
        }

        [Fact]
        public void ATappedCoinBurstsIntoCoinsEvenlyAroundACircle()
        {
            GameTestHost.Start();
            var main = new GameObject("MainGame").AddComponent<MainGame>();
            main.enabled = false;
            main.coinClickSound = new PPAudioClipAlias();
            // Built inactive so its prototype, particle, curve point and target are set before its
            // start-up code runs on SetActive(true).
            var coin = GameTestHost.Build<DropCoin>(false);
            coin.flyCoinPrototype = new GameObject("FlyCoin");
            coin.gatherParticle = new GameObject("Particle");
            coin.p3 = new Vector2(40f, 0f);
            coin.targetTranslateTo.position = new Vector3(0f, 2000f, 0f);
            coin.gameObject.SetActive(true);
            EngineHost.RunFrame();

            var from = coin.transform.position;
            coin.button.Tap(coin.button);
            // Each flying coin has made its first step along its own direction: a whole share of
            // the circle, each share once.
            var angles = Object.FindObjectsOfType<Transform>().Where(t => t.name == "FlyCoin(Clone)")
                .Select(t => Mathf.Repeat(Mathf.Atan2(t.position.y - from.y, t.position.x - from.x) / Mathf.Deg2Rad, 360f)).ToList();
            Assert.NotEmpty(angles);
            // With n coins each share is 360/n degrees; for four coins at 0, 90, 180 and 270
            // degrees, a/share gives 0, 1, 2 and 3.
            float share = 360f / angles.Count;
            // Each angle must be a whole number of shares, to two decimals.
            Assert.All(angles, a => Assert.Equal(Mathf.Round(a / share), a / share, 2));
            // Rounding and taking the result modulo n maps a coin at almost 360 degrees back to
            // share 0, so n distinct indexes mean no share is used twice.
            Assert.Equal(angles.Count, angles.Select(a => Mathf.RoundToInt(a / share) % angles.Count).Distinct().Count());
        }

        [Fact]
        public void TheCoinsFoundAreShownBesideTheCoinIconAndThePairIsCentred()
        {
            // Built inactive and never started, so only PlaceCoinContainer's layout is exercised.
            var popup = GameTestHost.Build<GameEndPopup>(false);
            // Each part gets a two-vertex mesh whose bounds are its width, centred on zero:
            // container 200, icon 40, text 60.
            foreach (var (part, width) in new (Component, float)[] { (popup.coinsContainer, 200f), (popup.coinsIcon, 40f), (popup.coinsCollectedText, 60f) })
                part.gameObject.AddComponent<MeshFilter>().mesh = new Mesh { vertices = new[] { new Vector3(-width / 2, 0f, 0f), new Vector3(width / 2, 10f, 0f) } };
            popup.PlaceCoinContainer();
            // Icon, 18 apart, then the text from its left edge: 40 + 18 + 60 across -59..59.
            Assert.Equal(-39f, popup.coinsIcon.transform.position.x);
            // The icon spans -59..-19 and so is centred at -39; the text's x is its left edge, 18
            // further on at -1.
            Assert.Equal(-1f, popup.coinsCollectedText.transform.position.x);
        }

        [Fact]
        public void AClosedAttemptsPopupNoLongerAnswersAdEvents()
        {
            GameTestHost.Start();
            Game();
            // The alert popup prefab is registered so that a failed video could raise an alert the
            // test can count.
            EngineHost.AddPrefab("Prefabs/AlertPopup", GameTestHost.Build<AlertPopup>());
            var popup = GameTestHost.Build<AttempsEndPopup>();
            EngineHost.RunFrames(20);
            // Finishing closes the popup; after 20 frames it must be destroyed.
            popup.FinishGame(popup.finishButton);
            EngineHost.RunFrames(20);
            Assert.True(popup == null);

            // A video shown later from elsewhere fails: no alert of the closed popup comes up.
            int alerts = Object.FindObjectsOfType<AlertPopup>().Length;
            // The ad is shown from outside the popup, and the number of alert popups must not
            // change.
            Heyzap.HZIncentivizedAd.Show();
            EngineHost.RunFrame();
            Assert.Equal(alerts, Object.FindObjectsOfType<AlertPopup>().Length);
        }
    }
}
