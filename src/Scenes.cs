/// <summary>
/// The scenes in build order; scene 0 is the boot scene.
/// </summary>
public enum Scenes
{
	Boot,
	Menu,
	Level
}
