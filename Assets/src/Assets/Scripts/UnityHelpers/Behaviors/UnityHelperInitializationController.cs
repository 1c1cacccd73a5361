/*
 * Runs UnityHelperInitializationHelper.Initialize from Awake of whichever object carries this
 * component.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.UnityHelpers.Behaviors
{
    internal class UnityHelperInitializationController 
        : MonoBehaviour
    {
        void Awake() { UnityHelperInitializationHelper.Initialize(); }
    }
}
