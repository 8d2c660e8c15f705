/*
 * The phases of a game, read through GameManagers' gameState.
 */
namespace Assets.Scripts.Game.Core
{
    public enum GameState
    {
        None,
        Run,
        GameOver
    }
}
