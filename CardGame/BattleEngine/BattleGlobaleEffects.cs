/*
 * Battle weather; Battle.Start picks None half the time.
 */
namespace CardGame.BattleEngine
{
	public enum BattleGlobaleEffects
	{
		None = 0,
		FireRain = 1,
		Fog = 2,
		Rain = 3,
		SandStorm = 4,
		Snow = 5
	}
}
