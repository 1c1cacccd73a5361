/*
 * A Button whose click first runs the base handling, so onClick listeners still fire, and then
 * opens a fixed external store page.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
    public class OtherGamesButton : Button
    {
        public override void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
        {
            base.OnPointerClick(eventData);

            Application.OpenURL("https://play.google.com/store/apps/details?id=com.DalsaNia.TowerDefence");
        }
    }
}
