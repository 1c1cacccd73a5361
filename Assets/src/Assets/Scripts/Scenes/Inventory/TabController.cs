/*
 * Keeps three inventory tabs mutually exclusive by toggling a "Selected" child under each tab
 * group, with the matching "NonSelected" child as the click target. A click goes through the tab's
 * bool property into SetSelectedCore, which activates one "Selected" object, deactivates the other
 * two and raises SelectionChanged. The getters report selection by whether that tab's "Selected"
 * object is active in the hierarchy.
 */
using System;
using Assets.Scripts.UnityHelpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.Inventory
{

	public class TabController : MonoBehaviour
	{
		enum InventoryTabs
		{
			Creatures,
			Magic,
			Merge
		}

		/// <summary>
		/// Set in Awake and used by the getters and SetSelectedCore without null checks, so these
		/// members work only after Awake.
		/// </summary>
		GameObject _selectedCreatures;
		GameObject _selectedMagic;
		GameObject _selectedMerge;

		public event EventHandler SelectionChanged;
		
		public static TabController Instance
		{
			// Searches the loaded scene on every access instead of caching, and yields null when
			// no TabController exists.
			get { return FindObjectOfType<TabController>(); }
		}

		public bool AreCreaturesSelected
		{
			get { return _selectedCreatures.activeInHierarchy; }
			set { SetSelectedCore(InventoryTabs.Creatures, true); }
		}

		public bool IsMergeSelected
		{
			get { return _selectedMerge.activeInHierarchy; }
			set { SetSelectedCore(InventoryTabs.Merge, true); }
		}

		public bool IsMagicSelected
		{
			get { return _selectedMagic.activeInHierarchy; }
			set { SetSelectedCore(InventoryTabs.Magic, true); }
		}
		void Awake()
		{
			_selectedCreatures = gameObject.transform.Find("InventoryTabs/Selected").gameObject;
			_selectedMagic = gameObject.transform.Find("SpellTabs/Selected").gameObject;
			_selectedMerge = gameObject.transform.Find("ArmoryTabs/Selected").gameObject;
			
			gameObject.FindChild("InventoryTabs/NonSelected").OnClick(Creatures_Click);
			gameObject.FindChild("SpellTabs/NonSelected").OnClick(Magic_Click);
			gameObject.FindChild("ArmoryTabs/NonSelected").OnClick(Merge_Click);

			// Starts on the Creatures tab with raiseEvent false, so the initial state is set
			// without notifying SelectionChanged subscribers.
			SetSelectedCore(InventoryTabs.Creatures, false);
		}

		void Creatures_Click(ControllerScreenEventArgs args)
		{
			AreCreaturesSelected = true;
		}

		void Magic_Click(ControllerScreenEventArgs args)
		{
			IsMagicSelected = true;
		}

		void Merge_Click(ControllerScreenEventArgs args)
		{
			IsMergeSelected = true;
		}

		void SetSelectedCore(InventoryTabs selectedTab, bool raiseEvent)
		{
			switch (selectedTab)
			{
				case InventoryTabs.Creatures:
					_selectedCreatures.SetActive(true);
					_selectedMagic.SetActive(false);
					_selectedMerge.SetActive(false);
					break;
				case InventoryTabs.Merge:
					_selectedCreatures.SetActive(false);
					_selectedMagic.SetActive(false);
					_selectedMerge.SetActive(true);
					break;
				case InventoryTabs.Magic:
					_selectedCreatures.SetActive(false);
					_selectedMagic.SetActive(true);
					_selectedMerge.SetActive(false);
					break;
			}

			if (raiseEvent && SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}
	}
}
