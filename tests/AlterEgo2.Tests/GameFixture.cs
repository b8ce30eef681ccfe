/*
 * Creates the single game that every test shares, runs it for one frame so its content and first
 * screens load, and deletes its temporary settings folder at the end. Input reaches MonoGame's
 * private members by reflection: Hold replaces the set of held keys, Touch queues a touch event,
 * and Get reads any field by name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using AlterEgo2;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true, MaxParallelThreads = 1)]

namespace AlterEgo2.Tests {
	// The one game of the run: MonoGame's GL calls belong to the thread that made the device
	public class GameFixture : IDisposable {
		public readonly AlterEgo2Game Game;
		public readonly string[] FirstScreens;
		/// <summary>
		/// A new folder per run, so settings saved by tests never mix with earlier ones.
		/// </summary>
		public readonly string DataHome = Path.Combine(Path.GetTempPath(), "alterego2-tests-" + Guid.NewGuid().ToString("N"));

		public GameFixture() {
			// The settings file goes under this folder, not the user's
			Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
			// Built after the variable is set, because ScreenManager's constructor already reads
			// the settings file.
			Game = new AlterEgo2Game();
			// Without a fixed time step, each RunOneFrame runs one Update with the real elapsed
			// time.
			Game.IsFixedTimeStep = false;
			Game.RunOneFrame();
			FirstScreens = Input.Get<List<Screen>>(Game.screenManager, "screens").ConvertAll(s => s.ToString()).ToArray();
		}

		public void Dispose() {
			Game.Dispose();
			if (Directory.Exists(DataHome)) Directory.Delete(DataHome, true);
		}
	}

	[CollectionDefinition("Game")]
	public class GameCollection : ICollectionFixture<GameFixture> { }

	// Input and private state, reached the way the platform's own code reaches them
	public static class Input {
		static readonly List<Keys> keys = (List<Keys>)typeof(Keyboard).GetField("_keys", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
		static readonly MethodInfo addTouch = typeof(TouchPanel).GetMethod("AddEvent", BindingFlags.NonPublic | BindingFlags.Static, new[] { typeof(int), typeof(TouchLocationState), typeof(Vector2) });

		public static void Hold(params Keys[] held) {
			// The whole set is replaced, so any key not passed counts as released.
			keys.Clear();
			keys.AddRange(held);
		}

		public static void Touch(int id, TouchLocationState state, Vector2 position) {
			addTouch.Invoke(null, new object[] { id, state, position });
		}

		public static T Get<T>(object owner, string field) {
			// Walks up the base types because a private field of a base class isn't found through
			// the derived type; passing a Type reads a static field.
			Type type = owner as Type ?? owner.GetType();
			for (; type != null; type = type.BaseType) {
				FieldInfo info = type.GetField(field, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static);
				if (info != null) return (T)info.GetValue(owner is Type ? null : owner);
			}
			throw new MissingFieldException(field);
		}
	}
}
