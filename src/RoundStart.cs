/// <summary>
/// When a round begins: its delay after the previous round began, or once every earlier round is completed.
/// </summary>
public enum RoundStart
{
    WaitForPreviousToStart,
    WaitForPreviousToFinish
}
