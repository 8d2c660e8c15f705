/*
 * The two screens: the menu and the main play view.
 */
namespace Assets.Scripts.Game.Core
{
    public enum ScreenState
    {
        Menu,
        Main
    }
}
