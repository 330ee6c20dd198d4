/// <summary>
/// Sound ids ScrollViewerWindow and SettingsWindow name, each the SoundNames id of the same sound.
/// </summary>
public static class GameSounds
{
	public const int UI_FOLD_TAP1 = SoundNames.ui_click_1;
	public const int UI_TYPE1_ALT = SoundNames.sfx_volume_ping;
}
