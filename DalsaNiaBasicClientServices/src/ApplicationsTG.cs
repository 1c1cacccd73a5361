/*
 * Numbers the client applications; ServiceResolver sends this integer as ApplicationId.
 */
namespace DalsaNia.BasicClientServices
{
	public enum ApplicationsTG
	{
		Basic = 0,
		AzedeemCardGame = 1,
		TowerDefence = 2
	}
}
