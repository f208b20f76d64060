namespace Metrogue
{
	/// <summary>
	/// How Effect.CreateEffectRect's squares move: Gather closes in, Slash sweeps across, Random
	/// scatters, Rect spreads out.
	/// </summary>
	public enum EffectRectType
	{
		Gather,
		Slash,
		Random,
		Rect,
	}
}
