/*
 * Shows a popup with the current player's recent account operations, such as added or upgraded
 * cards and trained abilities. Show opens the panel with a loading line and queues DoWork on a
 * worker. DoWork fetches the operations, then passes the rebuild of the list to
 * ThreadHelper.Invoke. Each line is built from the operation's format text, with card-template or
 * ability ids replaced by their names. A click on the blocker hides the panel.
 */
using System.Globalization;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;
using CardGame.SharedClientServer.ServerOperations;
using CardGame.SharedClientServer;
using DalsaNia.BasicClientServices;
using DalsaNia.CommonTypes;

namespace Assets.Scripts.Scenes.Multiplayer
{
    class PopupInfoController : MonoBehaviour
    {
        GameObject _itemContainer;
        GameObject _sampleItem;
        GameObject _enabledContainer;

        /// <summary>
        /// Searched for in the scene on every access; nothing is cached.
        /// </summary>
        public static PopupInfoController Instance { get { return FindObjectOfType<PopupInfoController>(); } }

        private void Awake()
        {
            _enabledContainer = GOHelper.Find(this.gameObject, "EnabledController").First();
            var blocker = GOHelper.Find(_enabledContainer, "Blocker").First();
            _itemContainer = GOHelper.Find(_enabledContainer, "AppearingPanel/Scroll View/Viewport/Content").First();
            _sampleItem = GOHelper.Find(_itemContainer, "InfoCell").First();
            // Moving the template out of the content keeps DestroyChildren from removing it when
            // the list is cleared.
            _sampleItem.transform.SetParent(this.gameObject.transform, false);
            _sampleItem.SetActive(false);

            blocker.OnClick(Close_Click);
        }

        public void Show()
        {
            _enabledContainer.SetActive(true);
            // Lines from an earlier opening are removed before the loading line is added.
            _itemContainer.DestroyChildren();
            AddItem(TranslationHelper.GetText("Multiplayer.Loading"));

            Cpdr.Get<DalsaNia.CommonTypes.CpdrDependencies.IThreading>().QueueWorkItem(DoWork);
        }

        private void DoWork()
        {
            // The outcome is captured here so that the UI code in the Invoke callback can choose
            // between an error line and the list.
            System.Exception exception = null;
            UserOperation[] operations = null;
            try
            {
                operations = GameHelper.CurrentMP.GetLastOperations().ToArray();
            }
            catch (System.Exception ex)
            {
                Cpdr.Logger.LogError(ex);
                exception = ex;
            }

            ThreadHelper.Invoke(() =>
            {
                _itemContainer.DestroyChildren();
                if (exception != null)
                {
                    AddItem("Error occured while processing request.");
                    return;
                }

                foreach (var operation in operations)
                {
                    var text = string.Format(CultureInfo.InvariantCulture, GameHelper.CurrentMP.Operations.GetFormatText(operation.Operation),
                        GetParameters(operation));

                    AddItem(string.Format(CultureInfo.InvariantCulture, "<color=#00FFFF>{0:dd.MM.yyyy HH:mm:ss}</color> {1}", operation.CreatedAt.ToLocalTime(), text));
                }

                var unityTransform = _itemContainer.transform as RectTransform;
                // Content height is 65 units per operation, so 4 operations make it 260.
                unityTransform.sizeDelta = new Vector2(
                    unityTransform.sizeDelta.x, operations.Length * 65);

            });
        }

        /// <summary>
        /// Replaces the ids in the array returned by GetParamters with names, one position at a
        /// time, and returns that same array.
        /// </summary>
        private object[] GetParameters(UserOperation operation)
        {
            var parameters = operation.GetParamters();
            for (int i = 0; i < parameters.Length; i++)
            {
                parameters[i] = ReplaceParameter(operation.Operation, i, parameters[i]);
            }
            return parameters;
        }

        /// <summary>
        /// Only one position per operation type is a lookup id, read as a boxed long and narrowed
        /// to int. Position 0 is a card template for AddCard, UpgradeCard and AddMissingUserAction.
        /// Position 0 is an ability for TrainUserAbility and AddMissingUserAbility, and position 1
        /// is an ability for TrainCardAbility. Every other value is returned unchanged.
        /// </summary>
        private object ReplaceParameter(UserOperations operation, int index, object value)
        {
            switch (operation)
            {
                case UserOperations.AddCard:
                    if (index == 0)
                    {
                        return GameHelper.CurrentMP.CardTemplates.GetById((int)((long)value)).Name;
                    }
                    break;
                case UserOperations.UpgradeCard:
                    if (index == 0)
                    {
                        return GameHelper.CurrentMP.CardTemplates.GetById((int)((long)value)).Name;
                    }
                    break;
                case UserOperations.TrainCardAbility:
                    if (index == 1)
                    {
                        return GameHelper.CurrentMP.Abilities.GetById((int)((long)value)).Name;
                    }
                    break;
                case UserOperations.TrainUserAbility:
                    if (index == 0)
                    {
                        return GameHelper.CurrentMP.Abilities.GetById((int)((long)value)).Name;
                    }
                    break;
                case UserOperations.AddMissingUserAbility:
                    if (index == 0)
                    {
                        return GameHelper.CurrentMP.Abilities.GetById((int)((long)value)).Name;
                    }
                    break;
                case UserOperations.AddMissingUserAction:
                    if (index == 0)
                    {
                        return GameHelper.CurrentMP.CardTemplates.GetById((int)((long)value)).Name;
                    }
                    break;
            }

            return value;
        }

        private void AddItem(string text)
        {
            // Each line is a clone of the hidden InfoCell template, activated under the content
            // with its child text set.
            var item = Instantiate(_sampleItem);
            item.transform.SetParent(_itemContainer.transform, false);
            item.SetActive(true);
            item.SetChildText(text);
        }

        private void Close_Click(ControllerScreenEventArgs args)
        {
            _enabledContainer.SetActive(false);
        }
    }
}
