/*
 * Runs one animation step on its own GameObject. It instantiates the step's prefab as a child,
 * counts down a lifetime chosen by the step type, and slides a Projectile step in a straight line
 * from its start to its target. When the time runs out, it spawns the follow-up step at its
 * current position, marks the shared SimpleAsyncResult and destroys both objects.
 * SetAbilityAnimationStep must be called before Unity calls Start, because Start reads the
 * lifetime. SetAsyncResult must be called before the timer expires, because Update uses that
 * result.
 */
using System;
using System.Linq;
using UnityEngine;
using Assets.Scripts.Common;
using Assets.Scripts.UnityHelpers;

namespace Assets.Scripts.Scenes.Battle
{
    public class AbilityAnimationController : MonoBehaviour
    {
        private GameObject _abilityImplementation;
        private float _timeLeft;
        private bool _destroyed;
        private Vector3 _startPosition;
        private Vector3? _targetPosition;
        private AbilityAnimation _current;
        private AbilityAnimation _next;
        /// <summary>
        /// Shared by every controller spawned for one Play call, including follow-up steps.
        /// </summary>
        private SimpleAsyncResult _asyncResult;
        // Use this for initialization
        void Start()
        {
            // The lifetime is read once here. AbilityAnimationManager sets the step immediately
            // after creating the object, which is before Start runs.
            _timeLeft = GetMaxLifeTime();
            _startPosition = this.transform.position;

            if (!SoundHelper.IsSoundOn)
            {
                foreach (var item in this.GetComponents<AudioSource>().Concat(this.GetComponentsInChildren<AudioSource>()))
                {
                    item.mute = true;
                }
            }

        }

        /// <summary>
        /// Lifetimes are in seconds; a controller with no step gets 2.5. A Type without a case here
        /// throws, so each new step type in AbilityAnimation needs a case.
        /// </summary>
        private float GetMaxLifeTime()
        {
            if (_current == null)
                return 2.5f;

            switch (_current.Type)
            {
                case "Static":
                    return 2f;
                case "Projectile":
                    return 0.75f;
                case "Hit":
                    return 1.25f;
                case "ProjectileGun":
                    return 2f;
                default:
                    throw new NotSupportedException();
            }
        }

        // Update is called once per frame
        void Update()
        {
            if (_destroyed)
                return;

            _timeLeft -= Time.deltaTime;
            if (_timeLeft <= 0)
            {
                // Set before the cleanup so that later Update calls return at once; Destroy only
                // takes effect at the end of the frame.
                _destroyed = true;

                // The follow-up is spawned and attached to the same result before this controller
                // marks it, so the Hit step is registered while the projectile's own entry is
                // still open.
                if (_next != null)
                    CreateNextAbilityAnimation(_next, this.transform.position);

                _asyncResult.MarkCompleted();
                Destroy(_abilityImplementation);
                Destroy(this.gameObject);
                return;
            }

            // Only a Projectile step moves. A ProjectileGun step also receives a target, but it
            // stays at the caster and relies on AbilityAnimationTargetController to aim its
            // visuals.
            if (_targetPosition.HasValue && _current.Type == "Projectile")
            {
                var distance = _targetPosition.Value - _startPosition;
                // The fraction travelled is the elapsed share of the lifetime. Example: with a
                // 0.75 s lifetime and 0.45 s left, 1 - 0.45/0.75 = 0.4, so the object is 40% of
                // the way along, and it reaches the target as the time left hits 0.
                var travelled = distance * (1 - (_timeLeft / GetMaxLifeTime()));
                this.transform.position = _startPosition + travelled;
            }
        }

        public void SetAbilityAnimationStep(AbilityAnimation step)
        {
            if (step == null)
                throw new ArgumentNullException("step");

            _current = step;

            // If no prefab is found, no visual is made, but the timer still runs and the result is
            // still marked when it expires.
            var abilityObject = ResourceHelper.GetAbilityAnimation(step.Name);
            if (abilityObject != null)
            {
                _abilityImplementation = Instantiate(abilityObject, this.transform.position, Quaternion.identity);
                _abilityImplementation.transform.parent = this.transform;
            }
        }

        public void SetAsyncResult(SimpleAsyncResult asyncResult)
        {
            if (asyncResult == null)
                throw new ArgumentNullException("asyncResult");

            // Each controller registers once here and calls MarkCompleted once on expiry.
            asyncResult.IncreaseCounter();
            _asyncResult = asyncResult;
        }

        public void SetNextAbilityStep(AbilityAnimation hit)
        {
            _next = hit;
        }

        public void MoveTo(Vector3 target)
        {
            _targetPosition = target;

            // This reaches the prefab only if SetAbilityAnimationStep has already run, which is
            // the order the manager uses.
            if (_abilityImplementation != null)
            {
                var targetController = AbilityAnimationTargetController.GetController(_abilityImplementation);
                if (targetController != null)
                    targetController.ProcessTarget(target);
            }
        }


        /// <summary>
        /// Mirrors the manager's static-step setup: the step comes first, then the shared result.
        /// </summary>
        private void CreateNextAbilityAnimation(AbilityAnimation step, Vector3 position)
        {
            var go = new GameObject(
                "AbilityAnimationNext",
                typeof(AbilityAnimationController));
            go.transform.position = position;

            go.GetComponent<AbilityAnimationController>().SetAbilityAnimationStep(step);
            go.GetComponent<AbilityAnimationController>().SetAsyncResult(_asyncResult);
        }
    }
}
