namespace TypingFireworks
{
    public enum AutostartMark
    {
        None = 0,
        Pending = 1,
        Done = 2
    }
}
