/// <summary>
/// The three sides, with Neutral first and so the default value.
/// </summary>
public enum Team
{
    Neutral,
    Red,
    Blue
}
