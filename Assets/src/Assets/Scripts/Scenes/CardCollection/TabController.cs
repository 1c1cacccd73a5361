/*
 * Switches between the creatures and magic tabs. The "Selected" objects mark the active tab, and
 * clicking a "NonSelected" button sets AreCreaturesSelected, which flips both markers and raises
 * SelectionChanged. Awake selects creatures without raising the event. The getter reads
 * activeInHierarchy, so it reports false while the tab object itself is inactive.
 */
using System;
using Assets.Scripts.UnityHelpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.CardCollection
{
    public class TabController : MonoBehaviour
    {
        private GameObject _selectedCreatures, _selectedMagic;

        public event EventHandler SelectionChanged;

        public static TabController Instance
        {
            get { return FindObjectOfType<TabController>(); }
        }

        public bool AreCreaturesSelected
        {
            get { return _selectedCreatures.activeInHierarchy; }
            set { SetSelectedCore(value, true); }
        }

        private void Awake()
        {
            _selectedCreatures = gameObject.transform.Find("Selected/Creatures").gameObject;
            _selectedMagic = gameObject.transform.Find("Selected/Magic").gameObject;
            gameObject.FindChild("NonSelected/Creatures").OnClick(Creatures_Click);
            gameObject.FindChild("NonSelected/Magic").OnClick(Magic_Click);

            SetSelectedCore(true, false);
        }

        private void Creatures_Click(ControllerScreenEventArgs args)
        {
            AreCreaturesSelected = true;
        }

        private void Magic_Click(ControllerScreenEventArgs args)
        {
            AreCreaturesSelected = false;
        }

        private void SetSelectedCore(bool areCreatures, bool raiseEvent)
        {
            _selectedCreatures.SetActive(areCreatures);
            _selectedMagic.SetActive(!areCreatures);

            // The event is skipped during Awake and when nobody has subscribed. Setting the value
            // that is already selected still raises it.
            if (raiseEvent && SelectionChanged != null)
                SelectionChanged(this, EventArgs.Empty);
        }
    }
}
