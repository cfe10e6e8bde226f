using System;
using System.Windows;
using System.Collections.Generic;
using C1.Silverlight.RichTextBox.Documents;
using System.Collections;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Browser;
#if WPF
using System.Printing;
using System.Windows.Threading;
using System.Windows.Media.Effects;

using Path = System.Windows.Shapes.Path;
#endif
#if WPF
namespace C1.WPF.RichTextBox
#else
namespace C1.Silverlight.RichTextBox
#endif
{
	internal class CellGrid
	{
		// We're trying to turn a table into a grid of cells.  Each cell is placed at specified coordinates in the grid.
		// In addition to this, we also need to solve the border collapsing problem, so we calculate the borders as well.
		//
		// The row span in the grid represents where the cell is.
		// The odd rows contain all the cells themlsves, and the column span does the same.
		// The even rows contain all horizontal borders, and the coumn span works the same as the borders.
		//
		// From this we can extract which grid cell is at a specified location:
		//   grid[row * 2 + 1][col * 2 + 1]
		//
		// We can also extract a specified border of a cell:
		//   grid[row * 2][col * 2 + 1]    <- top
		//   grid[row * 2 + 1][col * 2 + 2]
		//   grid[row * 2 + 2][col * 2 + 1]
		//   grid[row * 2 + 1][col * 2]
		//
		// Of course all of this requires deducing the column spanning from rows + columns with (Count - 1) / 2.
		//
		// We also ignore all unsupported elements in the tables.

		List<List<object>> _grid = new List<List<object>>();
		List<C1TextElement> _ignoredElements = new List<C1TextElement>();
		List<C1TableCell> _colSpanCells = new List<C1TableCell>();

		public CellGrid(C1TextElement el)
		{
			int row = 0, col;

			foreach (var rowGroup in GroupSequences<C1TableRowGroup>(el.Children))
			{
				if (!rowGroup.Key.IsCollapsed)
				{
					var rowStart = row;

					foreach (var rowSubGroup in GroupSequences<C1TableRow>(rowGroup.Value))
					{
						if (!rowSubGroup.Key.IsCollapsed)
						{
							col = 0;

							foreach (var cell in rowSubGroup.Value)
							{
								if (cell is C1TableCell && !cell.IsCollapsed)
								{
									var tableCell = cell as C1TableCell;

									while (this[row, col] != null) col++;

									int colSpan;
									for (colSpan = 0; colSpan < tableCell.ColumnSpan && this[row, col + colSpan] == null; colSpan++)
									{
										for (int t = 0; t < tableCell.RowSpan; t++)
											this[row + t, col + colSpan] = tableCell;
									}

									if (colSpan > 1)
										_colSpanCells.Add(tableCell);

									CollapseBorders(row, col, tableCell.RowSpan, colSpan, cell);

									col += colSpan;
								}
								else
								{
									_ignoredElements.Add(cell);
								}
							}

							CollapseBorders(row, 0, 1, col, rowSubGroup.Key);

							row++;
						}
						else
						{
							_ignoredElements.Add(rowSubGroup.Key);
						}
					}

					var groupColSpan = 0;
					for (int i = rowStart; i < row && i * 2 + 1 < _grid.Count; i++)
						groupColSpan = Math.Max((_grid[i * 2 + 1].Count - 1) / 2, groupColSpan);

					CollapseBorders(rowStart, 0, row - rowStart, groupColSpan, rowGroup.Key);
				}
				else
				{
					_ignoredElements.Add(rowGroup.Key);
				}
			}

			RowCount = (_grid.Count - 1) / 2;
			ColumnCount = _grid.Any() ? ((_grid.Max(r => r.Count) - 1) / 2) : 0;

			CollapseBorders(0, 0, RowCount, ColumnCount, el);

			_colSpanCells = _colSpanCells.OrderBy(c => c.ColumnSpan).ToList();
		}

		/// <summary>
		/// Cells that take up more than one column
		/// </summary>
		public IEnumerable<C1TableCell> ColSpanCells
		{
			get { return _colSpanCells; }
		}

		public IEnumerable<C1TextElement> IgnoredElements
		{
			get { return _ignoredElements; }
		}

		public int RowCount
		{
			get;
			private set;
		}

		public int ColumnCount
		{
			get;
			private set;
		}

		public C1TableCell this[int row, int col]
		{
			get
			{
				FixCellCoord(row, col, out row, out col);
				return RawGet(row, col) as C1TableCell;
			}
			private set
			{
				FixCellCoord(row, col, out row, out col);
				RawSet(row, col, value);
			}
		}

		/// <summary>
		/// Get the border between the two cells.  Normally, the second row/col is 1 more than the first,
		/// in all other cases, the cells must be next to each other.
		/// If the borders of the cells are collapsed, null is returned.
		/// </summary>
		public BorderSide GetBorder(int row1, int col1, int row2, int col2)
		{
			var cell = this[row1, col1];
			// If the two cells are actually the same cell, return null
			if (cell != null && cell == this[row2, col2])
				return null;

			int newRow, newCol;
			FixBorderCoord(row1, col1, row2, col2, out newRow, out newCol);
			return RawGet(newRow, newCol) as BorderSide;
		}

		/// <summary>
		/// Collapse the borders of a single cell
		/// </summary>
		void CollapseBorders(int rowStart, int colStart, int rowSpan, int colSpan, C1TextElement source)
		{
			for (int row = rowStart; row < rowStart + rowSpan; row++)
			{
				// Left vertical border
				CollapseBorder(row, colStart, row,       colStart - 1, new BorderSide(source, Dock.Left));
				// Right vertical border
				CollapseBorder(row, colStart + colSpan - 1, row, colStart + colSpan, new BorderSide(source, Dock.Right));
			}

			for (int col = colStart; col < colStart + colSpan; col++)
			{
				// Top horizontal border
				CollapseBorder(rowStart, col, rowStart - 1, col, new BorderSide(source, Dock.Top));
				// Bottom horizontal border
				CollapseBorder(rowStart + rowSpan - 1, col, rowStart + rowSpan, col, new BorderSide(source, Dock.Bottom));
			}
		}

		void CollapseBorder(int row1, int col1, int row2, int col2, BorderSide border)
		{
			int row, col;
			FixBorderCoord(row1, col1, row2, col2, out row, out col);

			var existing = RawGet(row, col) as BorderSide;
			if (existing == null || border.CompareTo(existing) > 0)
				RawSet(row, col, border);
		}

		void RawSet(int row, int col, object value)
		{
			while (_grid.Count <= row)
				_grid.Add(new List<object>());

			var list = _grid[row];
			while (list.Count <= col)
				list.Add(null);

			list[col] = value;
		}

		object RawGet(int row, int col)
		{
			if (row < 0 || row >= _grid.Count)
				return null;

			var list = _grid[row];

			if (col < 0 || col >= list.Count)
				return null;

			return list[col];
		}

		void FixCellCoord(int row, int col, out int outRow, out int outCol)
		{
			outRow = row * 2 + 1;
			outCol = col * 2 + 1;
		}

		void FixBorderCoord(int row1, int col1, int row2, int col2, out int outRow, out int outCol)
		{
			outRow = row1 + row2 + 1;
			outCol = col1 + col2 + 1;
		}

		static IEnumerable<KeyValuePair<T, IEnumerable<C1TextElement>>> GroupSequences<T>(IEnumerable<C1TextElement> els)
			where T : C1TextElement, new()
		{
			return Algorithms.GroupSequences(els, (e1, e2) => !(e1 is T || e2 is T))
				.Select(group => group.First() is T
					? new KeyValuePair<T, IEnumerable<C1TextElement>>(
						group.First() as T, group.First().Children)
					: new KeyValuePair<T, IEnumerable<C1TextElement>>(
						new T(), group));
		}
	}
}
