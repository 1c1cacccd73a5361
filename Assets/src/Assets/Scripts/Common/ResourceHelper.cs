/*
 * Maps game values such as rarities, weather effects, card templates, classes, races and ability
 * ids to assets in Unity's Resources folders, and to a few localized labels fetched through
 * TranslationHelper. Every path-based lookup goes through ReadResource, which picks a Resources
 * call by the requested type. The sprite getters then wrap the loaded texture in a full-size
 * sprite. Enum switches fall back to a fixed asset or text for unlisted values, and card and
 * consumable-card textures fall back to the not-found card image.
 */
using CardGame.BattleEngine;
using CardGame.SharedClientServer;
using UnityEngine;
using Assets.Scripts.UnityHelpers;
using System;

namespace Assets.Scripts.Common
{
    internal static class ResourceHelper
    {
        /// <summary>
        /// Fallback asset path used when a card or consumable ability card has no texture under its
        /// own id.
        /// </summary>
        private static string NotFoundCardPath = "Cards/NotFound";

        /// <summary>
        /// Unlisted rarity values fall through to the standard rarity sprite, giving the same
        /// result as Rarities.Standard.
        /// </summary>
        public static Sprite GetCardRaritySprite(Rarities cardRarity)
        {
            switch (cardRarity)
            {
                case Rarities.Standard:
                    return Resources.Load<Sprite>("Materials/RarityMaterials/tStandardRarity");
                case Rarities.Unusual:
                    return Resources.Load<Sprite>("Materials/RarityMaterials/tUnusualRarity");
                case Rarities.Charmed:
                    return Resources.Load<Sprite>("Materials/RarityMaterials/tCharmedRarity");
                case Rarities.Rare:
                    return Resources.Load<Sprite>("Materials/RarityMaterials/tRareRarity");
                case Rarities.Mythical:
                    return Resources.Load<Sprite>("Materials/RarityMaterials/tMythicalRarity");
                case Rarities.VeryRare:
                    return Resources.Load<Sprite>("Materials/RarityMaterials/tVeryRareRarity");

                default:
                    return Resources.Load<Sprite>("Materials/RarityMaterials/tStandardRarity");
            }
        }

        /// <summary>
        /// Picks an icon from the ability icon folder for each weather effect; any unlisted effect
        /// gets the same icon as FireRain.
        /// </summary>
        public static Sprite GetWeatherIcon(BattleGlobaleEffects globalEffect)
        {
            switch (globalEffect)
            {
                case BattleGlobaleEffects.FireRain:
                    return Resources.Load<Sprite>("AbilityIcons/254");
                case BattleGlobaleEffects.Fog:
                    return Resources.Load<Sprite>("AbilityIcons/255");
                case BattleGlobaleEffects.Rain:
                    return Resources.Load<Sprite>("AbilityIcons/253");
                case BattleGlobaleEffects.SandStorm:
                    return Resources.Load<Sprite>("AbilityIcons/251");
                case BattleGlobaleEffects.Snow:
                    return Resources.Load<Sprite>("AbilityIcons/252");

                default:
                    return Resources.Load<Sprite>("AbilityIcons/254");
            }
        }

        /// <summary>
        /// Returns the localized weather name; unlisted effects get the FireRain text, matching the
        /// icon fallback in GetWeatherIcon.
        /// </summary>
        public static string GetWeatherEffectText(BattleGlobaleEffects globalEffect)
        {
            switch (globalEffect)
            {
                case BattleGlobaleEffects.FireRain:
                    return TranslationHelper.GetText("Weather.FireRain");
                case BattleGlobaleEffects.Fog:
                    return TranslationHelper.GetText("Weather.Fog");
                case BattleGlobaleEffects.Rain:
                    return TranslationHelper.GetText("Weather.Rain");
                case BattleGlobaleEffects.SandStorm:
                    return TranslationHelper.GetText("Weather.SandStorm");
                case BattleGlobaleEffects.Snow:
                    return TranslationHelper.GetText("Weather.Snow");

                default:
                    return TranslationHelper.GetText("Weather.FireRain");
            }
        }

