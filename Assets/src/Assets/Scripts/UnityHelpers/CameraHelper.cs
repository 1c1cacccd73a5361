/*
 * Moves the main camera in response to screen gestures. It assumes an orthographic camera looking
 * down the y axis, with its view bounded to a rectangle on the x and z plane. The Activate methods
 * register handlers with ScreenEventHelper. Drags reposition the camera and then call
 * AdjustPosition to clamp it. Rotation and zoom change the camera's rotation and height directly.
 */
using System;
using UnityEngine;

namespace Assets.Scripts.UnityHelpers
{
    public static class CameraHelper
    {
        /// <summary>
        /// Keeps the whole view inside the rectangle by shrinking the allowed camera range by half
        /// the view size. For example, orthographicSize 5 and aspect 1.6 give a 10-high, 16-wide
        /// view, so with minX 0 and maxX 100 the x position is clamped to 8..92. If the rectangle
        /// is narrower than the view, the lower bound wins because Max runs last.
        /// </summary>
        public static void AdjustPosition(float yPlane, float minX, float maxX, float minZ, float maxZ)
        {
            float height = 2f * Camera.main.orthographicSize;
            float width = height * Camera.main.aspect;

            float finalMinX = minX + (width / 2f);
            float finalMaxX = maxX - (width / 2f);
            float finalMinZ = minZ + (height / 2f);
            float finalMaxZ = maxZ - (height / 2f);

            Vector3 position = Camera.main.transform.position;
            position.x = Math.Min(position.x, finalMaxX);
            position.x = Math.Max(position.x, finalMinX);
            position.z = Math.Min(position.z, finalMaxZ);
            position.z = Math.Max(position.z, finalMinZ);
            Camera.main.transform.position = position;
        }

        /// <summary>
        /// The new position is computed from the camera position at drag start plus the whole drag
        /// so far, not from the previous frame, so small errors do not pile up.
        /// </summary>
        public static void ActivateDrag(float yPlane, float minX, float maxX, float minZ, float maxZ, GameObject draggedGO)
        {
            ScreenEventHelper.RegisterOnCameraDrag(draggedGO,
                e =>
                {
                    float cameraY = Camera.main.transform.position.y;

                    // The camera height is passed as the depth for ScreenToWorldPoint.
                    Vector3 screenPoint = new Vector3(e.ScreenPoint.x, e.ScreenPoint.y, cameraY);
                    Vector3 screenPointInitial = new Vector3(e.ScreenPointInitial.x, e.ScreenPointInitial.y, cameraY);

                    Vector3 dragVector = 
                        Camera.main.ScreenToWorldPoint(screenPoint) - 
                        Camera.main.ScreenToWorldPoint(screenPointInitial);
                    
                    // Inverted so the scene follows the finger: dragging right moves the camera
                    // left.
                    dragVector *= -1;

                    Vector3 newPosition = e.CameraPositionInitial + dragVector;
                    // The height is restored so a drag never changes the zoom level.
                    newPosition.y = cameraY;

                    Camera.main.transform.position = newPosition;

                    AdjustPosition(yPlane, minX, maxX, minZ, maxZ);
                });
        }

        /// <summary>
        /// The two 2D vectors are laid onto the x and z plane. The rotation between them is
        /// multiplied on the left, so it turns the camera about world axes.
        /// </summary>
        public static void ActivateRotation()
        {
            ScreenEventHelper.RegisterOnCameraRotate(
                e =>
                {
                    Vector3 previousVector = new Vector3(e.PreviousVector.x, 0, e.PreviousVector.y);
                    Vector3 currentVector = new Vector3(e.CurrentVector.x, 0, e.CurrentVector.y);
                    Camera.main.transform.rotation = Quaternion.FromToRotation(previousVector, currentVector) * Camera.main.transform.rotation;                    
                });
        }

        /// <summary>
        /// Positive deltas lower the camera and negative deltas raise it. The result is kept within
        /// minHeight and maxHeight.
        /// </summary>
        public static void ActivateZoom(float minHeight, float maxHeight, float stepPerPercent)
        {
            ScreenEventHelper.RegisterOnCameraZoom(e =>
            {
                Vector3 position = Camera.main.transform.position;

                // The two-argument Vector3 constructor leaves z at 0, so only the height changes.
                Vector3 positionChange = new Vector3(0f, -(e.MagnitudePercentageDelta * stepPerPercent));
                Vector3 newPosition = position + positionChange;

                float realY = newPosition.y;
                if (newPosition.y > maxHeight)
                    realY = maxHeight;
                else if (newPosition.y < minHeight)
                    realY = minHeight;

                // Scales the step so it ends exactly on the limit, e.g. y 10, max 12, step +4
                // gives 0.5 and ends at 12. A step that does not move the camera stays zero.
                float shrink = newPosition.y == position.y ? 0f : (position.y - realY) / (position.y - newPosition.y);
                positionChange *= shrink;

                Camera.main.transform.position = position + positionChange;
            });
        }
    }
}
