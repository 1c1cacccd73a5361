/*
 * Shows a loading scene between two scenes: the static LoadScene(ScenesAzedeem) stores the target
 * name and opens "Loading", whose Awake starts loading the target asynchronously with activation
 * held back. Update spins the "Progress" object and lets the target activate once progress passes
 * 0.85.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Assets.Scripts.Scenes.Loading
{
    class LoadingController : MonoBehaviour
    {
        static string _nextScene;
        GameObject _progress;
        AsyncOperation _operation;

        void Awake()
        {
            GameObject canvas = GameObject.Find("Canvas");
            _progress = Assets.Scripts.UnityHelpers.GOHelper.FindSingle(canvas, "Progress");

            StartCoroutine(LoadScene());

        }

        IEnumerator LoadScene()
        {
            _operation = SceneManager.LoadSceneAsync(_nextScene);
            // While activation is off, Unity holds progress at 0.9, so Update's check against 0.85
            // is what releases it.
            _operation.allowSceneActivation = false;

            yield break;
        }

        // Update is called once per frame
        void Update()
        {
            _progress.transform.Rotate(new Vector3(0, 500, 0) * Time.deltaTime);

            if (_operation != null && _operation.progress > 0.85f)
                _operation.allowSceneActivation = true;
        }

        public static void LoadScene(ScenesAzedeem scene)
        {
            switch (scene)
            {
                case ScenesAzedeem.Multiplayer:
                case ScenesAzedeem.GlobalMap:
                case ScenesAzedeem.Inventory:
                case ScenesAzedeem.Collections:
                case ScenesAzedeem.InventorySpells:
                case ScenesAzedeem.Shop:
                case ScenesAzedeem.CardCollection:
                case ScenesAzedeem.MainMenu:
                case ScenesAzedeem.Battle:
                case ScenesAzedeem.Armory:
                    // The enum name is used as the scene name, so each listed value must match a
                    // scene in the build; other values throw NotSupportedException.
                    _nextScene = scene.ToString();
                    SceneManager.LoadScene("Loading");
                    break;
                default:
                    throw new System.NotSupportedException();
            }
        }
    }
}