        /// <summary>
        /// Uses the same rarity mapping as GetCardRaritySprite but loads the battle material from a
        /// separate folder, again defaulting to the standard one.
        /// </summary>
        public static Material GetCardRarityMaterial(Rarities cardRarity)
        {
            switch (cardRarity)
            {
                case Rarities.Standard:
                    return Resources.Load<Material>("Materials/BattleRarity/mStandardRarity");
                case Rarities.Unusual:
                    return Resources.Load<Material>("Materials/BattleRarity/mUnusualRarity");
                case Rarities.Charmed:
                    return Resources.Load<Material>("Materials/BattleRarity/mCharmedRarity");
                case Rarities.Rare:
                    return Resources.Load<Material>("Materials/BattleRarity/mRareRarity");
                case Rarities.Mythical:
                    return Resources.Load<Material>("Materials/BattleRarity/mMythicalRarity");
                case Rarities.VeryRare:
                    return Resources.Load<Material>("Materials/BattleRarity/mVeryRareRarity");

                default:
                    return Resources.Load<Material>("Materials/BattleRarity/mStandardRarity");
            }
        }

        /// <summary>
        /// Standard rarity is labelled with the "Rarity.Common" translation key, and unlisted
        /// values use that key too.
        /// </summary>
        public static string GetRarityText(Rarities cardRarity)
        {
            switch (cardRarity)
            {
                case Rarities.Standard:
                    return TranslationHelper.GetText("Rarity.Common");
                case Rarities.Unusual:
                    return TranslationHelper.GetText("Rarity.Unusual");
                case Rarities.Charmed:
                    return TranslationHelper.GetText("Rarity.Charmed");
                case Rarities.Rare:
                    return TranslationHelper.GetText("Rarity.Rare");
                case Rarities.Mythical:
                    return TranslationHelper.GetText("Rarity.Mythical");
                case Rarities.VeryRare:
                    return TranslationHelper.GetText("Rarity.VeryRare");

                default:
                    return TranslationHelper.GetText("Rarity.Common");
            }
        }

        public static Texture2D GetCardTexture(CardTemplate cardType)
        {
            // Builds the path from the template's Id, so a template with Id 17 loads "Cards/17".
            var texture = ReadResource<Texture2D>("Cards/" + cardType.Id);

            // A missing card image is replaced by the not-found card texture instead of returning
            // null.
            if (texture == null)
                return ReadResource<Texture2D>(NotFoundCardPath);

            return texture;
        }

        public static Sprite GetCardSprite(CardTemplate cardType)
        {
            var texture = GetCardTexture(cardType);

            // The rect spans the whole texture, and the pivot (0,0) puts the sprite's origin at
            // its bottom-left corner; the other sprite getters build their sprites the same way.
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        }

        /// <summary>
        /// No fallback is applied here; the result is whatever ReadResource returns for the path.
        /// </summary>
        public static Texture2D GetAbilityTexture(int abilityId)
        {
            return ReadResource<Texture2D>("AbilityIcons/" + abilityId);
        }

        public static Sprite GetAbilitySprite(int abilityId)
        {
            var texture = GetAbilityTexture(abilityId);

            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        }

        /// <summary>
        /// Repeats GetConsumableAbilityCardTexture's lookup and not-found fallback, then wraps the
        /// texture in a sprite.
        /// </summary>
        public static Sprite GetConsumableAbilityCardSprite(int abilityId)
        {
            var texture = ReadResource<Texture2D>("AbilityCards/" + abilityId);

            if (texture == null)
                texture = ReadResource<Texture2D>(NotFoundCardPath);

            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        }

        public static Texture2D GetConsumableAbilityCardTexture(int abilityId)
        {
            var texture = ReadResource<Texture2D>("AbilityCards/" + abilityId);

            if (texture == null)
                texture = ReadResource<Texture2D>(NotFoundCardPath);

            return texture;
        }

