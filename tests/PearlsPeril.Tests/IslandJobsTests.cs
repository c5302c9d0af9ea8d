/*
 * Drives the home island end to end through real scenes and pointer events. Each test starts its
 * own GameRun and registers scene builders in SceneContent that give the island's scenes the
 * objects their scene files would hold. It then logs a new player in, edits that player's save on
 * the server and restarts onto the island. IslandSceneFiles must be in force before Arrive,
 * because Arrive wraps its IslandUI builder, and disposing it removes the builders registered by
 * then. Input arrives through ExecuteEvents (Tap, Drag, Click) or by object name through
 * GameRun.Press. Results are read at once from services under PPContext.Root, while the server's
 * save catches up later and is polled with RunUntil.
 */
using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;
using Newtonsoft.Json.Linq;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace PearlsPeril.Tests
{
	/// <summary>
	/// No class fixture is shared: each test makes and disposes its own GameRun and its own scene
	/// builders rather than reusing one booted game.
	/// </summary>
	public class IslandJobsTests
	{
		/// <summary>
		/// The server serves these item definitions. Times are in milliseconds: the bakery's
		/// upgrade runs 60000 and its contract pays 30 coins per 60000, so a collected contract
		/// takes the 1000 coins the tests treat as a new player's to 1030. Each level's costs map
		/// material id to amount: level 0 asks 2 of material 1, level 1 asks 3. Prestige per level
		/// is 10 then 25 for the bakery and 50 then 80 for the lighthouse. The bench costs 50
		/// coins, gives 5 prestige and sells for 20.
		/// </summary>
		const string Items = """
		[
			{ "id": "1", "name": "bakery", "category": "buildings", "width": 2, "height": 2, "coins": 100, "sales_revenue": 40, "sellable": 1,
			  "complete_timer": 60000, "complete_cost": 20, "discount": 20,
			  "level": [ { "prestige": 10, "costs": [ { "1": 2 } ] }, { "prestige": 25, "costs": [ { "1": 3 } ] } ], "contract": { "coins": 30, "time": 60000 } },
			{ "id": "2", "name": "bench", "category": "decorations", "width": 1, "height": 1, "coins": 50, "sales_revenue": 20, "prestige": 5, "sellable": 1 },
			{ "id": "3", "name": "statue", "category": "decorations", "width": 1, "height": 1, "cash": 5, "prestige": 8, "sellable": 0 },
			{ "id": "30", "name": "lighthouse", "category": "monuments", "width": 2, "height": 2, "level": [ { "prestige": 50, "costs": [] }, { "prestige": 80, "costs": [] } ] },
			{ "id": "25", "name": "town hall", "category": "buildings", "width": 2, "height": 2, "level": [ { "prestige": 1, "costs": [] }, { "prestige": 2, "costs": [] } ] }
		]
		""";

		/// <summary>
		/// Writes the shared definitions first and calls configure afterwards, so a test's change
		/// (such as a shorter complete_timer) overrides them before Boot reads the config. After
		/// the play button, either the cliffhanger adventure scene or the island counts as logged
		/// in.
		/// </summary>
		static IContext LogIn(GameRun game, System.Action<JObject> configure = null)
		{
			game.Server.Config["definitions_iso_items"]["standard"] = JArray.Parse(Items);
			game.Server.Config["definitions_materials"]["standard"] = JArray.Parse("""[ { "id": 1, "name": "wood", "rarity": "common", "cash": 2, "max": 99 } ]""");
			game.Server.Config["definitions_scenes"]["standard"]["scenes"] = JArray.Parse("""[ { "id": "01-01-01", "unlock": 0, "clues": [ 1, 2, 3 ], "mastery": [ 1, 2, 3 ] }, { "id": "01-01-02", "unlock": 50, "clues": [ 1, 2, 3 ], "mastery": [ 1, 2, 3 ] } ]""");
			configure?.Invoke(game.Server.Config);
			game.Boot();
			Assert.True(game.RunUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.name == "playButton")));
			game.Press("playButton");
			Assert.True(game.RunUntil(() => game.SceneLoaded("AdvSceneCliffhanger") || game.SceneLoaded("Island")));
			return PPContext.Root;
		}

		/// What a scene file holds under its root beyond the engine's one level of blanks: each empty scene field
		/// of the root's parts, and of their parts in turn, a blank object or asset of its type (an empty array for
		/// a list).
		static void SceneFile(Transform root)
		{
			// ToList snapshots the parts before any filling, so blanks made during the loop are
			// not revisited here. They are filled by Blanks' own recursion one level shallower.
			// Depth 3 reaches a part's fields, the blanks in them and those blanks' blanks.
			foreach (var part in root.GetComponentsInChildren<MonoBehaviour>(true).ToList())
				Blanks(part, 3);
			// A scroll view whose content is still null after the filling gets a content child, so
			// anything that scrolls it finds a RectTransform there.
			foreach (var scroll in root.GetComponentsInChildren<ScrollRect>(true).Where(s => s.content == null))
				scroll.content = (RectTransform)Child(scroll.transform, "content").transform;
		}

		/// <summary>
		/// Every made object carries a RectTransform so UI code can size and place it. SetParent
		/// with false keeps the new object's local position, rotation and scale rather than its
		/// world placement.
		/// </summary>
		static GameObject Child(Transform parent, string name)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>
		/// Three panels, material0 to material2, in that order; the region test clicks the buy
		/// button of index 2 to buy the missing wood.
		/// </summary>
		static PanelMaterial[] MaterialPanels(Transform root)
		{
			return Enumerable.Range(0, 3).Select(i => Child(root, "material" + i).AddComponent<PanelMaterial>()).ToArray();
		}

		/// <summary>
		/// Looks the field up by name on the target's runtime type, public or not. A wrong name
		/// makes GetField return null, and the call then throws NullReferenceException. A field
		/// written here before SceneFile runs already holds a value, so Blanks keeps it.
		/// </summary>
		static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).SetValue(target, value);
		}

		/// The island's scenes and the screens its jobs open, as their files hold them (the HUD's buttons, panels and
		/// popup triggers, the iso items' prefabs and camera, the bubble prefab, the inventory's tabs, the tutorials'
		/// popups and overlay); they go again when the test ends.
		internal static System.IDisposable IslandSceneFiles()
		{
			// SceneContent maps a scene's name to a builder that receives the scene's root
			// transform. Assigning a name replaces any builder already stored under it.
			var content = UnityEngine.SceneManagement.SceneManager.SceneContent;
			// These three screens need nothing beyond the generic blank filling.
			foreach (var scene in new[] { "LoaderSceneUI", "EnergyShopUI", "CurrencyShopUI" })
				content[scene] = SceneFile;
			// The shop's category tabs, named as the shop reads them, in its toggle group; its table scrolls a content of its own.
			content["IslandShop"] = root =>
			{
				// The group and the toggles are set before SceneFile so it keeps them; the
				// toggles' names are what game.Press looks up, for example "Button - Decorations".
				var group = Child(root, "tabs").AddComponent<ToggleGroup>();
				Set(root.GetComponent<IslandShopRoot>(), "toggleGroup", group);
				Set(root.GetComponent<IslandShopRoot>(), "toggles", new[] { "Buildings", "Decorations", "Plants", "Seasonal" }.Select(category =>
				{
					var toggle = Child(group.transform, "Button - " + category).AddComponent<Toggle>();
					toggle.group = group;
					return toggle;
				}).ToArray());
				SceneFile(root);
				foreach (var table in root.GetComponentsInChildren<Alsanor.UI.TableView>(true))
					SceneFiles.Scrolling(table);
				// The spinner and the cells are laid out on the screen.
				Get<GameObject>(Get<ShopContentView>(root.GetComponent<IslandShopRoot>(), "contentView"), "prefabSpinner").AddComponent<RectTransform>();
				// Only cells still without a RectTransform get one. The spinner above can only be
				// read after SceneFile, which made it as a blank GameObject.
				foreach (var cell in root.GetComponentsInChildren<ShopItemView>(true).Where(c => c.GetComponent<RectTransform>() == null))
					cell.gameObject.AddComponent<RectTransform>();
			};
			// The building and region popups list a price's three resources (currency, badges, material) in panels.
			content["BuildingUpgrade"] = root =>
			{
				// The panel array is set before SceneFile, so it is kept (Blanks fills only null
				// arrays). Because the panels are already children of the root, SceneFile also
				// fills each panel's own empty fields.
				Set(root.GetComponent<BuildingUpgradeRoot>(), "materials", MaterialPanels(root));
				SceneFile(root);
			};
			content["RegionUnlock"] = root =>
			{
				// Same order as the building popup: the requirement panels first, then the filling
				// that keeps them and completes them.
				Set(root.GetComponent<RegionUnlockRoot>(), "requirements", MaterialPanels(root));
				SceneFile(root);
			};
			// The inventory tutorials' intros close by their button; the overlay draws on its canvas with its arrow,
			// speech bubble and the button it moves over a building.
			content["InventoryTutorialUI"] = root =>
			{
				var popup = root.GetComponent<InventoryTutorialUIRoot>();
				// Tests press "okButton" to leave the intro; its listener calls the popup's
				// CloseView directly.
				Child(root, "okButton").AddComponent<Button>().onClick.AddListener(popup.CloseView);
			};
			content["BuildingInventoryTutorialUI"] = root =>
			{
				var popup = root.GetComponent<BuildingInventoryTutorialUIRoot>();
				Child(root, "okButton").AddComponent<Button>().onClick.AddListener(popup.CloseView);
			};
			content["TutorialOverlay"] = root =>
			{
				var overlay = root.GetComponent<TutorialOverlayRoot>();
				// collectionsButton is a public field and is assigned directly. The building
				// inventory test later presses "collectionsButton(Clone)", a copy made from this
				// object.
				overlay.collectionsButton = Child(root, "collectionsButton");
				overlay.collectionsButton.AddComponent<Button>();
				Set(overlay, "bubbleLayout", Child(root, "bubbleLayout").AddComponent<BubbleLayout>());
				// The canvas and arrow manager sit on the root object itself. SceneFile runs last,
				// so it keeps these fields and fills only what is still empty.
				Set(overlay, "canvas", root.gameObject.AddComponent<Canvas>());
				Set(overlay, "arrowManager", root.gameObject.AddComponent<PearlsPeril.Tutorial.ArrowManager>());
				SceneFile(root);
			};
			content["IslandInventory"] = root =>
			{
				// SceneFile runs first here, so its blanks exist before the navigation's toggle
				// group is looked up below.
				SceneFile(root);
				// A tab per type under the navigation's toggle group (which the navigation may leave with none on), each
				// with its content prefab; the unlimited energy content is a snapping scroll view of the four token views.
				var group = root.GetComponentInChildren<InventoryTabNavigation>(true).GetComponentInChildren<ToggleGroup>(true);
				group.allowSwitchOff = true;
				var prefabs = Child(root, "prefabs");
				// The inactive prefabs parent keeps the content and item templates out of the live
				// inventory. The tests find copies of them in the content container, such as
				// "RewardablesContent(Clone)".
				prefabs.SetActive(false);
				// Five tab types are made in this order, yet the inventory test gets back four,
				// all but Buildings, so which tabs appear is decided by the game rather than here.
				foreach (var type in new[] { InventoryTabType.Materials, InventoryTabType.UnlimitedEnergy, InventoryTabType.IsoItems, InventoryTabType.Buildings, InventoryTabType.Rewardables })
				{
					// Content objects are named after the type, such as "IsoItemsContent"; the
					// badges test checks that its copy is the first child of the container.
					var content = Child(prefabs.transform, type + "Content");
					if (type == InventoryTabType.UnlimitedEnergy)
					{
						var tokens = Child(content.transform, "tokens");
						content.AddComponent<ScrollRect>().content = (RectTransform)tokens.transform;
						content.AddComponent<EasySnapper>();
						var view = content.AddComponent<InventoryUnlimitedEnergyContentView>();
						// Names and order matter: the test indexes the views 0 to 3 as ue60, ue15,
						// ue10 and ue5, so a save holding 2 unlimited_energy_5 reads "0", "0",
						// "0", "2".
						foreach (var field in new[] { "ue60View", "ue15View", "ue10View", "ue5View" })
						{
							var token = Child(tokens.transform, field).AddComponent<InventoryUnlimitedEnergyView>();
							// Each token view is made after SceneFile has run, so it is filled two
							// levels deep by its own Blanks call.
							Blanks(token, 2);
							Set(view, field, token);
						}
					}
					else if (type != InventoryTabType.Materials)
					{
						// The stored or rewarded items, a button each, made from a prefab kept out of the live content.
						var view = content.AddComponent<InventoryIsoItemsContentView>();
						// The item button template is named type + "Item". The tests press its
						// copies, "IsoItemsItem(Clone)" and "RewardablesItem(Clone)". It lives
						// under the inactive prefabs parent, not under the content.
						var item = Child(prefabs.transform, type + "Item").AddComponent<Button>();
						Child(item.transform, "label").AddComponent<TMPro.TextMeshProUGUI>();
						Set(view, "tabType", type);
						Set(view, "itemPrefab", item);
						Set(view, "itemContainer", Child(content.transform, "items").transform);
					}
					// Tabs are named "tab" + type, so "tabIsoItems" is what the store test
					// presses; each tab's toggle joins the shared group.
					var tab = Child(group.transform, "tab" + type).AddComponent<InventoryTab>();
					Set(tab, "tabType", type);
					Set(tab, "contentPrefab", content);
					tab.GetComponent<Toggle>().group = group;
				}
			};
			content["IslandIsoUI"] = root =>
			{
				// The iso UI's canvas and the selection panels under it, each showing for its kind of item; the buildings'
				// panel has a store button, the preview panel fades its buttons.
				var panels = Get<IslandIsoUIController>(root.GetComponent<IslandIsoUIRoot>(), "islandIsoUiController");
				var items = Child(panels.transform, "panelSelectionMiscellaneous").AddComponent<PanelSelectionMiscellaneous>();
				Child(panels.transform, "panelBuildingTimer").AddComponent<PanelBuildingTimer>();
				var monuments = Child(panels.transform, "panelSelectionMonuments").AddComponent<PanelSelectionMonuments>();
				var preview = Child(panels.transform, "panelPreviewButtons").AddComponent<PanelPreviewButtons>();
				// Panels made above are filled by SceneFile. The store and sell renderers below
				// are made afterwards and are filled by explicit Blanks calls.
				root.gameObject.AddComponent<Canvas>();
				SceneFile(root);
				// animationInventoryStoreItem only exists once SceneFile has made it as a blank
				// GameObject, so its Animator is added after that.
				Get<GameObject>(root.GetComponent<IslandIsoUIRoot>(), "animationInventoryStoreItem").AddComponent<Animator>();
				var store = Child(panels.PanelSelectionBuildings.transform, "buildingStore").AddComponent<PanelStoreButtonRenderer>();
				// The building inventory test stores a building by pressing "buttonStore(Clone)",
				// a copy of the button set here.
				Set(store, "buildingInventory", true);
				Set(store, "buttonStore", Child(store.transform, "buttonStore").AddComponent<Button>());
				// The buildings' and the monuments' panels have an upgrade button; the other items' panel a sell and a store button.
				foreach (var renderer in new Component[] { Child(panels.PanelSelectionBuildings.transform, "buildingUpgrade").AddComponent<PanelUpgradeButtonRenderer>(),
					Child(monuments.transform, "monumentUpgrade").AddComponent<PanelUpgradeButtonRenderer>(),
					Child(items.transform, "itemSell").AddComponent<PanelSellButtonRenderer>(), Child(items.transform, "itemStore").AddComponent<PanelStoreButtonRenderer>() })
					Blanks(renderer, 2);
				// Only the preview's buy and cancel buttons get a CanvasGroup; the town hall test
				// reads the cancel one's interactable and alpha.
				foreach (var button in new[] { "buttonBuy", "buttonCancel" })
					Get<Button>(preview, button).gameObject.AddComponent<CanvasGroup>();
				// The bubble test clicks bubbles made from this prefab.
				panels.PrefabInfoBubble.gameObject.AddComponent<Button>();
			};
			content["IslandIso"] = root =>
			{
				// SceneFile runs first, so each item view prefab gets blank spriteAnimator and
				// constructionOverlay objects, which the loop then destroys and clears.
				SceneFile(root);
				// An item view's prefab holds its sprite in a sorting group; the animation and construction overlays are
				// made when an item needs them.
				foreach (var prefab in root.GetComponentsInChildren<PearlsPeril.Island.IsoItems.IsoItemView>(true))
				{
					prefab.gameObject.AddComponent<UnityEngine.Rendering.SortingGroup>();
					Object.DestroyImmediate(prefab.spriteAnimator.gameObject);
					Object.DestroyImmediate(prefab.constructionOverlay.gameObject);
					// Both fields end null, so an item's view starts with neither overlay in
					// place.
					prefab.spriteAnimator = null;
					prefab.constructionOverlay = null;
				}
				// The construction overlays' library holds one for each item size and kind of overlay.
				var overlays = Get<ConstructionOverlayLibrary>(root.GetComponent<IslandIsoRoot>(), "constructionOverlayLibrary");
				// Sizes 1 and 2 cover the widths of every item in Items; each size gets one entry
				// per overlay kind, its id being the kind's enum value.
				foreach (var size in new[] { 1, 2 })
					foreach (PearlsPeril.Island.IsoItems.ConstructionOverlayType kind in System.Enum.GetValues(typeof(PearlsPeril.Island.IsoItems.ConstructionOverlayType)))
						overlays.Add(new ConstructionOverlayData { size = size, id = (int)kind, sprite = (Sprite)Placeholders.Asset(typeof(Sprite), "construction" + size + kind) });
				// The effects' prefabs: a text and a particle system per currency, kept out of the live scene.
				var effects = root.GetComponent<IslandIsoRoot>().isoItemEffectsController;
				effects.textEffect.AddComponent<TMPro.TextMeshPro>();
				var prefabs = Child(effects.transform, "prefabs");
				prefabs.SetActive(false);
				// Moving the effect templates under the inactive parent keeps them out of the live
				// scene; SetParent with false keeps their local placement.
				foreach (var prefab in new Component[] { effects.textEffect.transform, effects.coinsParticleSystem, effects.cashParticleSystem, effects.energyParticleSystem, effects.prestigeParticleSystem })
					prefab.transform.SetParent(prefabs.transform, false);
				// The island's camera, looking at the island from the front, kept over it while it pans.
				var camera = new GameObject("Main Camera") { tag = "MainCamera" };
				camera.transform.SetParent(root, false);
				// The camera is 1000 units in front of the island's plane. The tap test compares
				// only x and y, through a Vector2, with a tile's world position.
				camera.transform.position = new Vector3(0, 0, -1000);
				var lens = camera.AddComponent<Camera>();
				lens.orthographic = true;
				// The starting zoom. The zoom test later scrolls it to sizes 800 and 200.
				lens.orthographicSize = 600;
				camera.AddComponent<PositionClamper>();
				camera.AddComponent<EdgeScrollBehaviour>();
			};
			content["IslandUI"] = root =>
			{
				// The HUD draws on a canvas; its popup triggers sit on the trigger manager (here the two inventory
				// tutorials, the first pointing at the inventory button).
				root.gameObject.AddComponent<Canvas>();
				var hud = root.GetComponent<IslandUIRoot>();
				// Both tutorial triggers are added before SceneFile, so their empty fields are
				// filled as blanks.
				hud.triggerManager.gameObject.AddComponent<IsoInventoryTutorialTrigger>();
				hud.triggerManager.gameObject.AddComponent<BuildingInventoryPopupTrigger>();
				SceneFile(root);
				// After SceneFile, the inventory tutorial's button field is pointed at the HUD's
				// own inventory button, replacing its blank. The badges test presses
				// "inventoryBtn(Clone)", a copy of it.
				Set(hud.triggerManager.GetComponent<IsoInventoryTutorialTrigger>(), "buttonInventory", hud.islandUIView.inventoryBtn);
				// The energy refill label sits in a box of its own, which shows while energy refills.
				var resources = hud.islandUIView.panelResources;
				// The refill label moves into a new energyRefill child, so showing or hiding that
				// box shows or hides the label.
				Get<TMPro.TMP_Text>(resources, "labelEnergyRefillProgress").transform.SetParent(Child(resources.transform, "energyRefill").transform, false);
				hud.islandUIView.panelFriends.islandFriendItemPrefab.sendEnergyBtn.gameObject.AddComponent<SendEnergyButton>();
			};
			// The names are taken when this method returns. A builder a test registered earlier
			// (MissionsUI) is removed as well, and so is a later replacement under one of these
			// names (Arrive's IslandUI wrapper, the pan test's IslandIso). A name first added
			// after this point is not removed.
			var scenes = content.Keys.Where(scene => scene != "Bootstrap").ToList();
			return new SceneFilesGo(() => { foreach (var scene in scenes) content.Remove(scene); });
		}

		/// <summary>
		/// Runs the given undo on Dispose, so IslandSceneFiles can sit in a using block.
		/// </summary>
		sealed class SceneFilesGo : System.IDisposable
		{
			readonly System.Action undo;

			public SceneFilesGo(System.Action undo) { this.undo = undo; }

			public void Dispose() { undo(); }
		}

		/// <summary>
		/// Fills the empty scene fields of a part with blanks, depth levels deep: depth 0 returns
		/// at once, and each component blank made is filled with depth - 1.
		/// </summary>
		static void Blanks(Component part, int depth)
		{
			if (depth == 0)
				return;
			// Walks the part's class and its bases, stopping before MonoBehaviour. Each class
			// yields only its own fields (DeclaredOnly), so a base class's field is seen once, on
			// the class that declares it.
			for (var t = part.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (var field in t.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
				{
					// The loop skips fields that are neither public nor marked SerializeField,
					// readonly fields, injected fields (InjectAttribute, inherited too) and any
					// field already holding a non-null engine object.
					if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly || field.IsDefined(typeof(InjectAttribute), true)
						|| field.GetValue(part) is Object set && set != null)
						continue;
					// The field's type picks the blank. Arrays become empty. GameObjects and
					// components become child objects. Other engine objects come from
					// Placeholders.Asset, named after the field. Fields of plain types are left as
					// they are.
					var type = field.FieldType;
					if (type.IsArray)
					{
						// A null array becomes an empty array of its element type; an array
						// already set is kept unchanged.
						if (field.GetValue(part) == null)
							field.SetValue(part, System.Array.CreateInstance(type.GetElementType(), 0));
						continue;
					}
					// An abstract TMPro or UI field type is swapped for the first concrete type in
					// its assembly that can be assigned to it, so for example a text field gets
					// some concrete text component; First throws if there is none.
					if (type.IsAbstract && (type.Namespace == "TMPro" || type.Namespace == "UnityEngine.UI"))
						type = type.Assembly.GetTypes().First(c => !c.IsAbstract && type.IsAssignableFrom(c));
					if (type == typeof(GameObject))
					{
						// A GameObject field gets a new child named after the field, without a
						// RectTransform.
						var go = new GameObject(field.Name);
						go.transform.SetParent(part.transform, false);
						field.SetValue(part, go);
					}
					else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
					{
						// A component field gets a child carrying a RectTransform. A
						// Transform-typed field takes that child's own transform; any other
						// component is added to the child and then filled one level shallower.
						var go = new GameObject(field.Name, typeof(RectTransform));
						go.transform.SetParent(part.transform, false);
						var blank = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.AddComponent(type);
						field.SetValue(part, blank);
						Blanks(blank, depth - 1);
					}
					else if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type))
						field.SetValue(part, Placeholders.Asset(type, field.Name));
				}
		}

		/// Logs a new player in, gives the server's save the island that fill makes (the first scene mastered, so the
		/// start goes to the island) and restarts the game, which opens the home island from that save; waits until
		/// the island has loaded, with no exception on the way (its arrival popups start then).
		internal static IslandRoot Arrive(GameRun game, System.Action<JObject> fill, System.Action<JObject> configure = null, System.Action<GameObject> hud = null)
		{
			// The popup triggers the HUD's trigger manager holds besides the scene file's.
			var content = UnityEngine.SceneManagement.SceneManager.SceneContent["IslandUI"];
			// The IslandUI builder already registered is captured above, so IslandSceneFiles must
			// be in force first. The wrapper runs hud on the trigger manager's object before that
			// builder, so triggers hud adds have their fields filled by its SceneFile.
			if (hud != null)
				UnityEngine.SceneManagement.SceneManager.SceneContent["IslandUI"] = root => { hud(root.GetComponent<IslandUIRoot>().triggerManager.gameObject); content(root); };
			LogIn(game, configure);
			// Mastery is set before fill runs, so fill may still replace the scenes wholesale, as
			// the third-chapter test does.
			game.Server.Player["scenes"][0]["mastery"] = 1;
			fill(game.Server.Player);
			BootstrapRoot.Restart();
			Assert.True(game.RunUntil(() => game.SceneLoaded("Island")));
			// Exceptions are gathered only while the island finishes loading. The handler is
			// removed before the assertion, so a failure does not leave it attached.
			var thrown = new List<string>();
			System.Action<string, LogType> log = (message, type) => { if (type == LogType.Exception) thrown.Add(message); };
			UnityEngine.Engine.Logged += log;
			IslandRoot island = null;
			// The island root exists before its loading has ended, so the wait checks both; the
			// last root found is the one returned.
			bool loaded = game.RunUntil(() => (island = Object.FindObjectOfType<IslandRoot>()) != null && island.onFinishedLoading.WasDispatched);
			UnityEngine.Engine.Logged -= log;
			Assert.True(loaded && thrown.Count == 0, string.Join("\n", thrown));
			return island;
		}

		/// <summary>
		/// Appends one record to the save's iso_items. The default of -1 for finished_at and
		/// contract_finished_at is what the tests pass for no running upgrade or contract. Times
		/// are unix seconds, as Now gives them.
		/// </summary>
		static void Add(JObject save, int typeId, int x, int y, int level, int finishedAt = -1, int contractFinishedAt = -1)
		{
			((JArray)save["iso_items"]).Add(new JObject { ["type_id"] = typeId, ["x"] = x, ["y"] = y, ["level"] = level, ["finished_at"] = finishedAt, ["contract_finished_at"] = contractFinishedAt });
		}

		/// <summary>
		/// Whole unix seconds cast to int; tests offset it, for example Now - 5 for a contract that
		/// ended five seconds ago.
		/// </summary>
		static int Now => (int)System.DateTimeOffset.UtcNow.ToUnixTimeSeconds();

		[Fact]
		public void TheHomeIslandOpensFromTheSaveWithItsTimersContractsCloudsBlockersAndMonuments()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					// The bakery is 2 by 2, so one placed at 0,0 is also found at 1,1, where the
					// test reads it. A finish 100 seconds ahead loads it as upgrading, with a
					// timer.
					Add(save, 1, 0, 0, 0, finishedAt: Now + 100);
					// This contract ended five seconds ago and loads as finished; the one at 8,1
					// ends 100 seconds ahead and loads with a contract timer.
					Add(save, 1, 5, 1, 0, contractFinishedAt: Now - 5);
					Add(save, 1, 8, 1, 0, contractFinishedAt: Now + 100);
					Add(save, 2, 2, 2, 0);
					// Nine region cells, two set to 1. The test counts seven clouds, matching the
					// seven cells left at 0, with none at 5,0 and one at 0,5.
					save["regions"] = JArray.Parse("[ [ 1, 1, 0 ], [ 0, 0, 0 ], [ 0, 0, 0 ] ]");
				}, config =>
				{
					var rows = (JArray)config["definitions_iso_config"]["standard"]["access_map"];
					// Row 20 of the access map as a 40-bit mask: 2^40 - 1 sets bits 0 to 39, and
					// clearing bit 21 leaves one zero. The test then finds a blocker at 21,20 and
					// nothing at 22,20.
					rows[20] = (((1L << 40) - 1) & ~(1L << 21)).ToString();
					// The lighthouse comes from the island config rather than the save; the test
					// finds it at 20,10 at the locked level.
					config["definitions_iso_config"]["standard"]["iso_items"] = JArray.Parse("""[ { "type_id": "30", "x": 20, "y": 10, "level": 0 } ]""");
				});
				var context = PPContext.Root;
				var grid = context.Get<IGridMapService>();
				Assert.True(context.Get<IIsoLoaderService>().IsReady);

				var upgrading = grid.GetItemAt(1, 1);
				Assert.Equal(IsoItemState.Upgrading, upgrading.State);
				Assert.True(context.Get<IIsoItemUpgradeTimerService>().HasTimer(upgrading));
				var due = grid.GetItemAt(5, 1);
				Assert.True(due.IsContractFinished);
				Assert.True(context.Get<IIsoItemContractTimerService>().HasTimer(grid.GetItemAt(8, 1)));
				Assert.Equal("2", grid.GetItemAt(2, 2).Config.id);

				// The clouds category number makes GetItemAt look in the clouds layer instead of
				// the default one.
				int clouds = IsoCategory.CategoryNameToInt("clouds");
				Assert.Null(grid.GetItemAt(5, 0, clouds));
				Assert.NotNull(grid.GetItemAt(0, 5, clouds));
				Assert.Equal(7, grid.GetAllItems(i => i.IsCloud).Count);
				Assert.True(grid.GetItemAt(21, 20).IsBlocker);
				Assert.Null(grid.GetItemAt(22, 20));
				var monument = grid.GetItemAt(20, 10);
				Assert.Equal(IsoItem.MONUMENT_LOCKED_LEVEL, monument.Level);

				var views = context.Get<PearlsPeril.Island.IsoItems.IIsoItemViewControllerService>();
				// Views exist for the upgrading, due and monument items. Bubbles appear only on
				// the two items with a running or finished job, not on the idle bench.
				Assert.All(new[] { upgrading, due, monument }, item => Assert.NotNull(views.GetViewController(item)));
				var bubbles = context.Get<PearlsPeril.Island.Tooltip.IPanelInfoBubbleService>();
				Assert.True(bubbles.HasPanel(upgrading));
				Assert.True(bubbles.HasPanel(due));
				Assert.False(bubbles.HasPanel(grid.GetItemAt(2, 2)));
			}
		}

		[Fact]
		public void TheHomeIslandOpensFromASaveHoldingAnItemTheConfigNoLongerHas()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					// Type 99 has no definition; the island still loads, 3,3 stays empty and the
					// bench next to it is kept.
					Add(save, 99, 3, 3, 0);
					Add(save, 2, 2, 2, 0);
				});
				var grid = PPContext.Root.Get<IGridMapService>();
				Assert.Null(grid.GetItemAt(3, 3));
				Assert.Equal("2", grid.GetItemAt(2, 2).Config.id);
			}
		}

		[Fact]
		public void TheMissionsScreenShowsATaskWantingABuildingAtItsTopLevelBeforeThePlayerOwnsIt()
		{
			// The missions screen has a slot for the mission's task (gone with the island's scene files).
			UnityEngine.SceneManagement.SceneManager.SceneContent["MissionsUI"] = root =>
			{
				// The task array is set before SceneFile so it is kept. The key is registered
				// before IslandSceneFiles, so disposing that removes it too.
				Set(root.GetComponent<MissionsUIRoot>(), "missionTasks", new[] { Child(root, "task").AddComponent<MissionTaskItem>() });
				SceneFile(root);
			};
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// The hud callback reaches the sidebar's missions button through the trigger
				// manager's root object and adds the MissionsButton that opens this screen.
				Arrive(game, save => { }, config => config["missions_config"]["standard"] = JArray.Parse("""[ { "id": 1, "reward": { "coins": 50 }, "tasks": [ { "type": 13, "amount": 1, "info": "1" } ] } ]"""),
					hud => hud.transform.root.GetComponent<IslandUIRoot>().islandLeftSidebar.missionsButton.gameObject.AddComponent<MissionsButton>());
				game.Press("missionsButton");
				MissionTaskItem task = null;
				// A non-empty title shows the task could be described although the save holds no
				// bakery.
				Assert.True(game.RunUntil(() => (task = Object.FindObjectOfType<MissionTaskItem>()) != null && Get<TMPro.TextMeshProUGUI>(task, "taskTitleText").text != ""));
			}
		}

		/// A tap on the island at the middle of a tile, as the input module delivers it to the iso scene.
		internal static void Tap(GameRun game, int x, int y)
		{
			// The + 0.5 aims at the tile's centre, so the tap falls inside the tile rather than on
			// its corner.
			var screen = PPContext.Root.Get<IGridService>().GridToScreenPosition(x + 0.5f, y + 0.5f);
			var iso = Object.FindObjectOfType<IslandIsoRoot>();
			// The click goes straight to the iso root's object through ExecuteEvents, with the
			// screen position as its only data.
			UnityEngine.EventSystems.ExecuteEvents.Execute(iso.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = screen }, UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
		}

		/// A drag on the island from the middle of one tile to the middle of another, as the input module delivers it.
		static void Drag(int fromX, int fromY, int toX, int toY)
		{
			var grid = PPContext.Root.Get<IGridService>();
			var iso = Object.FindObjectOfType<IslandIsoRoot>().gameObject;
			var drag = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { pressPosition = grid.GridToScreenPosition(fromX + 0.5f, fromY + 0.5f) };
			// The first position is the press position, so the begin event happens on the start
			// tile.
			drag.position = drag.pressPosition;
			UnityEngine.EventSystems.ExecuteEvents.Execute(iso, drag, UnityEngine.EventSystems.ExecuteEvents.beginDragHandler);
			// dragging is set only after the begin event, so only the drag and end events see a
			// drag in progress. A single drag step goes straight to the target tile.
			drag.dragging = true;
			drag.position = grid.GridToScreenPosition(toX + 0.5f, toY + 0.5f);
			UnityEngine.EventSystems.ExecuteEvents.Execute(iso, drag, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
			UnityEngine.EventSystems.ExecuteEvents.Execute(iso, drag, UnityEngine.EventSystems.ExecuteEvents.endDragHandler);
		}

		static void Click(Component target)
		{
			// A pointer click with a default event, sent to the target's own object.
			UnityEngine.EventSystems.ExecuteEvents.Execute(target.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current), UnityEngine.EventSystems.ExecuteEvents.pointerClickHandler);
		}

		/// <summary>
		/// Reads a field by reflection in the same way Set writes one; the cast throws if the field
		/// holds another type.
		/// </summary>
		static T Get<T>(object target, string field) => (T)target.GetType().GetField(field, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(target);

		[Fact]
		public void TheHudShowsTheResourcesAndItsButtonsOpenTheirScreens()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save => save["coins"] = 1234);
				var hud = Object.FindObjectOfType<IslandUIRoot>().islandUIView;
				Assert.False(hud.blockingPanel.activeSelf);
				var coins = Get<TMPro.TMP_Text>(hud.panelResources, "labelCoins");
				// N0 formats with the current culture's group separator, so the label is compared
				// with the same formatting rather than a fixed string.
				Assert.Equal(1234.ToString("N0"), coins.text);
				Assert.True(PPContext.Root.Get<IResourceManager>().Pay(new Price(Resource.Coins(34)), null, PearlsPeril.Tracking.TrackingSource.FROM_ISLAND, null));
				// Paying 34 through the resource manager must move the label from 1234 to 1200
				// without a reload.
				Assert.Equal(1200.ToString("N0"), coins.text);

				game.Press("buttonShop");
				// The shop counts as open only once its content-loaded signal has fired, not
				// merely when its root appears.
				Assert.True(game.RunUntil(() => Object.FindObjectOfType<IslandShopRoot>()?.contentLoadedSignal.WasDispatched == true));
				game.Press("inventoryBtn");
				Assert.True(game.RunUntil(() => Object.FindObjectOfType<IslandInventoryRoot>()?.isActiveAndEnabled == true));
				game.Press("buttonEnergy");
				Assert.True(game.RunUntil(() => game.SceneLoaded("EnergyShopUI")));
			}
		}

		[Fact]
		public void TapsSelectChangeAndDeselectItemsShowTheirPanelAndCentreTheCamera()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					Add(save, 2, 2, 2, 0);
					Add(save, 1, 5, 1, 0);
				});
				var context = PPContext.Root;
				var model = context.Get<IIslandModel>();
				var grid = context.Get<IGridMapService>();
				var bench = grid.GetItemAt(2, 2);

				Tap(game, 2, 2);
				Assert.Same(bench, model.SelectedIsoItem);
				Assert.Single(Object.FindObjectsOfType<PanelSelectionMiscellaneous>());
				var target = context.Get<IGridService>().GridToWorldPosition(2, 2);
				// The camera glides to the tile, hence the wait. Converting to Vector2 drops z, so
				// only the x and y distance to the tile is compared.
				Assert.True(game.RunUntil(() => Vector2.Distance(Camera.main.transform.position, target) < 1f));

				Tap(game, 5, 1);
				Assert.Same(grid.GetItemAt(5, 1), model.SelectedIsoItem);
				Assert.Empty(Object.FindObjectsOfType<PanelSelectionMiscellaneous>());
				// Selecting the bakery swaps the miscellaneous panel for the buildings' panel.
				Assert.Single(Object.FindObjectsOfType<PanelSelectionBuildings>());

				// Nothing stands at 12,12 in this save, so a tap there clears the selection and
				// its panel.
				Tap(game, 12, 12);
				Assert.Null(model.SelectedIsoItem);
				Assert.Empty(Object.FindObjectsOfType<PanelSelectionBuildings>());
			}
		}

		[Fact]
		public void ATapOnADueContractCollectsItsCoinsAndRestartsIt()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save => Add(save, 1, 8, 1, 0, contractFinishedAt: Now - 5));
				var context = PPContext.Root;
				var due = context.Get<IGridMapService>().GetItemAt(8, 1);
				Tap(game, 8, 1);
				// A tap on a due contract collects it instead of selecting the building.
				Assert.Null(context.Get<IIslandModel>().SelectedIsoItem);
				Assert.False(due.IsContractFinished);
				Assert.True(context.Get<IIsoItemContractTimerService>().HasTimer(due));
				// 1030 is the 1000 coins a new player holds in these tests plus the contract's 30.
				Assert.Equal(1030, context.Get<IResourceManager>().Coins);
				// The restarted contract runs 60000 ms, so its finish is 60 seconds ahead, or 59
				// if a second boundary passes between the tap and Now.
				Assert.InRange(context.Get<IGameStateService>().GameData.iso_items.Single().contract_finished_at - Now, 59, 60);
				Assert.True(game.RunUntil(() => (int)game.Server.Player["coins"] == 1030 && (int)game.Server.Player["iso_items"][0]["contract_finished_at"] > Now));
			}
		}

		[Fact]
		public void ADraggedItemMovesWhereItFitsOnDeselectAndGoesBackWhereItDoesNot()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					Add(save, 2, 2, 2, 0);
					Add(save, 1, 5, 1, 0);
				});
				var context = PPContext.Root;
				var grid = context.Get<IGridMapService>();
				var bench = grid.GetItemAt(2, 2);

				Tap(game, 2, 2);
				Drag(2, 2, 3, 4);
				Assert.True(bench.IsInMovementMode);
				// While the bench is selected, the drag only moves where it is shown; the grid
				// still holds it at 2,2.
				Assert.Equal(new IntVector2(3, 4), bench.DisplayedGridPosition);
				Assert.Same(bench, grid.GetItemAt(2, 2));
				// Deselecting commits the move in the grid and the game data, and the server's
				// save follows later.
				Tap(game, 12, 12);
				Assert.Null(context.Get<IIslandModel>().SelectedIsoItem);
				Assert.False(bench.IsInMovementMode);
				Assert.Same(bench, grid.GetItemAt(3, 4));
				Assert.Null(grid.GetItemAt(2, 2));
				Assert.Contains(context.Get<IGameStateService>().GameData.iso_items, i => i.type_id == 2 && i.x == 3 && i.y == 4);
				Assert.True(game.RunUntil(() => game.Server.Player["iso_items"].Any(i => (int)i["type_id"] == 2 && (int)i["x"] == 3 && (int)i["y"] == 4)));

				Tap(game, 3, 4);
				// 5,1 lies in the bakery's footprint, so this drop does not fit. On deselect, both
				// the grid and the shown position go back to 3,4, and the bakery stays.
				Drag(3, 4, 5, 1);
				Assert.Equal(new IntVector2(5, 1), bench.DisplayedGridPosition);
				Tap(game, 12, 12);
				Assert.Equal(new IntVector2(3, 4), bench.GridPosition);
				Assert.Equal(new IntVector2(3, 4), bench.DisplayedGridPosition);
				Assert.Same(bench, grid.GetItemAt(3, 4));
				Assert.Equal("1", grid.GetItemAt(5, 1).Config.id);
			}
		}

		[Fact]
		public void TheInventoryShowsTheUnlockedTabsAndItsUnlimitedEnergyTabActivatesAToken()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					save["booster_token_inventory"]["unlimited_energy_5"] = 2;
					save["iso_item_inventory"]["unlocked"] = true;
					save["rewardable_iso_inventory"]["items"]["2"] = 1;
				});
				game.Press("inventoryBtn");
				IslandInventoryRoot inventory = null;
				// Tabs are made and one is selected after the inventory root appears, so the wait
				// also checks for a selected tab.
				Assert.True(game.RunUntil(() => (inventory = Object.FindObjectOfType<IslandInventoryRoot>()) != null && Object.FindObjectsOfType<InventoryTab>().Any(t => t.IsSelected)));
				var tabs = Object.FindObjectsOfType<InventoryTab>();
				// Four tabs come back, in this order, with no Buildings tab for this save.
				Assert.Equal(new[] { InventoryTabType.Materials, InventoryTabType.UnlimitedEnergy, InventoryTabType.IsoItems, InventoryTabType.Rewardables }, tabs.Select(t => t.TabType));
				Assert.Equal(InventoryTabType.Rewardables, tabs.Single(t => t.IsSelected).TabType);
				var container = Get<RectTransform>(Object.FindObjectOfType<InventoryTabNavigation>(), "contentContainer");
				Assert.Equal("RewardablesContent(Clone)", container.GetChild(0).name);

				Click(tabs.Single(t => t.TabType == InventoryTabType.UnlimitedEnergy));
				// Changing tabs leaves a single content in the container; the rewardables one is
				// replaced.
				Assert.Equal(1, container.childCount);
				var tokens = container.GetComponentsInChildren<InventoryUnlimitedEnergyView>();
				// The amounts are written after the click, so the test waits for the fourth label,
				// ue5's, before reading all four.
				Assert.True(game.RunUntil(() => Get<TMPro.TextMeshProUGUI>(tokens[3], "labelTokenAmount").text != ""));
				Assert.Equal(new[] { "0", "0", "0", "2" }, tokens.Select(t => Get<TMPro.TextMeshProUGUI>(t, "labelTokenAmount").text));
				// ue60 holds no token, so its activate button is off.
				Assert.False(Get<Button>(tokens[0], "buttonActivate").interactable);

				Click(Get<Button>(tokens[3], "buttonActivate"));
				Assert.True(game.RunUntil(() => Get<TMPro.TextMeshProUGUI>(tokens[3], "labelTokenAmount").text == "1"));
				Assert.True(PPContext.Root.Get<PearlsPeril.BoosterTokens.IBoosterTokenService>().HasUnlimitedEnergyRunning);
				// The HUD shows the running unlimited energy in its panel, whose progress shows the five minutes left of the hour.
				var resources = Object.FindObjectOfType<IslandUIRoot>().islandUIView.panelResources;
				Assert.True(Get<GameObject>(resources, "unlimitedEnergyActivePanelOLD").activeSelf);
				// Five minutes of the hour is 5/60 ≈ 0.083 of the fill, under the 0.1 checked.
				Assert.True(game.RunUntil(() => Get<Image>(resources, "unlimitedEnergyActiveTimerProgressImageOLD").fillAmount < 0.1f));
				Assert.Equal(1, (int)game.Server.Player["booster_token_inventory"]["unlimited_energy_5"]);

				game.Press("closeButton");
				// Closing hides the inventory object, so the held reference can still be checked.
				Assert.False(inventory.gameObject.activeSelf);
			}
		}

		[Fact]
		public void WithEnoughBadgesTheInventoryTutorialUnlocksTheInventoryWhileTheHudWaits()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save => save["badges"] = 150);
				var hud = Object.FindObjectOfType<IslandUIRoot>();
				var data = PPContext.Root.Get<IGameStateService>().GameData;
				Assert.True(game.RunUntil(() => game.SceneLoaded("InventoryTutorialUI")));
				// The HUD's blocking panel stays on while the intro is up.
				Assert.True(hud.islandUIView.blockingPanel.activeSelf);

				game.Press("okButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("TutorialOverlay") && !game.SceneLoaded("InventoryTutorialUI")));
				// The overlay's copy of the inventory button is pressed, not the HUD's; it unlocks
				// the inventory and opens it on the IsoItems content.
				game.Press("inventoryBtn(Clone)");
				Assert.True(game.RunUntil(() => data.HasSeenInventoryTutorial));
				Assert.True(data.iso_item_inventory.unlocked);
				var container = Get<RectTransform>(Object.FindObjectOfType<InventoryTabNavigation>(), "contentContainer");
				Assert.Equal("IsoItemsContent(Clone)", container.GetChild(0).name);
				// The overlay goes away and the blocking panel turns off only after the tutorial
				// has been marked seen.
				Assert.True(game.RunUntil(() => !game.SceneLoaded("TutorialOverlay") && !hud.islandUIView.blockingPanel.activeSelf));
				Assert.True(game.RunUntil(() => (bool)game.Server.Player["iso_item_inventory"]["unlocked"]));

				game.Press("closeButton");
				game.Press("inventoryBtn");
				// Once the inventory has been reopened, it now has an IsoItems tab.
				Assert.True(game.RunUntil(() => Object.FindObjectsOfType<InventoryTab>().Any(t => t.TabType == InventoryTabType.IsoItems)));
			}
		}

		/// <summary>
		/// Finds the bubble whose private isoItem is the given item, or null; SingleOrDefault
		/// throws if two bubbles share an item.
		/// </summary>
		static PanelInfoBubble Bubble(IsoItem item) => Object.FindObjectsOfType<PanelInfoBubble>().SingleOrDefault(b => Get<IsoItem>(b, "isoItem") == item);

		[Fact]
		public void BubblesShowTimersFinishedWorkContractsAndUnlockableRegionsAndATapOnOneActsOnItsItem()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					Add(save, 1, 0, 0, 0, finishedAt: Now + 4);
					Add(save, 1, 5, 1, 0, contractFinishedAt: Now - 5);
					Add(save, 2, 2, 2, 0);
					// An unbuilt bakery whose wood is there to build it.
					Add(save, 1, 8, 1, IsoItem.UNDER_CONSTRUCTION_LEVEL);
					// Two of material 1 is exactly level 0's cost, so the unbuilt bakery's bubble
					// shows the upgrade sprite.
					save["inventory"] = JArray.Parse("""[ { "cat": "material", "id": 1, "amount": 2 } ]""");
				});
				var context = PPContext.Root;
				var grid = context.Get<IGridMapService>();
				Assert.Same(Get<Sprite>(Bubble(grid.GetItemAt(8, 1)), "upgradeSprite"), Get<Image>(Bubble(grid.GetItemAt(8, 1)), "icon").sprite);
				var upgrading = grid.GetItemAt(0, 0);
				var due = grid.GetItemAt(5, 1);
				var cloud = grid.GetItemAt(5, 0, IsoCategory.CategoryNameToInt("clouds"));
				// The idle bench has no bubble; the due contract's bubble shows coins and the
				// cloud's shows a key.
				Assert.Null(Bubble(grid.GetItemAt(2, 2)));
				Assert.Same(Get<Sprite>(Bubble(due), "coinSprite"), Get<Image>(Bubble(due), "icon").sprite);
				Assert.Same(Get<Sprite>(Bubble(cloud), "keySprite"), Get<Image>(Bubble(cloud), "icon").sprite);
				var timer = Bubble(upgrading);
				Assert.Same(Get<Sprite>(timer, "timerSprite"), Get<Image>(timer, "icon").sprite);
				Assert.NotEqual("", Get<TMPro.TextMeshProUGUI>(timer, "textTimer").text);
				// The finish lies four seconds ahead, so within the wait the timer bubble turns to
				// the complete sprite.
				Assert.True(game.RunUntil(() => Get<Image>(timer, "icon").sprite == Get<Sprite>(timer, "completeSprite")));

				var dueBubble = Bubble(due);
				Click(dueBubble);
				Assert.False(due.IsContractFinished);
				Assert.False(dueBubble.gameObject.activeSelf);
				// Clicking the coin bubble collects the contract, 1000 + 30 = 1030, and hides the
				// bubble.
				Assert.Equal(1030, context.Get<IResourceManager>().Coins);

				Click(timer);
				// Clicking a completed timer bubble finishes the upgrade to level 1; the server's
				// save catches up later.
				Assert.Equal(1, upgrading.Level);
				Assert.True(game.RunUntil(() => (int)game.Server.Player["iso_items"].First(i => (int)i["x"] == 0 && (int)i["y"] == 0)["level"] == 1));
			}
		}

		[Fact]
		public void WithEnoughPrestigeAndAMaxedBuildingTheBuildingInventoryTutorialUnlocksItAndStoresTheBuilding()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					save["prestige"] = 20000;
					// Level 1 is the last of the bakery's two levels. The config's feature list is
					// replaced by one holding only building_inventory, switched on.
					Add(save, 1, 5, 1, 1);
				}, config => config["features"]["standard"] = JArray.Parse("""[ { "id": "building_inventory", "enabled": true } ]"""));
				var data = PPContext.Root.Get<IGameStateService>().GameData;
				Assert.True(game.RunUntil(() => game.SceneLoaded("BuildingInventoryTutorialUI")));
				Assert.Equal(445, Camera.main.orthographicSize);

				game.Press("okButton");
				Assert.True(game.RunUntil(() => game.SceneLoaded("TutorialOverlay") && !game.SceneLoaded("BuildingInventoryTutorialUI")));
				Assert.True(data.building_inventory.unlocked);
				game.Press("collectionsButton(Clone)");
				// The store button copy appears once the overlay has selected a building, which
				// the next line checks is the bakery.
				Assert.True(game.RunUntil(() => Object.FindObjectsOfType<Button>().Any(b => b.name == "buttonStore(Clone)")));
				Assert.Equal("1", PPContext.Root.Get<IIslandModel>().SelectedIsoItem.Config.id);
				game.Press("buttonStore(Clone)");
				Assert.True(game.RunUntil(() => data.HasSeenBuildingInventoryTutorial));
				Assert.Equal(1, data.building_inventory.items.Single().type_id);
				// Storing takes the bakery off the island and into the building inventory.
				Assert.Empty(data.iso_items);

				var hud = Object.FindObjectOfType<IslandUIRoot>();
				Assert.True(hud.islandUIView.blockingPanel.activeSelf);
				Assert.True(game.RunUntil(() => game.SceneLoaded("TutorialOverlay")));
				// Fire1 is released on every step of the wait, until the overlay has gone and the
				// blocking panel is off.
				Assert.True(game.RunUntil(() =>
				{
					UnityEngine.Input.ReleaseButton("Fire1");
					return !game.SceneLoaded("TutorialOverlay") && !hud.islandUIView.blockingPanel.activeSelf;
				}));
				Assert.True(game.RunUntil(() => (bool)game.Server.Player["building_inventory"]["unlocked"] && game.Server.Player["building_inventory"]["items"].Any()));
			}
		}

		[Fact]
		public void TappingACloudNextToTheIslandOrAnUnbuiltBuildingOpensItsPopup()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save => Add(save, 1, 2, 2, IsoItem.UNDER_CONSTRUCTION_LEVEL));
				Tap(game, 2, 2);
				// The unbuilt bakery opens the building upgrade popup; next, a tap at 6,1 falls on
				// a cloud next to the island and opens the region popup.
				Assert.True(game.RunUntil(() => Object.FindObjectOfType<BuildingUpgradeRoot>() != null));

				Tap(game, 6, 1);
				Assert.True(game.RunUntil(() => Object.FindObjectOfType<RegionUnlockRoot>() != null));
				Assert.True(PPContext.Root.Get<IIslandModel>().SelectedIsoItem.IsCloud);
			}
		}

		/// The player's coins, cash and prestige in the game and on the server.
		static void AssertBothHave(GameRun game, int coins, int cash, int prestige)
		{
			// The game's own data must match at once. The server's save is polled, since its sync
			// lands later, and a failure prints what it last held.
			var data = PPContext.Root.Get<IGameStateService>().GameData;
			Assert.Equal((coins, cash, prestige), (data.coins, data.cash, data.prestige));
			Assert.True(game.RunUntil(() => (int)game.Server.Player["coins"] == coins && (int)game.Server.Player["cash"] == cash && (int)game.Server.Player["prestige"] == prestige),
				$"the server has {game.Server.Player["coins"]} coins, {game.Server.Player["cash"]} cash, {game.Server.Player["prestige"]} prestige");
		}

		/// Waits for the preview of an item, then confirms it by the preview's buy button.
		static IsoItem ConfirmPreview(GameRun game)
		{
			IsoItem preview = null;
			Assert.True(game.RunUntil(() => (preview = PPContext.Root.Get<IIslandModel>().SelectedIsoItem)?.IsInPreviewMode == true));
			game.Press("buttonBuy");
			// Preview mode ends as soon as buy is pressed, which is checked without waiting.
			Assert.False(preview.IsInPreviewMode);
			return preview;
		}

		[Fact]
		public void DraggingTheGroundPansTheCameraAndScrollingZoomsItNoNearerOrFartherThanItsBounds()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// The iso scene's ground pans its camera, which zooms as the scene file sets it up.
				var content = UnityEngine.SceneManagement.SceneManager.SceneContent["IslandIso"];
				PanGroundBehaviour ground = null;
				UnityEngine.SceneManagement.SceneManager.SceneContent["IslandIso"] = root =>
				{
					// The builder IslandSceneFiles registered runs first, so the main camera
					// exists to take a ZoomBehaviour and to become the ground's target.
					content(root);
					var camera = root.GetComponentsInChildren<Camera>(true).Single(c => c.tag == "MainCamera");
					camera.gameObject.AddComponent<ZoomBehaviour>();
					ground = Child(root, "ground").AddComponent<PanGroundBehaviour>();
					ground.target = camera.transform;
				};
				Arrive(game, save => { });
				var lens = Camera.main;
				var start = lens.transform.position;
				var drag = new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { position = new Vector2(500, 400), delta = new Vector2(100, 0) };
				UnityEngine.EventSystems.ExecuteEvents.Execute(ground.gameObject, drag, UnityEngine.EventSystems.ExecuteEvents.dragHandler);
				// A drag of 100 to the right on the ground moves the camera to the left.
				Assert.True(lens.transform.position.x < start.x, lens.transform.position.ToString());

				// Scrolling out by 100 must leave the size at 800, and scrolling in by 100 at 200,
				// the zoom's far and near bounds.
				foreach (var (scroll, size) in new[] { (-100f, 800f), (100f, 200f) })
				{
					UnityEngine.EventSystems.ExecuteEvents.Execute(lens.gameObject, new UnityEngine.EventSystems.PointerEventData(UnityEngine.EventSystems.EventSystem.current) { scrollDelta = new Vector2(0, scroll) }, UnityEngine.EventSystems.ExecuteEvents.scrollHandler);
					Assert.Equal(size, lens.orthographicSize);
				}
			}
		}

		[Fact]
		public void AShopItemEntersThePreviewWhoseBuyButtonPaysAndPlacesItAndATapFinishesIt()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// With a town hall already standing, the shop is in the state the next test shows
				// after the town hall is placed.
				Arrive(game, save => Add(save, 25, 10, 10, 0));
				game.Press("buttonShop");
				IslandShopRoot shop = null;
				Assert.True(game.RunUntil(() => (shop = Object.FindObjectOfType<IslandShopRoot>()) != null && shop.contentLoadedSignal.WasDispatched));
				game.Press("Button - Decorations");
				ShopItemView bench = null;
				Assert.True(game.RunUntil(() => (bench = Object.FindObjectsOfType<ShopItemView>().FirstOrDefault(v => v.Config?.id == "2")) != null));
				Click(bench.buyButton);
				// The shop closes while the preview runs.
				Assert.False(shop.gameObject.activeSelf);

				var placed = ConfirmPreview(game);
				var data = PPContext.Root.Get<IGameStateService>().GameData;
				Assert.Contains(data.iso_items, i => i.type_id == 2 && i.x == placed.GridPosition.x && i.y == placed.GridPosition.y);
				// The placed bench first has to finish building; a tap on it then completes it.
				Assert.True(game.RunUntil(() => placed.State == IsoItemState.UpgradeComplete));
				Tap(game, placed.GridPosition.x, placed.GridPosition.y);
				// 950 is 1000 less the bench's 50 coins; cash stays 20, and prestige is the
				// bench's 5.
				AssertBothHave(game, 950, 20, 5);
				Assert.Contains(game.Server.Player["iso_items"], i => (int)i["type_id"] == 2 && (int)i["x"] == placed.GridPosition.x);
			}
		}

		[Fact]
		public void AfterTheTownHallIsPlacedTheShopHasItsCloseButtonAndAnotherItemsPreviewCanBeCancelled()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// Before the town hall (the tutorial's item) stands, the shop has no close button and its preview no cancel.
				Arrive(game, save => { });
				game.Press("buttonShop");
				IslandShopRoot shop = null;
				Assert.True(game.RunUntil(() => (shop = Object.FindObjectOfType<IslandShopRoot>()) != null && shop.contentLoadedSignal.WasDispatched));
				var close = Get<Button>(shop, "buttonClose");
				// With no town hall yet, the shop's close button is hidden.
				Assert.False(close.gameObject.activeSelf);
				game.Press("Button - Buildings");
				ShopItemView hall = null;
				Assert.True(game.RunUntil(() => (hall = Object.FindObjectsOfType<ShopItemView>().FirstOrDefault(v => v.Config?.id == "25")) != null));
				Click(hall.buyButton);
				var preview = Object.FindObjectOfType<PanelPreviewButtons>();
				var cancel = Get<Button>(preview, "buttonCancel").GetComponent<CanvasGroup>();
				Assert.True(game.RunUntil(() => PPContext.Root.Get<IIslandModel>().SelectedIsoItem?.IsInPreviewMode == true));
				// The town hall's preview cannot be cancelled.
				Assert.False(cancel.interactable);
				ConfirmPreview(game);

				game.Press("buttonShop");
				var decorations = Get<Toggle[]>(shop, "toggles").Single(t => t.name == "Button - Decorations");
				// After the town hall is placed, the reopened shop's decorations tab becomes
				// usable and the close button shows.
				Assert.True(game.RunUntil(() => shop.gameObject.activeSelf && decorations.interactable));
				Assert.True(close.gameObject.activeSelf);
				Click(decorations);
				ShopItemView bench = null;
				Assert.True(game.RunUntil(() => (bench = Object.FindObjectsOfType<ShopItemView>().FirstOrDefault(v => v.Config?.id == "2")) != null));
				Click(bench.buyButton);
				Assert.True(game.RunUntil(() => PPContext.Root.Get<IIslandModel>().SelectedIsoItem?.Config.id == "2"));
				// A later item's preview has a cancel button that is usable and fully opaque.
				Assert.True(cancel.interactable);
				Assert.Equal(1f, cancel.alpha);
			}
		}

		[Fact]
		public void AShopItemBoughtWhileTheCameraLooksPastTheIslandsCornerEntersThePreview()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save => Add(save, 25, 10, 10, 0));
				// The camera pans as far as its box around the island lets it, where the screen's middle is off the grid.
				var camera = Camera.main.transform;
				// Grid position -10,10 lies off the grid. Clamping leaves the camera where it is,
				// so the clamper allows looking there.
				var corner = PPContext.Root.Get<IGridService>().GridToWorldPosition(-10, 10);
				camera.position = new Vector3(corner.x, corner.y, camera.position.z);
				Assert.Equal(camera.position, camera.GetComponent<PositionClamper>().Clamp(camera.position));
				game.Press("buttonShop");
				IslandShopRoot shop = null;
				Assert.True(game.RunUntil(() => (shop = Object.FindObjectOfType<IslandShopRoot>()) != null && shop.contentLoadedSignal.WasDispatched));
				game.Press("Button - Decorations");
				ShopItemView bench = null;
				Assert.True(game.RunUntil(() => (bench = Object.FindObjectsOfType<ShopItemView>().FirstOrDefault(v => v.Config?.id == "2")) != null));
				Click(bench.buyButton);
				// Buying still starts a preview, although the screen's middle is off the grid.
				Assert.True(game.RunUntil(() => PPContext.Root.Get<IIslandModel>().SelectedIsoItem?.IsInPreviewMode == true));
			}
		}

		[Fact]
		public void TheUpgradeButtonPaysTheMaterialsRunsTheTimerAndATapFinishesTheNextLevelWhoseContractRuns()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					Add(save, 1, 5, 1, 0);
					// Three wood pays level 1. The config cuts complete_timer to 1000 ms, so the
					// upgrade ends within about a second.
					save["inventory"] = JArray.Parse("""[ { "cat": "material", "id": 1, "amount": 3 } ]""");
				}, config => config["definitions_iso_items"]["standard"][0]["complete_timer"] = 1000);
				var bakery = PPContext.Root.Get<IGridMapService>().GetItemAt(5, 1);
				Tap(game, 5, 1);
				game.Press("buttonUpgrade");
				BuildingUpgradeRoot popup = null;
				Assert.True(game.RunUntil(() => (popup = Object.FindObjectOfType<BuildingUpgradeRoot>()) != null && popup.isActiveAndEnabled));
				Click(Get<Button>(popup, "buttonUpgrade"));
				Assert.Equal(IsoItemState.Upgrading, bakery.State);
				// All three wood go when the upgrade starts, before it finishes.
				Assert.Equal(0, PPContext.Root.Get<IResourceManager>().GetNumAvailableResources(Resource.Material(1, 3)));

				Assert.True(game.RunUntil(() => bakery.State == IsoItemState.UpgradeComplete));
				Tap(game, 5, 1);
				Assert.Equal(1, bakery.Level);
				// Prestige goes from level 0's 10 to level 1's 25, a gain of 15; coins and cash
				// are unchanged.
				AssertBothHave(game, 1000, 20, 15);
				Assert.True(game.RunUntil(() => (int)game.Server.Player["iso_items"][0]["level"] == 1 && (int)game.Server.Player["inventory"][0]["amount"] == 0));

				// Its contract, started again with the new level, still runs after a restart.
				BootstrapRoot.Restart();
				Assert.True(game.RunUntil(() => Object.FindObjectOfType<IslandRoot>()?.onFinishedLoading.WasDispatched == true));
				// The contract timer is found again after the restart, so it was saved with the
				// new level.
				Assert.True(PPContext.Root.Get<IIsoItemContractTimerService>().HasTimer(PPContext.Root.Get<IGridMapService>().GetItemAt(5, 1)));
			}
		}

		[Fact]
		public void AMonumentsUpgradeFinishesWithItsServedReward()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save => Add(save, 30, 2, 2, 0));
				var monument = PPContext.Root.Get<IGridMapService>().GetItemAt(2, 2);
				Tap(game, 2, 2);
				game.Press("buttonUpgrade");
				BuildingUpgradeRoot popup = null;
				Assert.True(game.RunUntil(() => (popup = Object.FindObjectOfType<BuildingUpgradeRoot>()) != null && popup.isActiveAndEnabled));
				Click(Get<Button>(popup, "buttonUpgrade"));
				Assert.True(game.RunUntil(() => monument.State == IsoItemState.UpgradeComplete));
				Tap(game, 2, 2);
				Assert.Equal(1, monument.Level);
				// Prestige 30 is the lighthouse's 80 at level 1 less its 50 at level 0; coins rise
				// by 50 with the finished upgrade.
				AssertBothHave(game, 1050, 20, 30);
			}
		}

		[Fact]
		public void TheTimerPanelsFinishButtonPaysTheSpeedUpByTheTimeLeftAndFinishesTheUpgrade()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// A fifth of the minute's upgrade is left, so the speed-up saves 40% of its 20 cash.
				Arrive(game, save => Add(save, 1, 5, 1, 0, finishedAt: Now + 12));
				Tap(game, 5, 1);
				game.Press("buttonFinish");
				Assert.Equal(1, PPContext.Root.Get<IGridMapService>().GetItemAt(5, 1).Level);
				// Cash 8 is 20 - 12, so 60% of the cost was paid; prestige gains the same 15 as a
				// finished upgrade to level 1.
				AssertBothHave(game, 1000, 8, 15);
			}
		}

		[Fact]
		public void ASpeedUpIsTrackedAsTheUpgradeOfItsLevelWithTheTimeItHadLeft()
		{
			// The tracking endpoint on this machine, where the settings point.
			var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
			// Port 0 lets the system pick a free port; the probe then stops so the HTTP listener
			// can take that port.
			probe.Start();
			string url = "http://127.0.0.1:" + ((System.Net.IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			var listener = new System.Net.HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			var calls = new System.Collections.Concurrent.ConcurrentQueue<string>();
			// Every request body is URL-decoded and queued, and each response is closed at once,
			// until the listener closes.
			System.Threading.Tasks.Task.Run(() =>
			{
				while (listener.IsListening)
				{
					var call = listener.GetContext();
					calls.Enqueue(System.Net.WebUtility.UrlDecode(new System.IO.StreamReader(call.Request.InputStream).ReadToEnd()));
					call.Response.Close();
				}
			});
			try
			{
				using (var game = new GameRun())
				using (IslandSceneFiles())
				{
					// The environment settings file is rewritten before Arrive boots the game, so
					// the game's trackingUrl points here; "{0}" is left in for the game to fill.
					string file = System.IO.Path.Combine(Resources.Root, "EnvironmentConfig.json");
					var settings = JObject.Parse(System.IO.File.ReadAllText(file));
					settings["trackingUrl"] = url + "{0}";
					System.IO.File.WriteAllText(file, settings.ToString());
					Arrive(game, save => Add(save, 1, 5, 1, 0, finishedAt: Now + 12),
						config => config["tracking_config"]["standard"] = JArray.Parse("""[ { "table": "purchases", "action_name": "" } ]"""));
					Tap(game, 5, 1);
					game.Press("buttonFinish");
					JObject speedUp = null;
					// A purchase call's body starts "call=purchases&" and holds JSON after
					// "data="; the speed-up is the entry whose type is timer.
					Assert.True(game.RunUntil(() => (speedUp = calls.Where(c => c.StartsWith("call=purchases&")).Select(c => JObject.Parse(c.Substring(c.IndexOf("data=") + 5)))
						.FirstOrDefault(d => (string)d["type"] == "timer")) != null));
					// cat names the level upgraded from, 0. tv is the time that was left, between
					// 1 and the 12 seconds set, since time passes before the press.
					Assert.Equal("upgrade0", (string)speedUp["cat"]);
					Assert.InRange(double.Parse((string)speedUp["tv"], System.Globalization.CultureInfo.InvariantCulture), 1, 12);
				}
			}
			finally
			{
				// Closing in finally stops the listener even when an assertion fails.
				listener.Close();
			}
		}

		[Fact]
		public void ABuyersTenMinuteUpgradeInTheThirdChapterOffersItsSpeedUpForTwentyPercentOff()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// A player who spent money, in chapter 3, whose bakery's next level brings the prestige the next scene asks.
				Arrive(game, save =>
				{
					Add(save, 1, 5, 1, 0);
					save["inventory"] = JArray.Parse("""[ { "cat": "material", "id": 1, "amount": 3 } ]""");
					save["money_spent_total"] = 5;
					// Thirteen mastered scenes, entry i being chapter i / 6 + 1 and scene i % 6 +
					// 1 for GetSceneId, so i = 12 is the first scene of chapter 3.
					save["scenes"] = JArray.FromObject(Enumerable.Range(0, 13).Select(i => new { id = SceneService.GetSceneId(i / 6 + 1, i % 6 + 1), hscore = 100, mastery = 1, clues = 1 }));
				}, config =>
				{
					// 600000 ms makes the bakery's upgrade last ten minutes.
					config["definitions_iso_items"]["standard"][0]["complete_timer"] = 600000;
					// 24 scenes; only i == 18, the first scene of chapter 4, gets an unlock of 20,
					// and every other scene gets 0.
					config["definitions_scenes"]["standard"]["scenes"] = JArray.FromObject(Enumerable.Range(0, 24).Select(i => new { id = SceneService.GetSceneId(i / 6 + 1, i % 6 + 1), unlock = i == 18 ? 20 : 0, clues = new[] { 1, 2, 3 }, mastery = new[] { 1, 2, 3 } }));
				});
				Tap(game, 5, 1);
				game.Press("buttonUpgrade");
				BuildingUpgradeRoot popup = null;
				Assert.True(game.RunUntil(() => (popup = Object.FindObjectOfType<BuildingUpgradeRoot>()) != null && popup.isActiveAndEnabled));
				Click(Get<Button>(popup, "buttonUpgrade"));
				SpeedUpConstructionUIRoot offer = null;
				// The offer counts once its label reads -20%, the bakery's discount of 20.
				Assert.True(game.RunUntil(() => (offer = Object.FindObjectOfType<SpeedUpConstructionUIRoot>())?.isActiveAndEnabled == true && Get<TMPro.TMP_Text>(offer, "labelDiscount").text == "-20%"));
				Click(Get<Button>(offer, "buttonBuy"));
				Assert.Equal(1, PPContext.Root.Get<IGridMapService>().GetItemAt(5, 1).Level);
				// Cash 4 is 20 less 16: the full 20 minus 20% for a speed-up bought at the start.
				AssertBothHave(game, 1000, 4, 15);
			}
		}

		[Fact]
		public void APreviewAskedForWhileTheIslandLoadsWaitsForItsSprites()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// The HUD comes while the island's bundles are still loading.
				Alsanor.Coroutines.Wooroutine<SpritePair> preview = null;
				// The hud callback serves as a hook that runs while the HUD scene builds, before
				// the island has finished loading.
				Arrive(game, save => { }, hud: triggers =>
				{
					var loader = PPContext.Root.Get<IIsoLoaderService>();
					loader.TryGetConfigById("2", out var bench);
					preview = loader.GetPreviewSprites(bench, 0);
				});
				Assert.True(game.RunUntil(() => preview.Completed));
				Assert.Null(preview.Exception);
				Assert.NotNull(preview.ReturnValue.firstSprite);
			}
		}

		[Fact]
		public void TheSellButtonsPopupSellsTheItemForItsRevenueAndTakesItsPrestige()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					Add(save, 2, 3, 3, 0);
					// Prestige 5 is the bench's, which the sale takes back.
					save["prestige"] = 5;
				});
				Tap(game, 3, 3);
				game.Press("buttonSell");
				Assert.True(game.RunUntil(() => game.SceneLoaded("GenericNotificationPopup")));
				// rightButton confirms the sale in the notification popup.
				game.Press("rightButton");
				Assert.Null(PPContext.Root.Get<IGridMapService>().GetItemAt(3, 3));
				Assert.Empty(PPContext.Root.Get<IGameStateService>().GameData.iso_items);
				// 1020 is 1000 plus the bench's sales revenue of 20, and prestige is 5 - 5 = 0.
				AssertBothHave(game, 1020, 20, 0);
				Assert.Empty(game.Server.Player["iso_items"]);
			}
		}

		[Fact]
		public void TheStoreButtonStoresTheItemAndItsInventoryButtonPlacesItBack()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				Arrive(game, save =>
				{
					Add(save, 2, 3, 3, 0);
					save["prestige"] = 5;
					// The item inventory is unlocked, with room bought, so the store button is
					// available.
					save["iso_item_inventory"] = JObject.Parse("""{ "items": [], "purchased": 3, "unlocked": true }""");
				});
				var data = PPContext.Root.Get<IGameStateService>().GameData;
				Tap(game, 3, 3);
				game.Press("buttonStore");
				// Storing takes the bench off the island at once; the server's save follows.
				Assert.Empty(data.iso_items);
				Assert.Equal(2, data.iso_item_inventory.items.Single().type_id);
				Assert.True(game.RunUntil(() => game.Server.Player["iso_item_inventory"]["items"].Any()));

				game.Press("inventoryBtn");
				game.Press("tabIsoItems");
				// The three presses open the inventory, its IsoItems tab and the stored bench's
				// button, which starts a preview.
				game.Press("IsoItemsItem(Clone)");
				var placed = ConfirmPreview(game);
				Assert.Empty(data.iso_item_inventory.items);
				Assert.Contains(data.iso_items, i => i.type_id == 2 && i.x == placed.GridPosition.x && i.y == placed.GridPosition.y);
				// Placing a stored item back costs nothing, and its 5 prestige is kept.
				AssertBothHave(game, 1000, 20, 5);
				Assert.True(game.RunUntil(() => game.Server.Player["iso_items"].Any(i => (int)i["x"] == placed.GridPosition.x && (int)i["y"] == placed.GridPosition.y)
					&& !game.Server.Player["iso_item_inventory"]["items"].Any()));
			}
		}

		[Fact]
		public void TheRewardPopupPassesOverAnItemNoLongerHeldAndLeadsToItsInventoryWhoseButtonPlacesTheItem()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// The statue's popup was never seen, but the statue is no longer held; the bench is.
				Arrive(game, save =>
				{
					save["rewardable_iso_inventory"]["items"]["2"] = 1;
					// Prefs are saved inside fill, before the restart, so both popups count as
					// unseen when the island opens. Statue 3 is not in the rewardables, bench 2
					// is.
					PPContext.Root.Get<IPlayerPrefsService>().Save(prefs =>
					{
						prefs.playerData.rewardedIsoItemsPopupSeen["3"] = false;
						prefs.playerData.rewardedIsoItemsPopupSeen["2"] = false;
					});
				}, hud: triggers => triggers.AddComponent<RewardableIsoItemTrigger>());
				Assert.True(game.RunUntil(() => game.SceneLoaded("RewardableIsoItemUI")));
				// Showing the bench's popup marks it seen.
				Assert.True(game.RunUntil(() => PPContext.Root.Get<IPlayerPrefsService>().Data.playerData.rewardedIsoItemsPopupSeen["2"]));
				game.Press("claimButton");
				// Claiming opens the inventory on the rewardables tab.
				Assert.True(game.RunUntil(() => Object.FindObjectsOfType<InventoryTab>().Any(t => t.IsSelected && t.TabType == InventoryTabType.Rewardables)));

				game.Press("RewardablesItem(Clone)");
				var placed = ConfirmPreview(game);
				var data = PPContext.Root.Get<IGameStateService>().GameData;
				Assert.True(data.rewardable_iso_inventory.IsEmpty());
				Assert.Contains(data.iso_items, i => i.type_id == 2 && i.x == placed.GridPosition.x);
				// Placing the reward costs nothing: coins and cash stay 1000 and 20, and the bench
				// adds 5 prestige.
				AssertBothHave(game, 1000, 20, 5);
				Assert.Empty(game.Server.Player["rewardable_iso_inventory"]["items"]);
			}
		}

		[Fact]
		public void ACloudNextToTheIslandOpensItsRegionWhereTheMissingWoodIsBoughtAndWhoseButtonPaysAndUnlocksItAndItsMonumentForGood()
		{
			using (var game = new GameRun())
			using (IslandSceneFiles())
			{
				// The region also takes two wood, which the player buys in its popup for 2 cash each.
				Arrive(game, save => { }, config =>
				{
					// The lighthouse sits at 5,0, under the cloud that the region unlock clears.
					config["definitions_iso_config"]["standard"]["iso_items"] = JArray.Parse("""[ { "type_id": "30", "x": 5, "y": 0, "level": 0 } ]""");
					config["definitions_regions"]["standard"]["regions"][3]["materials"] = 2;
				});
				Tap(game, 6, 1);
				RegionUnlockRoot popup = null;
				Assert.True(game.RunUntil(() => (popup = Object.FindObjectOfType<RegionUnlockRoot>()) != null && popup.isActiveAndEnabled));
				// Index 2 is the material panel; its buy button buys the missing wood.
				Click(Get<Button>(Get<PanelMaterial[]>(popup, "requirements")[2], "buttonBuy"));
				Click(Get<Button>(popup, "buttonUpgrade"));
				Assert.False(popup.gameObject.activeSelf);
				// Cell regions[0][1] becomes 1, and the cloud at 5,0 is gone with it.
				Assert.Equal(1, PPContext.Root.Get<IGameStateService>().GameData.regions[0][1]);
				Assert.Null(PPContext.Root.Get<IGridMapService>().GetItemAt(5, 0, IsoCategory.CategoryNameToInt("clouds")));
				// Cash 16 is 20 less two wood at 2 cash each; coins fall to 900, and prestige
				// stays 0.
				AssertBothHave(game, 900, 16, 0);
				Assert.Equal(1, (int)game.Server.Player["regions"][0][1]);

				// After a restart the region's monument is still there to be built, no longer locked.
				BootstrapRoot.Restart();
				Assert.True(game.RunUntil(() => Object.FindObjectOfType<IslandRoot>()?.onFinishedLoading.WasDispatched == true));
				// Now that the region is open, the lighthouse loads at the under-construction
				// level instead of the locked one.
				Assert.Equal(IsoItem.UNDER_CONSTRUCTION_LEVEL, PPContext.Root.Get<IGridMapService>().GetItemAt(5, 0, IsoCategory.CategoryNameToInt("monuments")).Level);
			}
		}
	}
}
