/*
 * Turns an ability id into animations for each target. It looks up the id's steps and, for each
 * target, spawns one controller per Static step at that target's position. It also fires the first
 * Projectile step from the caster (with the first Hit step chained as its follow-on) and the first
 * ProjectileGun step from the caster. All the spawned controllers share one SimpleAsyncResult,
 * which is returned to the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Common;
using UnityEngine;
using System.Collections;

namespace Assets.Scripts.Scenes.Battle
{
    public static class AbilityAnimationManager
    {
        public static IAsyncResult Play(int abilityId, CardController caster, IEnumerable<CardController> targets)
        {
            var animation = AbilityAnimation.GetAbitlityAnimation(abilityId).ToArray();
            // An unknown id returns an already-completed result and spawns nothing.
            if (animation.Length == 0)
                return SimpleAsyncResult.CreateCompleted();

            var asyncResult = SimpleAsyncResult.Create();

            foreach (var item in targets)
            {
                // Only the first step of each non-Static type is used. A Hit step plays only as a
                // projectile's follow-on, so a Hit step with no Projectile step never appears.
                var projectile = animation.Where(a => a.Type == "Projectile").FirstOrDefault();
                var hit = animation.Where(a => a.Type == "Hit").FirstOrDefault();
                var projectileGun = animation.Where(a => a.Type == "ProjectileGun").FirstOrDefault();

                // Each Static step appears on the target itself, so an id with three Static steps
                // gives three overlapping effects per target.
                foreach (var staticStep in animation.Where(a => a.Type == "Static"))
                {
                    CreateStaticAnimationStep(staticStep, item.transform.position, asyncResult);
                }

                if (projectile != null)
                {
                    CreateProjectileAnimationStep(
                        projectile, 
                        hit,
                        caster.transform.position,
                        item.transform.position,
                        asyncResult);
                }

                if (projectileGun != null)
                {
                    // No follow-on is passed, so a ProjectileGun step never chains into a Hit
                    // step.
                    CreateProjectileAnimationStep(
                        projectileGun,
                        null,
                        caster.transform.position,
                        item.transform.position,
                        asyncResult);
                }
            }

            // Marked only after every controller for every target has been created and attached to
            // the result.
            asyncResult.MarkCompleted();

            return asyncResult;
        }

        private static GameObject CreateStaticAnimationStep(AbilityAnimation step, Vector3 position, SimpleAsyncResult result)
        {
            var go = new GameObject(
                "AbilityAnimation",
                typeof(AbilityAnimationController));
            go.transform.position = position;

            go.GetComponent<AbilityAnimationController>().SetAbilityAnimationStep(step);
            go.GetComponent<AbilityAnimationController>().SetAsyncResult(result);
            return go;
        }

        private static GameObject CreateProjectileAnimationStep(AbilityAnimation projectile, AbilityAnimation hit, Vector3 position, Vector3 target, SimpleAsyncResult result)
        {
            var go = new GameObject(
                "AbilityAnimation",
                typeof(AbilityAnimationController));

            // The start and the target are shifted by the same z offset, so the projectile's path
            // runs parallel to the line between the two cards.
            go.transform.position = new Vector3(position.x, position.y, position.z + -0.35f);

            go.GetComponent<AbilityAnimationController>().SetAbilityAnimationStep(projectile);

            var targetPosition = new Vector3(target.x, target.y, target.z + -0.35f);
            // Called after SetAbilityAnimationStep so that the prefab exists and its target
            // controllers can be aimed.
            go.GetComponent<AbilityAnimationController>().MoveTo(targetPosition);

            if (hit != null)
                go.GetComponent<AbilityAnimationController>().SetNextAbilityStep(hit);

            go.GetComponent<AbilityAnimationController>().SetAsyncResult(result);
            return go;
        }
    }
}