        /// <summary>
        /// Loads a sprite from any Resources path; callers must handle a null result.
        /// </summary>
        public static Sprite GetSprite(string path)
        {
            var texture = ReadResource<Texture2D>(path);

            if (texture == null)
                return null; //No default sprite for this path

            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        }

        public static Texture2D GetTexture(string path)
        {
            return ReadResource<Texture2D>(path);
        }

        public static Material GetMaterial(string path)
        {
            return ReadResource<Material>(path);
        }

        /// <summary>
        /// Audio paths are relative to the "Music" folder, so GetAudio("x") loads "Music/x".
        /// </summary>
        public static AudioClip GetAudio(string path)
        {
            return ReadResource<AudioClip>("Music/" + path);
        }

        /// <summary>
        /// Concatenating an enum into a string uses the member's name, so class icons are looked up
        /// by enum name under "ClassIcons". The race getters do the same under "RaceIcons".
        /// </summary>
        public static Sprite GetClassSprite(CardClasses cardClass)
        {
            var texture = ReadTexture("ClassIcons/" + cardClass);
            return ConvertTextureToSprite(texture);
        }

        public static Texture2D GetClassTexture(CardClasses cardClass)
        {
            return ReadTexture("ClassIcons/" + cardClass);
        }

        public static Texture2D GetRaceTexture(Races race)
        {
            return ReadTexture("RaceIcons/" + race);
        }

        public static Sprite GetRaceSprite(Races race)
        {
            var texture = ReadTexture("RaceIcons/" + race);
            return ConvertTextureToSprite(texture);
        }

        public static GameObject GetAbilityAnimation(string abilityId)
        {
            return ReadResource<GameObject>("AbilityAnimations/" + abilityId);
        }


        private static Sprite ConvertTextureToSprite(Texture2D texture)
        {
            return Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0, 0));
        }

        private static Texture2D ReadTexture(string name)
        {
            return ReadResource<Texture2D>(name);
        }

        /// <summary>
        /// Branches on T. A string T returns a text asset's contents, an array T loads every asset
        /// of the element type at the path, and any other T loads a single asset of that type.
        /// </summary>
        public static T ReadResource<T>(string name)
        {
            if (typeof(T) == typeof(string))
            {
                // Loads without a type filter; when nothing is found, the method returns
                // default(T), which is null for string.
                var res1 = Resources.Load(name);
                if (res1 == null)
                {
                    return default(T);
                }
                return (T)(object)(res1 as TextAsset).text;
            }
            else if (typeof(T).IsArray)
            {
                // LoadAll returns a UnityEngine.Object array, and that cannot be cast to a more
                // specific array such as Sprite[]. The elements are therefore copied into a new
                // array whose element type matches T.
                object res = Resources.LoadAll(name, typeof(T).GetElementType());
                Array resArr;
                // A null result becomes an empty typed array, so callers get a zero-length array
                // instead of null.
                if (res == null)
                {
                    resArr = Array.CreateInstance(typeof(T).GetElementType(), 0);
                }
                else if (res.GetType().IsArray)
                {
                    Array res_ary = (Array)res;
                    resArr = Array.CreateInstance(typeof(T).GetElementType(), res_ary.Length);
                    for (int i = 0; i < resArr.Length; i++)
                    {
                        resArr.SetValue(res_ary.GetValue(i), i);
                    }
                }
                else
                {
                    // A non-array result is wrapped as the only element of a one-length array.
                    resArr = Array.CreateInstance(typeof(T).GetElementType(), 1);
                    resArr.SetValue(res, 0);
                }
                return (T)(object)resArr;
            }
            else
            {
                // The typed Load returns null when nothing of type T exists at the path, and the
                // cast passes that null through for reference types.
                return (T)(object)Resources.Load(name, typeof(T));
            }
        }
    }
}
