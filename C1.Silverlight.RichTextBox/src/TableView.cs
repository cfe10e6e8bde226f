/*
 * Lays out a table by building a cell grid from the table element, listing each cell once with its
 * top-left grid position and spans, and computing the gaps at every grid line. Column widths come
 * from the cells' minimum and preferred widths and the table's columns, and are then fitted to the
 * available width. Row heights come from the cells laid out at those widths. Layout keeps the
 * column and row positions, sizes, gaps and row elements, and Draw uses them to paint column and
 * row backgrounds and collapsed borders before the cell views draw themselves. The _layingOut flag
 * keeps the size changes Layout causes in cell views from starting another layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using C1.Silverlight.RichTextBox.Documents;

namespace C1.Silverlight.RichTextBox
{
    /// <summary>
    /// Lays a table out through a CellGrid: column widths from the table's columns and the cells'
    /// minimum and preferred widths, row heights from the cells, with border spacing between the
    /// cells or, when borders collapse, the widest border of each grid line. Each row is a line
    /// holding the cells that start in it.
    /// </summary>
    internal class TableView : TextElementView
    {
        /// <summary>
        /// A cell with the top-left grid row and column it starts at and the number of rows and
        /// columns it covers.
        /// </summary>
        private class CellInfo
        {
            public C1TableCell Cell;
            public TextElementView View;
            public int Row, Column, RowSpan, ColumnSpan;
        }

        private List<Line> _lines = new List<Line>();
        private bool _layingOut;
        private CellGrid _grid;
        /// <summary>
        /// Gap arrays hold one entry more than there are columns or rows: the gap before each one
        /// plus the trailing edge. The one-entry initial arrays match an empty grid.
        /// </summary>
        private float[] _columnX = new float[0], _columnWidth = new float[0], _columnGap = new float[1];
        private float[] _rowY = new float[0], _rowHeight = new float[0], _rowGap = new float[1];
        // The element holding the cells that start in each grid row.
        private C1TextElement[] _rows = new C1TextElement[0];

        public TableView(ViewManager viewManager, C1TextElement element)
            : base(viewManager, element)
        {
            AvailableSizeChanged += s => Layout();
            // The final size is always the desired size, whatever the container offers.
            ContainerSizeChanged += s => FinalSize = DesiredSize;
            var table = element as C1Table;
            if (table != null)
            {
                // A change to the table's columns relays out and redraws.
                EventHandler columnsChanged = (s, e) => { Layout(); ViewManager.Redraw(); };
                ViewManager.AttachEvent(Element,
                    () => { table.ColumnsChanged += columnsChanged; },
                    () => { table.ColumnsChanged -= columnsChanged; });
            }
            ViewManager.AttachEvent(Element,
                () => { Element.TextChanged += OnTextChanged; },
                () => { Element.TextChanged -= OnTextChanged; });
        }

        public override List<Line> Lines
        {
            get { return _lines; }
        }

        public override float MinimumWidth
        {
            get
            {
                float[] min, pref;
                MeasureColumns(out min, out pref);
                // MeasureColumns has just rebuilt _columnGap, so the gaps match the widths. For
                // example, mins 40 and 60 with gaps 2, 2, 2 give 106.
                return min.Sum() + _columnGap.Sum();
            }
        }

        public override float PreferredWidth
        {
            get
            {
                float[] min, pref;
                MeasureColumns(out min, out pref);
                return pref.Sum() + _columnGap.Sum();
            }
        }

        /// <summary>
        /// Column widths asked for by the view holding the table; the cells' size changes this
        /// causes are not laid out here.
        /// </summary>
        private void MeasureColumns(out float[] min, out float[] pref)
        {
            // The previous flag is restored, not cleared, so a call made during Layout leaves
            // Layout's flag set.
            bool layingOut = _layingOut;
            _layingOut = true;
            try
            {
                ColumnWidths(GetCells(), out min, out pref);
            }
            finally
            {
                _layingOut = layingOut;
            }
        }

        private bool Collapse
        {
            get { return Element.GetValue<bool>(C1Table.BorderCollapseProperty); }
        }

        /// <summary>
        /// Builds the grid and the gaps between its columns and rows, and lists each cell once
        /// with the grid area it covers.
        /// </summary>
        private List<CellInfo> GetCells()
        {
            // The grid is rebuilt on each call and kept for ColumnWidths and Draw.
            _grid = new CellGrid(Element);
            int rows = _grid.RowCount, columns = _grid.ColumnCount;
            var cells = new List<CellInfo>();
            for (int r = 0; r < rows; r++)
                for (int c = 0; c < columns; c++)
                {
                    var cell = _grid[r, c];
                    // A cell is listed only at its top-left slot, so cells equal to their upper or
                    // left neighbour are skipped, as are empty slots.
                    if (cell == null || r > 0 && _grid[r - 1, c] == cell || c > 0 && _grid[r, c - 1] == cell)
                        continue;
                    var info = new CellInfo { Cell = cell, View = ViewManager.GetView(cell), Row = r, Column = c, RowSpan = 1, ColumnSpan = 1 };
                    // Spans are counted by equality downward and rightward. For example, a cell
                    // filling rows 1 and 2 across columns 0 to 2 gives Row 1, Column 0, RowSpan 2,
                    // ColumnSpan 3.
                    while (r + info.RowSpan < rows && _grid[r + info.RowSpan, c] == cell)
                        info.RowSpan++;
                    while (c + info.ColumnSpan < columns && _grid[r, c + info.ColumnSpan] == cell)
                        info.ColumnSpan++;
                    cells.Add(info);
                }

            var collapse = Collapse;
            // Collapsed borders have no spacing; their gaps come only from border widths.
            var spacing = collapse ? new Size() : Element.GetValue<Size>(C1Table.BorderSpacingProperty);
            _columnGap = new float[columns + 1];
            _rowGap = new float[rows + 1];
            for (int c = 0; c <= columns; c++)
            {
                _columnGap[c] = (float)spacing.Width;
                // When borders collapse, each vertical grid line's gap is the widest visible
                // border on it over all rows; column -1 and column count address the outer edges.
                // For example, borders 1, 3 and 2 give 3.
                for (int r = 0; collapse && r < rows; r++)
                    _columnGap[c] = Math.Max(_columnGap[c], BorderWidth(_grid.GetBorder(r, c - 1, r, c)));
            }
            for (int r = 0; r <= rows; r++)
            {
                _rowGap[r] = (float)spacing.Height;
                for (int c = 0; collapse && c < columns; c++)
                    _rowGap[r] = Math.Max(_rowGap[r], BorderWidth(_grid.GetBorder(r - 1, c, r, c)));
            }

            // Collapsed borders are drawn by the table, so the boxes of the table and its cells
            // draw none of their own.
            foreach (var info in cells)
                SetBorderOverride(info.View, collapse);
            return cells;
        }

        private static float BorderWidth(BorderSide border)
        {
            // A missing or invisible border takes no room.
            return border != null && border.IsVisible ? (float)border.Width : 0;
        }

        private static void SetBorderOverride(TextElementView view, bool collapse)
        {
            if (view == null)
                return;
            // Clearing the override lets the cell's own border thickness apply again.
            if (collapse)
                view.SetValue(C1TextElement.BorderThicknessProperty, new Thickness());
            else
                view.ClearValue(C1TextElement.BorderThicknessProperty);
        }

        /// <summary>
        /// The least and preferred width of each column: from the cells of one column, then the
        /// spanning cells spread over the columns they cover, then the table's own column widths.
        /// </summary>
        private void ColumnWidths(List<CellInfo> cells, out float[] min, out float[] pref)
        {
            int columns = _grid.ColumnCount;
            min = new float[columns];
            pref = new float[columns];
            foreach (var info in cells.Where(i => i.ColumnSpan == 1))
            {
                // Single-column cells set each column's widths as the largest over its cells.
                min[info.Column] = Math.Max(min[info.Column], info.View.MinimumWidth);
                pref[info.Column] = Math.Max(pref[info.Column], info.View.PreferredWidth);
            }
            // Spanning cells go in order of span, so wider spans see what narrower ones have
            // already added.
            foreach (var info in cells.Where(i => i.ColumnSpan > 1).OrderBy(i => i.ColumnSpan))
            {
                Spread(min, info, info.View.MinimumWidth);
                Spread(pref, info, info.View.PreferredWidth);
            }

            var table = Element as C1Table;
            for (int c = 0; c < columns; c++)
            {
                // Columns beyond the table's column list count as Auto.
                var length = table != null && c < table.Columns.Count ? table.Columns[c].Width : C1TableLength.Auto;
                if (length.UnitType == C1TableUnitType.Pixel)
                    min[c] = pref[c] = Math.Max(min[c], (float)length.Value);
                else if (length.UnitType == C1TableUnitType.Percent && !float.IsInfinity(AvailableSize.Width))
                    pref[c] = (float)(length.Value / 100 * (AvailableSize.Width - _columnGap.Sum()));
                pref[c] = Math.Max(pref[c], min[c]);
            }
        }

        private void Spread(float[] widths, CellInfo info, float width)
        {
            // covered includes the gaps between the spanned columns, and any shortfall is split
            // evenly. For example, columns 30 and 40 with an inner gap of 4 cover 74, so a cell
            // needing 100 adds 13 to each.
            float covered = 0;
            for (int c = info.Column; c < info.Column + info.ColumnSpan; c++)
                covered += widths[c] + (c > info.Column ? _columnGap[c] : 0);
            if (width > covered)
                for (int c = info.Column; c < info.Column + info.ColumnSpan; c++)
                    widths[c] += (width - covered) / info.ColumnSpan;
        }

        private void Layout()
        {
            if (_layingOut)
                return;
            _layingOut = true;
            try
            {
                // The view the manager returns for the table element gets the same border override
                // as the cells.
                SetBorderOverride(ViewManager.GetView(Element), Collapse);
                var cells = GetCells();
                int rows = _grid.RowCount, columns = _grid.ColumnCount;

                // Columns get their preferred widths when these fit, their least widths when even
                // those do not, and in between the room left shared out by what each could use.
                float[] min, pref;
                ColumnWidths(cells, out min, out pref);
                // For example, with room 490, prefs 300 and 300 and mins 100 and 150, the columns
                // get 100 + 200*240/350 ≈ 237.1 and 150 + 150*240/350 ≈ 252.9, which sum to 490.
                // An unbounded room gives the preferred widths.
                float room = AvailableSize.Width - _columnGap.Sum();
                float sumMin = min.Sum(), sumPref = pref.Sum();
                _columnWidth = new float[columns];
                for (int c = 0; c < columns; c++)
                {
                    if (float.IsInfinity(room) || sumPref <= room)
                        _columnWidth[c] = pref[c];
                    else if (sumMin >= room)
                        _columnWidth[c] = min[c];
                    else
                        _columnWidth[c] = min[c] + (pref[c] - min[c]) * (room - sumMin) / (sumPref - sumMin);
                }
                _columnX = Positions(_columnWidth, _columnGap);

                _rowHeight = new float[rows];
                foreach (var info in cells)
                {
                    // A cell's width covers its columns and the gaps between them, with unbounded
                    // height; the size changes this raises are ignored while _layingOut is set.
                    info.View.AvailableSize = new Sizef(Span(_columnX, _columnWidth, info.Column, info.ColumnSpan), float.PositiveInfinity);
                    // Only cells covering one row set row heights at this point.
                    if (info.RowSpan == 1)
                        _rowHeight[info.Row] = Math.Max(_rowHeight[info.Row], info.View.DesiredSize.Height);
                }
                // A cell spanning rows that is taller than they are makes its last row taller.
                foreach (var info in cells.Where(i => i.RowSpan > 1).OrderBy(i => i.RowSpan))
                {
                    // Positions are recomputed for each spanning cell, since an earlier one may
                    // have grown a row.
                    _rowY = Positions(_rowHeight, _rowGap);
                    float covered = Span(_rowY, _rowHeight, info.Row, info.RowSpan);
                    if (info.View.DesiredSize.Height > covered)
                        _rowHeight[info.Row + info.RowSpan - 1] += info.View.DesiredSize.Height - covered;
                }
                _rowY = Positions(_rowHeight, _rowGap);

                // The first gap is already inside _columnX[0], so only the trailing gap is added.
                float width = columns > 0 ? _columnX[columns - 1] + _columnWidth[columns - 1] + _columnGap[columns] : 0;
                float height = rows > 0 ? _rowY[rows - 1] + _rowHeight[rows - 1] + _rowGap[rows] : 0;

                var lines = new List<Line>();
                _rows = new C1TextElement[rows];
                for (int r = 0; r < rows; r++)
                {
                    // A row where no cell starts gets no line, and its _rows entry stays null.
                    var rowCells = cells.Where(i => i.Row == r).OrderBy(i => i.Column).ToList();
                    if (rowCells.Count == 0)
                        continue;
                    // The first cell's parent stands for the row, and Draw paints its background
                    // when that parent is a C1TableRow.
                    _rows[r] = rowCells[0].Cell.Parent;
                    var line = new Line(this) { RelativeTop = _rowY[r], RelativeLeft = _columnX[rowCells[0].Column] };
                    for (int k = 0; k < rowCells.Count; k++)
                    {
                        var info = rowCells[k];
                        var size = new Sizef(Span(_columnX, _columnWidth, info.Column, info.ColumnSpan), Span(_rowY, _rowHeight, r, info.RowSpan));
                        // The fragment is one row high, while the cell view's container size
                        // covers all the rows it spans.
                        var fragment = new LineFragment(info.View, size.Width, _rowHeight[r]);
                        // Each fragment reaches the next cell, the last one the table's right edge,
                        // so the row is as wide as the table and alignment never moves it.
                        fragment.TotalWidth = (k + 1 < rowCells.Count ? _columnX[rowCells[k + 1].Column] : width) - _columnX[info.Column];
                        if (k + 1 == rowCells.Count)
                            fragment.Width = fragment.TotalWidth;
                        line.Add(fragment);
                        info.View.ContainerSize = size;
                    }
                    if (lines.Count > 0)
                        lines[lines.Count - 1].Next = line;
                    lines.Add(line);
                }
                _lines = lines;
                ViewManager.IncrementLayoutGeneration();
                DesiredSize = new Sizef(width, height);
                FinalSize = DesiredSize;
            }
            finally
            {
                _layingOut = false;
            }
        }

        /// <summary>
        /// Each position is after the gap before it. For example, sizes 30 and 40 with gaps 2, 2, 2
        /// give 2 and 34.
        /// </summary>
        private static float[] Positions(float[] sizes, float[] gaps)
        {
            var positions = new float[sizes.Length];
            float x = 0;
            for (int i = 0; i < sizes.Length; i++)
            {
                x += gaps[i];
                positions[i] = x;
                x += sizes[i];
            }
            return positions;
        }

        /// <summary>
        /// The extent from the first item's start to the last item's end, inner gaps included. With
        /// the positions above, Span(0, 2) is 34 + 40 - 2 = 72.
        /// </summary>
        private static float Span(float[] positions, float[] sizes, int start, int count)
        {
            int last = start + count - 1;
            return positions[last] + sizes[last] - positions[start];
        }

        private void OnTextChanged(object sender, C1TextChangedEventArgs e)
        {
            var source = sender as C1TextElement;
            // Uses the same ownership rule as FlowView, but every own change relays out, style
            // changes included.
            if (source != null && FlowView.IsOwnChange(this, source))
            {
                Layout();
                OnTextChangedHandled();
            }
        }

        public override void ChildSizeChanged(C1TextElement child)
        {
            // Any size change of a cell outside a layout relays out the whole table.
            if (!_layingOut)
                Layout();
        }

        public override void Draw(DrawContext context)
        {
            var table = Element as C1Table;
            var canvas = new Canvas();
            // One canvas below the background layer, placed at the view's origin, holds all the
            // table's own painting.
            Canvas.SetZIndex(canvas, ViewManager.BackgroundLayer - 1);
            Canvas.SetLeft(canvas, Origin.X);
            Canvas.SetTop(canvas, Origin.Y);
            int rows = _rowY.Length, columns = _columnX.Length;
            // The height runs from the top of the first row to the bottom of the last, without the
            // trailing gap.
            float height = rows > 0 ? _rowY[rows - 1] + _rowHeight[rows - 1] : 0;

            for (int c = 0; table != null && c < columns && c < table.Columns.Count && rows > 0; c++)
                if (table.Columns[c].Background != null)
                    AddRectangle(canvas, _columnX[c], _rowY[0], _columnWidth[c], height - _rowY[0], table.Columns[c].Background);

            // Row backgrounds go over the column backgrounds, across the table's columns.
            for (int r = 0; r < rows; r++)
                if (_rows[r] is C1TableRow && _rows[r].Background != null)
                    AddRectangle(canvas, _columnX[0], _rowY[r], _columnX[columns - 1] + _columnWidth[columns - 1] - _columnX[0], _rowHeight[r], _rows[r].Background);

            if (_grid != null && Collapse)
            {
                // Vertical borders run down each row, horizontal ones along each column, each
                // centred in its gap and reaching over the gaps at its ends.
                for (int r = 0; r < rows; r++)
                    for (int c = 0; c <= columns; c++)
                    {
                        var border = _grid.GetBorder(r, c - 1, r, c);
                        if (border != null && border.IsVisible)
                        {
                            // x is the left edge of the gap before column c, and for the right
                            // edge it is the gap after the last column. The border is centred in
                            // the gap; for example, gap 3 and border 1 give an offset of 1. It
                            // extends over the row gaps above and below.
                            float x = (c < columns ? _columnX[c] : _columnX[c - 1] + _columnWidth[c - 1] + _columnGap[c]) - _columnGap[c];
                            AddRectangle(canvas, x + (_columnGap[c] - border.Width) / 2, _rowY[r] - _rowGap[r],
                                border.Width, _rowHeight[r] + _rowGap[r] + _rowGap[r + 1], border.Brush);
                        }
                    }
                for (int r = 0; r <= rows; r++)
                    for (int c = 0; c < columns; c++)
                    {
                        var border = _grid.GetBorder(r - 1, c, r, c);
                        if (border != null && border.IsVisible)
                        {
                            // The same as the vertical case, along rows: centred in the row gap
                            // and extending over the column gaps at both ends.
                            float y = (r < rows ? _rowY[r] : _rowY[r - 1] + _rowHeight[r - 1] + _rowGap[r]) - _rowGap[r];
                            AddRectangle(canvas, _columnX[c] - _columnGap[c], y + (_rowGap[r] - border.Width) / 2,
                                _columnWidth[c] + _columnGap[c] + _columnGap[c + 1], border.Width, border.Brush);
                        }
                    }
            }
            // The canvas is handed over only when something was painted on it.
            if (canvas.Children.Count > 0)
                ViewManager.Draw(new Line(this), canvas);

            // Cell views draw after the table's own canvas is handed over.
            foreach (var line in Lines)
                foreach (var fragment in line.Fragments)
                    fragment.ChildView.Draw(context.Skip(line.Start));
        }

        private static void AddRectangle(Canvas canvas, double left, double top, double width, double height, Brush brush)
        {
            // Negative sizes are clamped to 0; unlike in FlowView, no z-index is set, so
            // rectangles stack in the order they were added.
            var rect = new Border { Background = brush, Width = Math.Max(0, width), Height = Math.Max(0, height) };
            Canvas.SetLeft(rect, left);
            Canvas.SetTop(rect, top);
            canvas.Children.Add(rect);
        }
    }
}
