/*
 * Maps numeric ability ids to ordered lists of animation steps, each step being a type string and
 * a prefab name. The table is a static dictionary filled on the first lookup by Initialize, which
 * is guarded by a flag, so no setup call is needed from outside. The Register overloads store one,
 * two or three steps per id in call order. GetAbitlityAnimation is the only public entry: it
 * returns the stored steps, or an empty sequence for an id with no entry, and
 * AbilityAnimationManager turns the result into spawned controllers.
 */
using System;
using System.Collections.Generic;

namespace Assets.Scripts.Scenes.Battle
{
    public class AbilityAnimation
    {
        /// <summary>
        /// Set only after every Register call in Initialize has returned, so lookups after the
        /// first skip the whole table build.
        /// </summary>
        private static bool _initialized;

        /// <summary>
        /// Private, so instances exist only as entries of the table built in Initialize.
        /// </summary>
        private AbilityAnimation(string type, string name)
        {
            Type = type;
            Name = name;
        }

        /// <summary>
        /// Matched as a plain string elsewhere: "Static", "Projectile", "Hit" and "ProjectileGun"
        /// are the values AbilityAnimationManager and AbilityAnimationController act on, and the
        /// controller's lifetime switch throws on any other value.
        /// </summary>
        public string Type { get; private set; }
        /// <summary>
        /// Passed to ResourceHelper.GetAbilityAnimation to find the prefab that is instantiated for
        /// this step.
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// Runs at the start of every lookup; the flag check makes every call after the first a
        /// no-op.
        /// </summary>
        private static void Initialize()
        {
            if (_initialized)
                return;

            // Ids are sparse, and any id without an entry gets the empty result. Step order
            // matters only as a tie-break, because the manager takes the first step of each
            // non-Static type and plays every Static step.
            Register(1, new AbilityAnimation("Static", "AttackUp"));
            Register(2, new AbilityAnimation("Projectile", "ArrowStandard"));
            Register(3, new AbilityAnimation("Static", "AttackUp"), new AbilityAnimation("Static", "DefenceDown"));
            // A Projectile paired with a Hit step: the manager makes the Hit step the projectile's
            // follow-on, so the explosion appears where the fireball lands.
            Register(4, new AbilityAnimation("Projectile", "Fireball"), new AbilityAnimation("Hit", "SmallFireBallExplosion"));
            Register(5, new AbilityAnimation("Static", "EarthCrystal"));
            Register(6, new AbilityAnimation("Projectile", "Spear"));
            Register(7, new AbilityAnimation("Projectile", "ArrowStandard"));
            Register(8, new AbilityAnimation("ProjectileGun", "Lightning"));
            Register(9, new AbilityAnimation("Static", "HealingNormal"));
            // Three Static steps: the manager spawns all three on each target at the same time.
            Register(10, new AbilityAnimation("Static", "AttackUp"), new AbilityAnimation("Static", "HealthDown"),
                new AbilityAnimation("Static", "DefenceDown"));
            Register(11, new AbilityAnimation("Static", "AttackUp"), new AbilityAnimation("Static", "DefenceUp"));
            Register(12, new AbilityAnimation("Static", "LifeLeech"));
            Register(13, new AbilityAnimation("Static", "AttackUp"));
            Register(14, new AbilityAnimation("Static", "3RoundHealing"));
            Register(16, new AbilityAnimation("Static", "3cardSlashAttack"));
            Register(17,new AbilityAnimation("Static", "DoubleSlash"));
            Register(27, new AbilityAnimation("Static", "DefenceUp"));
            Register(28, new AbilityAnimation("Static", "AttackDown"));
            Register(29, new AbilityAnimation("Static", "AttackUp"));
            Register(30, new AbilityAnimation("Static", "AttackUp"),new AbilityAnimation("Static", "DefenceDown"));
            Register(31, new AbilityAnimation("Projectile", "ArrowStandard"));
            Register(32, new AbilityAnimation("Projectile", "ArrowStandard"));
            Register(33, new AbilityAnimation("Projectile", "HurlBoulder"));
            Register(38, new AbilityAnimation("Static", "DefenceUp"));
            Register(41, new AbilityAnimation("Projectile", "ArrowStandard"));
            Register(42, new AbilityAnimation("Static", "AttackUp"),new AbilityAnimation("Static", "DefenceUp"));
            Register(43, new AbilityAnimation("Static", "StandardAttack"));
            Register(44, new AbilityAnimation("Static", "Patience"));
            Register(47, new AbilityAnimation("Static", "HealingNormal"));
            Register(48, new AbilityAnimation("ProjectileGun", "HealingMass"));
            Register(49, new AbilityAnimation("ProjectileGun", "HealingMass"));
            Register(50, new AbilityAnimation("Static", "AttackUp"), new AbilityAnimation("ProjectileGun", "HealthDown"));
            Register(51, new AbilityAnimation("Static", "AttackUp"), new AbilityAnimation("ProjectileGun", "DefenceDown"));
            Register(52, new AbilityAnimation("Static", "DefenceUp"),
                new AbilityAnimation("ProjectileGun", "DefenceDown"));
            Register(53, new AbilityAnimation("Static", "DefenceUp"), new AbilityAnimation("Static", "HealthUp"), new AbilityAnimation("ProjectileGun", "Stun"));
            Register(54, new AbilityAnimation("Projectile", "EarthArrow"));
            Register(55, new AbilityAnimation("Projectile", "DarkArrow"));
            Register(56, new AbilityAnimation("Static", "LifeLeech"));
            // The same name under two types: the ProjectileGun step is fired from the caster while
            // the Static step plays on the target.
            Register(57, new AbilityAnimation("ProjectileGun", "KillSacrifice"), new AbilityAnimation("Static", "KillSacrifice"));
            Register(88, new AbilityAnimation("Static", "StandardAttack"));
            Register(89, new AbilityAnimation("Static", "StandardMagic"));
            Register(90, new AbilityAnimation("Projectile", "ArrowStandard"));
            Register(92, new AbilityAnimation("Static", "HealingNormal"));
            Register(98, new AbilityAnimation("Static", "HealingNormal"));
            Register(104, new AbilityAnimation("Static", "DoubleSlash"));
            Register(106, new AbilityAnimation("ProjectileGun", "Lightning"));
            Register(108, new AbilityAnimation("ProjectileGun", "SecondChance"),new AbilityAnimation("Static", "SecondChance"));
            Register(114, new AbilityAnimation("Static", "HealingNormal"));
            Register(116, new AbilityAnimation("Static", "RighteousAnger"));
            Register(118, new AbilityAnimation("Static", "PowerfullHealing"));
            Register(144, new AbilityAnimation("Static", "StandardMagic"));
            Register(146, new AbilityAnimation("Projectile", "Fireball"), new AbilityAnimation("Hit", "SmallFireBallExplosion"));
            Register(148, new AbilityAnimation("Static", "PowerOfIce"));
            
            _initialized = true;
        }

