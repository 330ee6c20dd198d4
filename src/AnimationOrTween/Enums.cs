namespace AnimationOrTween
{
	/// <summary>
	/// Play animation either forward or backwards.
	/// </summary>

	public enum Direction
	{
		/// <summary>
		/// The values act as signs: -1 plays backward, 1 plays forward, and 0 flips direction.
		/// </summary>
		Reverse = -1,
		Toggle = 0,
		Forward = 1,
	}

	/// <summary>
	/// What to do when the tweening has finished?
	/// </summary>

	public enum DisableCondition
	{
		/// <summary>
		/// These values share the Direction signs, so they can be compared directly.
		/// </summary>
		DisableAfterReverse = -1,
		DoNotDisable = 0,
		DisableAfterForward = 1,
	}

	/// <summary>
	/// Play animations on enable?
	/// </summary>

	public enum EnableCondition
	{
		DoNothing = 0,
		EnableThenPlay = 1,
		IgnoreDisabledState = 2,
	}
}
