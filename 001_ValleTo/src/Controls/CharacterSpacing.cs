namespace ValleTo.Controls
{
    /// <summary>
    /// Character spacing values bound by the icon labels.
    /// </summary>
    public static class CharacterSpacing
    {
        public static double Regular { get; } = 0;
    }
}