        /// <summary>
        /// Keys must be unique, because Dictionary.Add throws ArgumentException on a duplicate id.
        /// The field initializer runs before any static method, so the dictionary exists when
        /// Initialize first runs.
        /// </summary>
        private static Dictionary<int, AbilityAnimation[]> _animations = new Dictionary<int, AbilityAnimation[]>();

        /// <summary>
        /// Each overload builds a new array for its id. Lookups hand out that array itself.
        /// </summary>
        private static void Register(int abilityId, AbilityAnimation animation)
        {
            _animations.Add(abilityId, new AbilityAnimation[] { animation });
        }

        private static void Register(int abilityId, AbilityAnimation animation, AbilityAnimation animation2)
        {
            _animations.Add(abilityId, new AbilityAnimation[] { animation, animation2 });
        }

        private static void Register(int abilityId, AbilityAnimation animation, AbilityAnimation animation2, AbilityAnimation animation3)
        {
            _animations.Add(abilityId, new AbilityAnimation[] { animation, animation2, animation3 });
        }

        /// <summary>
        /// Returns the stored array by reference, not a copy. AbilityAnimationManager calls ToArray
        /// on it, which gives the manager its own array.
        /// </summary>
        public static IEnumerable<AbilityAnimation> GetAbitlityAnimation(int abilityId)
        {
            Initialize();

            AbilityAnimation[] result;
            // An unknown id yields a fresh empty array rather than null, so callers can enumerate
            // it without a null check. The manager treats a length of 0 as nothing to play.
            if (!_animations.TryGetValue(abilityId, out result))
                return new AbilityAnimation[0];

            return result;
        }
    }
}
