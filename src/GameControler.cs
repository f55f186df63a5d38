/// <summary>
/// The player's moves, in the order of the first LogControler.EventType values, which
/// LogControler.Action casts them to.
/// </summary>
public class GameControler
{
    public enum Move { DROP, DOWN, LEFT, RIGHT, CLOCK, COUNTER, FALL }
}
