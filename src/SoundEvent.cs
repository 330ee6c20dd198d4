/// <summary>
/// Sound ids PetsRoomWindow names, each the SoundNames id of the same sound.
/// </summary>
public static class SoundEvent
{
	// feed_pet_01 to feed_pet_03 is a range a random sound is picked from.
	public const int feed_pet_01 = SoundNames.gem_magical_1;
	public const int feed_pet_03 = SoundNames.gem_magical_3;
	public const int button_generic_accept = SoundNames.ui_button_alternate_3;	// UIManager.kSFXGenericButtonClick
	public const int egg_evolve_success_01 = SoundNames.pet_evolve_mono;
}
