/// <summary>
/// Match rule set; None until GameManager copies the map's mode.
/// </summary>
public enum GameMode
{
    None,
    Deathmatch,
    Team_Deathmatch,
    Capture_The_Flag
}
