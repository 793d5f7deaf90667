/// <summary>
/// A player's state: Buffering before entering, In_Game playing, or Spectating.
/// </summary>
public enum GameCondition
{
    Buffering,
    In_Game,
    Spectating
}
