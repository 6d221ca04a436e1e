/*
 * Maps upper-case keys to the two scene descriptors, each a name plus build index; GetScene
 * returns null for any unknown key.
 */
using System.Collections.Generic;

namespace JalvaNor.Penguin.Scenes
{
	public abstract class Scenes
	{

		public static readonly SceneData SPLASH = new SceneData("splash", 0);
		public static readonly SceneData BASE = new SceneData("base", 2);

		public class SceneData
		{
			public readonly string SceneName;
			public readonly int SceneIndex;

			public SceneData(string sceneName, int sceneIndex)
			{
				SceneName = sceneName;
				SceneIndex = sceneIndex;
			}
		}

		/// <summary>
		/// Static initialisers run in textual order, so this must stay below SPLASH and BASE or it
		/// would hold nulls.
		/// </summary>
		public static readonly Dictionary<string, SceneData> scenes = new Dictionary<string, SceneData>()
		{
			{ "SPLASH", SPLASH },
			{ "BASE", BASE }
		};

		public static SceneData GetScene(string name)
		{
			SceneData scene = null;
			if (scenes.TryGetValue(name, out scene))
			{
				return scene;
			}
			return null;
		}
	}

}
