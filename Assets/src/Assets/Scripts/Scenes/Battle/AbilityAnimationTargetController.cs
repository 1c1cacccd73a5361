/*
 * Sits on parts of an ability prefab and adapts them to the target position, driven by three
 * string fields. A part whose Kind is "Top" forwards the target to every other controller beneath
 * it. Each part then either rotates toward the target or sets its particle start size from the
 * distance. GetController picks the entry point, preferring a "Top" part, and
 * AbilityAnimationController calls ProcessTarget on it from MoveTo.
 */
using UnityEngine;
using System;

namespace Assets.Scripts.Scenes.Battle
{
    public class AbilityAnimationTargetController : MonoBehaviour
    {
        /// <summary>
        /// Only "Top" has an effect: it makes the part forward targets and makes GetController
        /// prefer it.
        /// </summary>
        public string Kind;
        /// <summary>
        /// Takes precedence over Distance, so when both are set only the rotation is applied.
        /// Unknown values in either field throw NotSupportedException.
        /// </summary>
        public string Rotation;
        public string Distance;

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {

        }

        /// <summary>
        /// GetComponentsInChildren searches the object itself and all its descendants. With no
        /// "Top" part, the first controller found is used, and with none at all the result is null,
        /// which MoveTo checks for.
        /// </summary>
        public static AbilityAnimationTargetController GetController(GameObject gameObject)
        {
            foreach (var item in gameObject.GetComponentsInChildren<AbilityAnimationTargetController>())
            {
                if (item.Kind == "Top")
                    return item;
            }

            return gameObject.GetComponentInChildren<AbilityAnimationTargetController>();
        }

        public void ProcessTarget(Vector3 targetPosition)
        {
            if (Kind == "Top")
            {
                // The search includes this component, so it is skipped to avoid calling itself.
                var childs = this.GetComponentsInChildren<AbilityAnimationTargetController>();
                foreach (var item in childs)
                {
                    if (item != this)
                        item.ProcessTarget(targetPosition);
                }
            }

            if (!string.IsNullOrEmpty(Rotation))
            {
                switch (Rotation)
                {
                    case "Particle3D":
                        RotateParticle3D(targetPosition);
                        return;
                    case "Normal":
                        RotateNormal(targetPosition);
                        return;
                    default:
                        throw new NotSupportedException("Rotation kind unknown.");
                }
            }
            else if (!string.IsNullOrEmpty(Distance))
            {
                switch (Distance)
                {
                    case "ParticleStartSizeDiv3":
                        SetDistanceStartSizeDiv3(targetPosition);
                        return;
                    default:
                        throw new NotSupportedException("Rotation kind unknown.");
                }
            }

        }

        private void SetDistanceStartSizeDiv3(Vector3 targetPosition)
        {
            var component = this.gameObject.GetComponent<ParticleSystem>();
            // The start size is one third of the distance to the target; for example, a target 6
            // units away gives a start size of 2.
            component.startSize = (this.transform.position - targetPosition).magnitude / 3f;
        }

        private void RotateNormal(Vector3 obejctPosition)
        {
            // Points the transform's forward axis along the full 3D direction to the target.
            var direction = (obejctPosition - this.transform.position).normalized;
            var rotation = Quaternion.LookRotation(direction);
            this.transform.rotation = rotation;
        }

        private void RotateParticle3D(Vector3 obejctPosition)
        {
            var component = this.gameObject.GetComponent<ParticleSystem>();
            float alpha;
            // Slope in the XY plane only; equal x values divide by zero, giving infinity, which
            // Atan maps to plus or minus half pi: the limits seen from the right, so equal x takes
            // the right-side branches.
            alpha = (obejctPosition.y - this.transform.position.y) / (obejctPosition.x - this.transform.position.x);
            // Atan gives an angle in the open range from minus half pi to half pi, so the branches
            // below use the signs of dy and dx to pick the quadrant.
            alpha = Mathf.Atan(alpha);

            if (obejctPosition.y > this.transform.position.y)
            {
                if (obejctPosition.x >= this.transform.position.x)
                {
                    // Dividing degrees by 180/pi converts them to radians, so 270 becomes 3pi/2.
                    // Example: a target straight above gives Atan of +infinity, which is pi/2;
                    // adding 3pi/2 gives 2pi, and the last step turns that into -pi.
                    alpha = alpha + (270f / (180f / Mathf.PI));
                }
                else
                {
                    alpha = alpha + (360f + 90f) / (180f / Mathf.PI);
                }
            }
            else
            {
                if (obejctPosition.x >= this.transform.position.x)
                {
                    // Example: a target straight to the right gives alpha 0, so this step gives
                    // -pi/2 and the final result is 3pi/2.
                    alpha = alpha - ((90f) / (180f / Mathf.PI));
                }
                else
                {
                    alpha = alpha - (270f / (180f / Mathf.PI));
                }
            }
            // The value stays in radians, which is the unit ParticleSystem.startRotation3D uses.
            // Only the z component is set.
            alpha = Mathf.PI - alpha;

            component.startRotation3D = new Vector3(0, 0, alpha);
        }
    }
}
