/// <summary>
/// Sound ids MessageWindow names, each the SoundNames id of the same sound.
/// </summary>
public static class SFXNames
{
	public const int GUI_MessageWindow = SoundNames.ui_new_goal;
}
