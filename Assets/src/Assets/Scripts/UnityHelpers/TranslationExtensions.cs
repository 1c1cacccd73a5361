/*
 * Lets a translation id be looked up as id.GetText().
 */
namespace Assets.Scripts.UnityHelpers
{
    internal static class TranslationExtensions
    {
        public static string GetText(this string id)
        {
            return TranslationHelper.GetText(id);
        }
    }
}
