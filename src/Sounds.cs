/// <summary>
/// Sound ids BloodGate and BreakableBridge name, each the SoundNames id of the same sound.
/// </summary>
public static class Sounds
{
	public const int GateOpen = SoundNames.blood_gate_open;
	public const int WoodBreak = SoundNames.long_object_breakup_debris;
	public const int ExplodeHole = SoundNames.explosion_with_debris_1;
	public const int StakeHit = SoundNames.metal_wood_impact;
}
