/*
 * Two-state tab switch between the virtual and real-money stores. The Selected/Virtual and
 * Selected/Real objects show the current choice. Clicks on the NonSelected buttons set the choice
 * and raise SelectionChanged.
 */
using System;
using Assets.Scripts.UnityHelpers;
using UnityEngine;

namespace Assets.Scripts.Scenes.Shop
{
	public class TabController : MonoBehaviour
	{
		public static TabController Instance { get { return FindObjectOfType<TabController>(); } }

		public event EventHandler SelectionChanged;

		private GameObject _selectedVirtual;

		private GameObject _selectedReal;

		private GameObject _ec;

		public bool IsVirtualSelected
		{
			// The state is read from the active flag of the Selected/Virtual object, not stored in
			// a field.
			get { return _selectedVirtual.activeSelf; }
			set { SetSelectedCore(value, true); }
		}

		private void Awake()
		{
			_ec = gameObject.transform.Find("EnabledContainer").gameObject;

			_selectedVirtual = _ec.transform.Find("Selected/Virtual").gameObject;
			_selectedReal = _ec.transform.Find("Selected/Real").gameObject;
			_ec.FindChild("NonSelected/Virtual").OnClick(Virtual_Click);
			_ec.FindChild("NonSelected/Real").OnClick(Real_Click);

			// No event is raised at startup, so listeners get the initial state by reading
			// IsVirtualSelected, as SPProductsController does in Start.
			SetSelectedCore(true, false);
		}

		private void Virtual_Click(ControllerScreenEventArgs args)
		{
			IsVirtualSelected = true;
		}

		private void Real_Click(ControllerScreenEventArgs args)
		{
			IsVirtualSelected = false;
		}

		private void SetSelectedCore(bool virtualStore, bool raiseEvent)
		{
			_selectedVirtual.SetActive(virtualStore);
			_selectedReal.SetActive(!virtualStore);

			// Raised on every set, even when the value did not change.
			if (raiseEvent && SelectionChanged != null)
				SelectionChanged(this, EventArgs.Empty);
		}
	}
}
