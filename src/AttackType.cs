namespace Metrogue
{
	/// <summary>
	/// Indexes Monster's colour and name tables: 0 attack, 1-2 breath, 3-8 magic.
	/// </summary>
	public enum AttackType
	{
		Physical,
		BreathFire,
		BreathSnow,
		MagicBegin,
		MagicSleep,
		MagicConfuse,
		MagicIllusion,
		MagicParalyze,
		MagicSeal,
	}
}
