namespace Resources
{
    /// <summary>
    /// The product keeps its own strings hidden from a reader. None of them is recovered here, so
    /// every member returns empty text.
    /// </summary>
    internal static class StringTable
    {
        internal static string Bf() { return string.Empty; }
        internal static string fX() { return string.Empty; }
        internal static string fs() { return string.Empty; }
        internal static string fS() { return string.Empty; }
        internal static string fx() { return string.Empty; }
        internal static string fY() { return string.Empty; }
    }
}
