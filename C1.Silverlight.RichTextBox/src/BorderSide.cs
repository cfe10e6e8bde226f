using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// One side of the border that a table, row group, row or cell puts between grid cells. When
    /// borders collapse, the wider one wins, then the one with a brush; on a tie the one already
    /// there stays (CellGrid visits cells before rows, rows before groups, groups before the table).
    /// </summary>
    internal class BorderSide : IComparable<BorderSide>
    {
        public BorderSide(C1TextElement source, Dock side)
        {
            Source = source;
            Side = side;
            var thickness = source.BorderThickness;
            switch (side)
            {
                case Dock.Left:
                    Width = thickness.Left;
                    break;
                case Dock.Top:
                    Width = thickness.Top;
                    break;
                case Dock.Right:
                    Width = thickness.Right;
                    break;
                default:
                    Width = thickness.Bottom;
                    break;
            }
            Brush = source.BorderBrush;
        }

        public C1TextElement Source { get; private set; }

        public Dock Side { get; private set; }

        public double Width { get; private set; }

        public Brush Brush { get; private set; }

        /// <summary>
        /// True when the border has something to draw.
        /// </summary>
        public bool IsVisible
        {
            get { return Width > 0 && Brush != null; }
        }

        public int CompareTo(BorderSide other)
        {
            if (other == null)
                return 1;
            if (IsVisible != other.IsVisible)
                return IsVisible ? 1 : -1;
            return Width.CompareTo(other.Width);
        }
    }
}
