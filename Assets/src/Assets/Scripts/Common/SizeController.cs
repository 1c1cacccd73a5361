/*
 * Every fifteenth frame, resizes its object's RectTransform to fit its GridLayoutGroup along
 * whichever axes Height and Width enable. The new size is the cell size times the number of
 * children active in the hierarchy. ForceResize does the same at once. Without a GridLayoutGroup
 * nothing changes.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.Common
{
    public class SizeController : MonoBehaviour
    {
        public bool Height;
        public bool Width;

        private int updateCounter;

        // Use this for initialization
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {
            updateCounter++;
            // Resizes on frames 15, 30, 45 and so on rather than every frame.
            if (updateCounter % 15 == 0)
                ForceResize();
        }

        public void ForceResize()
        {
            ResizeHeight();
            ResizeWidth();
        }

        private void ResizeWidth()
        {
            if (!Width)
                return;

            GridLayoutGroup grid = gameObject.GetComponent<GridLayoutGroup>();
            if (grid == null)
                return;

            int width = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy)
                    continue;
                width++;
            }

            // The width is sized as a single row: four active children with 100-wide cells give
            // 400. The height keeps its current value.
            float finalWidth = grid.cellSize.x*width;
            RectTransform rectTransform = (RectTransform)gameObject.transform;
            rectTransform.sizeDelta = new Vector2(finalWidth, rectTransform.sizeDelta.y);
        }

        private void ResizeHeight()
        {
            if (!Height)
                return;

            GridLayoutGroup grid = gameObject.GetComponent<GridLayoutGroup>();
            if (grid == null)
                return;

            int height = 0;
            foreach (Transform child in transform)
            {
                if (!child.gameObject.activeInHierarchy)
                    continue;
                height++;
            }

            // Uses the same count as the width, sized as a single column: three active children
            // with 50-high cells give 150.
            float finalHeight = grid.cellSize.y*height;
            RectTransform rectTransform = (RectTransform)gameObject.transform;
            rectTransform.sizeDelta = new Vector2(rectTransform.sizeDelta.x, finalHeight);
        }
    }
}
