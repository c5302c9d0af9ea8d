using System;
using System.Collections.Generic;
using Alsanor.UnityFramework;
using MinMVC;
using PearlsPeril.Shared;
using PearlsPeril.Tutorial;
using UnityEngine;
using Xunit;
using SceneManager = UnityEngine.SceneManagement.SceneManager;

namespace PearlsPeril.Tests
{
	// A new player's game, booted once through login into the intro tutorial, which makes the player on the server
	// stand-in; each gameplay job test then hands the server its save and restarts the game onto the island.
	public sealed class BootedGame : System.IDisposable
	{
		public readonly GameRun Game = new GameRun();

		public BootedGame()
		{
			// A seasonal event runs, with its feature on; it counts for a player who has come to chapter 3. Each event item
			// found is worth 10 points, the first milestone 20.
			Game.Server.Config["features"]["standard"] = Newtonsoft.Json.Linq.JArray.FromObject(new[] { new { id = "events", enabled = true } });
			// An idle player of a hidden-object round gets the automated hint after a second.
			Game.Server.Config["hints"]["standard"]["standard"]["automatedHints"][0]["cooldown"] = 1;
			Game.Server.Config["events_android"]["standard"] = Newtonsoft.Json.Linq.JObject.FromObject(new
			{
				events = new[]
				{
					new
					{
						id = "ev1", theme = "summer", start = System.DateTime.UtcNow.AddDays(-1), end = System.DateTime.UtcNow.AddDays(6), max_rewards = 4,
						items = new[] { new { type = "item1", probability = 100, points = 10 } },
						milestones = new[] { new { points = 20, points_trade = 0, rewards = new Dictionary<string, int> { ["coins"] = 100 } }, new { points = 100, points_trade = 0, rewards = new Dictionary<string, int> { ["cash"] = 5 } } },
					},
				},
			});
			Game.LogIn();
		}

		public void Dispose()
		{
			Game.Dispose();
		}
	}

	// The adventure and dialogue screens as the game loads them.
	public class GameplayAdvTests : IClassFixture<BootedGame>, IDisposable
	{
		readonly GameRun game;

		public GameplayAdvTests(BootedGame booted)
		{
			game = booted.Game;
		}

		public void Dispose()
		{
			foreach (string scene in new[] { "DialogueCutScene", "pearl" })
				SceneManager.SceneContent.Remove(scene);
		}

		[Fact]
		public void DialogueCharacterStandsInItsFrameAtTheFramesHeight()
		{
			// Pearl's bundle: her happy mood is one sprite 1 by 2 units, standing on its lower edge.
			SceneManager.SceneContent["pearl"] = character =>
			{
				var mood = SceneFiles.Child(character, "happy");
				mood.AddComponent<Animation>();
				SceneFiles.Child(mood.transform, "sprite").AddComponent<SpriteRenderer>().sprite = Sprite.Create(new Texture2D(100, 200), new Rect(0, 0, 100, 200), new Vector2(0.5f, 0f));
			};
			// The left character's place on the scaled canvas, away from its origin: a frame 300 high in the world, standing
			// on its lower edge like the character.
			GameplayJobsTests.Screen("DialogueCutScene", 3, root =>
			{
				var left = GameplayJobsTests.Get<DialogueCharacterController>(root.GetComponent<DialogueCutSceneRoot>(), "characterControllerLeft");
				left.transform.localPosition = new Vector3(300, 200, 0);
				left.transform.localScale = Vector3.one * 2;
				left.Reference.sizeDelta = new Vector2(100, 150);
				left.Reference.pivot = new Vector2(0.5f, 0f);
			});
			var sceneManager = Context.Root.Get<ISceneManager>();
			sceneManager.LoadScene<DialogueCutSceneRoot>(true, null, true);
			DialogueCutSceneRoot overlay = null;
			Assert.True(game.RunUntil(() => (overlay = sceneManager.Get<DialogueCutSceneRoot>()) != null));
			overlay.StartCoroutine(overlay.ShowDialogue(new DialogueCutSceneInstruction(AnimatedCharacter.Name.pearl, AnimatedCharacter.Mood.happy, AnimatedCharacter.ScreenPosition.left)));
			var controller = GameplayJobsTests.Get<DialogueCharacterController>(overlay, "characterControllerLeft");
			PrologueCharacter pearl = null;
			Assert.True(game.RunUntil(() => (pearl = controller.GetComponentInChildren<PrologueCharacter>()) != null));
			var corners = new Vector3[4];
			controller.Reference.GetWorldCorners(corners);
			Bounds shown = pearl.GetComponentInChildren<SpriteRenderer>().bounds;
			Assert.Equal(controller.Reference.position, pearl.transform.position);
			Assert.Equal(corners[0].y, shown.min.y, 3);
			Assert.Equal(corners[2].y, shown.max.y, 3);
		}
	}
}
