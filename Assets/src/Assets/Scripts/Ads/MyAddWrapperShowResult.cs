/*
 * Two outcomes of showing an ad: rewardable completion, or anything else.
 */
namespace Assets.Scripts.Ads
{
    public enum MyAddWrapperShowResult
    {
        Other,
        RewardableCompleted
    }
}
