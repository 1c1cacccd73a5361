namespace CardGame.BattleEngine.BattleAbilities.Features
{
	/// <summary>
	/// Melee needs no block between caster and target, Ranged fewer than two, Magic ignores blocks;
	/// Ally is a living unit of the caster's side; Self needs no target.
	/// </summary>
	public enum BattleAbilityTargets
	{
		Melee,
		Ranged,
		Magic,
		Ally,
		Self
	}
}
