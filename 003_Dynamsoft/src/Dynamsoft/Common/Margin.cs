namespace Dynamsoft.Common
{
    /// <summary>A frame: its left, top, right and bottom edges in the source's units.</summary>
    public class Margin
    {
        public Margin(float left, float top, float right, float bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }

        public float Left { get; set; }
        public float Top { get; set; }
        public float Right { get; set; }
        public float Bottom { get; set; }
    }
}
