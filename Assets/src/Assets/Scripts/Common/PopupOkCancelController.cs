/*
 * Holds one reusable message box with an OK button, an optional Cancel button and a callback for
 * each. Instance finds the box or creates it from Resources and initializes it at once, so Show
 * works immediately. Show stores the callbacks, sets the text and labels and activates the
 * container. Every close path hides it, clears both callbacks, restores the text alignment and
 * only then runs the chosen callback. A vertical swipe always cancels, while a blocker click
 * cancels or confirms depending on the buttons shown.
 */
using System;
using UnityEngine;
using Assets.Scripts.UnityHelpers;


namespace Assets.Scripts.Common
{
    class PopupOkCancelController : MonoBehaviour
    {
        private bool _initialized;
        private GameObject _container;
        private Action _okAction;
        private Action _cancelAction;
        private GameObject _cancelButton;
        private GameObject _okButton;
        private GameObject _text;
        /// <summary>
        /// Read from the prefab in Initialize so OnClose can undo any TextAlignment a caller set
        /// for a single message.
        /// </summary>
        private TextAnchor _defaultTextAlignment;

        /// <summary>
        /// A change lasts only until the box closes, when OnClose restores the default.
        /// </summary>
        public TextAnchor TextAlignment
        {
            get { return _text.GetComponent<UnityEngine.UI.Text>().alignment; }
            set { _text.GetComponent<UnityEngine.UI.Text>().alignment = value; }
        }

        public static PopupOkCancelController Instance
        {
            get
            {
                var instance = FindObjectOfType<PopupOkCancelController>();
                if (instance == null)
                {
                    var prefab = Resources.Load<GameObject>("Windows/PoupOkCancelCanvas");
                    var prefabInstance = Instantiate(prefab);
                    
                    // Initialize runs here because Start will not run until later, and Show needs
                    // the cached objects now; the second lookup then returns the new instance.
                    prefabInstance.GetComponent<PopupOkCancelController>().Initialize();
                }
                return FindObjectOfType<PopupOkCancelController>();
            }
        }

        private void Start()
        {
            Initialize();
        }

        private void Initialize()
        {
            if (_initialized)
                return;

            _container = gameObject.transform.Find("PopupOkCancel/EnabledContainer").gameObject;
            _cancelButton = this._container.transform.Find("Back/ButtonContainer/Cancel").gameObject;
            _okButton = this._container.transform.Find("Back/ButtonContainer/Ok").gameObject;
            _text = _container.transform.Find("Back/Text").gameObject;
            _defaultTextAlignment = _text.GetComponent<UnityEngine.UI.Text>().alignment;

            // The swipe handler calls Cancel_Click unconditionally, so a swipe while a message is
            // open runs its cancel callback.
            if (VericalSwipePanel.Instance != null)
                VericalSwipePanel.Instance.Toggle += VerticalSwipePanel_Toggle;

            _container.FindChild("Blocker").OnClick(Blocker_Clicked);
            _container.FindChild("Back/ButtonContainer/Cancel").OnClick(Cancel_Click);
            _container.FindChild("Back/ButtonContainer/Ok").OnClick(Ok_Click);

            _container.SetActive(false);
            _initialized = true;
        }

        private void VerticalSwipePanel_Toggle(object sender, EventArgs e)
        {
            Cancel_Click(null);
        }

        public void Show(MessageBoxShowData mdata)
        {
            // Overwrites any callbacks of a box that is already open; those earlier callbacks are
            // dropped without running.
            _okAction = mdata.OkAction;
            _cancelAction = mdata.CancelAction;
            _container.transform.Find("Back/Text").GetComponent<UnityEngine.UI.Text>().text = mdata.Text;

            // Ok hides Cancel, while OkCancel and YesNo show it with different labels. An unknown
            // value throws before activation, but the text and callbacks are already replaced.
            switch (mdata.Buttons)
            {
                case MessageBoxButtons.Ok:
                    _okButton.SetChildText(TranslationHelper.GetText("PopUpOkCancel.Ok"));
                    _cancelButton.SetActive(false);
                    break;
                case MessageBoxButtons.OkCancel:
                    _okButton.SetChildText(TranslationHelper.GetText("PopUpOkCancel.Ok"));
                    _cancelButton.SetChildText(TranslationHelper.GetText("PopUpOkCancel.Cancel"));
                    _cancelButton.SetActive(true);
                    break;
                case MessageBoxButtons.YesNo:
                    _okButton.SetChildText(TranslationHelper.GetText("PopUpOkCancel.Yes"));
                    _cancelButton.SetChildText(TranslationHelper.GetText("PopUpOkCancel.No"));
                    _cancelButton.SetActive(true);
                    break;
                default:
                    throw new NotSupportedException("Buttons not supported.");
            }

            _container.SetActive(true);
        }

        private void Ok_Click(ControllerScreenEventArgs args)
        {
            _container.SetActive(false);
            // The callback is copied out and the fields are cleared before it runs, so the
            // callback can call Show again without its new callbacks being wiped afterwards.
            var okAction = _okAction;
            _okAction = null;
            _cancelAction = null;
            OnClose();
            if (okAction != null)
                okAction();
        }

        private void Cancel_Click(ControllerScreenEventArgs args)
        {
            _container.SetActive(false);
            var cancelAction = _cancelAction;
            _cancelAction = null;
            _okAction = null;
            OnClose();
            if (cancelAction != null)
                cancelAction();
        }

        private void Blocker_Clicked(ControllerScreenEventArgs args)
        {
            // The container is active while the box is visible, so this reflects whether Cancel is
            // offered. An Ok-only box treats a blocker click as OK and runs its OK callback.
            if (_cancelButton.activeInHierarchy)
                Cancel_Click(null);
            else
                Ok_Click(null);
        }

        private void OnClose()
        {
            _text.GetComponent<UnityEngine.UI.Text>().alignment = _defaultTextAlignment;
        }
    }
}
