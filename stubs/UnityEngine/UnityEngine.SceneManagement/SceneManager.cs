// Plain stand-in of Unity (UnityEngine.SceneManagement) for the Player: scenes are built by the host's SceneBuilder.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single
	}

	public struct Scene
	{
		internal Scene(string name)
		{
			this.name = name;
		}

		public string name { get; private set; }

		public GameObject[] GetRootGameObjects()
		{
			return EngineHost.roots.Where(r => !r.destroyed && !r.keep).ToArray();
		}
	}

	public static class SceneManager
	{
		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		public static Scene GetActiveScene()
		{
			return new Scene(EngineHost.activeScene);
		}

		/// <summary>
		/// At the end of the frame the old scene's objects go and the host's SceneBuilder builds this one.
		/// </summary>
		public static void LoadScene(string sceneName)
		{
			EngineHost.LoadScene(sceneName, null);
		}

		public static AsyncOperation LoadSceneAsync(string sceneName)
		{
			var operation = new AsyncOperation();
			EngineHost.LoadScene(sceneName, operation);
			return operation;
		}

		internal static void RaiseSceneLoaded()
		{
			var handler = sceneLoaded;
			if (handler != null)
				handler(GetActiveScene(), LoadSceneMode.Single);
		}
	}
}
