/*
 * Stores a grid of gem IDs in one flat column-major array, where a cell's index is col * NumRows +
 * row and row 0 is the bottom row. Reads, writes, swaps, neighbour tests and coordinate
 * conversions check bounds and return the OUT_OF_RANGE sentinel or false instead of throwing.
 * Falling happens in two layers: CompactColumn drops gems straight down within one column and
 * stops at crack-in-time gems. FillEmptyCells visits each empty cell, asks Evaluate where a gem
 * can come from, and pulls one in diagonally or sideways through SwapEmptyCellWithGem, which
 * compacts the source column after each move. m_MovedGems and m_TraversedList are shared working
 * state for that pass.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class GemBoard {
	public static uint MAX_NUM_COLUMNS = 30;
	public static uint MAX_NUM_ROWS = 30;

	/// <summary>
	/// Marks a cell that holds no gem; the constructor sets every cell to this value.
	/// </summary>
	public static uint EMPTY_CELL = 0xFFFFFFFF;
	public static uint UNKNOWN_CELL = 0xFF0000FF;
	public static uint OUT_OF_RANGE = 0xFE0000FF;

	/// <summary>
	/// Holds the same value as OUT_OF_RANGE, so from the result alone a caller of GetFirstEmptyRow
	/// cannot tell an invalid column from a full one.
	/// </summary>
	public static uint COLUMN_FULL = 0xFE0000FF;

	public enum Direction
	{
		Left = 0,
		Right,
		Up,
		Down,
		MAX
	}
	private enum EvaluateResult
	{
		Normal,
		UpperLeft,
		UpperRight,
		Left,
		Right,
		Invalid
	}
	#region private variable
	/// <summary>
	/// Holds NumCols * NumRows cells, column by column: column c occupies indices c*NumRows up to
	/// c*NumRows+NumRows-1, bottom row first.
	/// </summary>
	private uint[] _pGems = null;
	#endregion

	#region constructor
	/// <summary>
	/// Gem IDs already moved during the current FillEmptyCells pass; it is cleared at the start of
	/// each pass, and checking it limits each gem to one move per pass.
	/// </summary>
	private List<uint> m_MovedGems = new List<uint>();
	/// <summary>
	/// Cells visited by the current Evaluate recursion. FillEmptyCells clears it before each
	/// top-level call, so a revisited cell ends the recursion instead of looping between
	/// neighbours.
	/// </summary>
	private List<CellInfo> m_TraversedList = new List<CellInfo>();

	private class CellInfo
	{
		public uint col;
		public uint row;
		public CellInfo(uint col, uint row)
		{
			this.col = col;
			this.row = row;
		}
	}

	private GemBoard()
	{
	}

	public GemBoard(uint numcol, uint numrow)
	{
		// Both sizes are clamped to the range 1..MAX; for example, new GemBoard(0, 40) gives one
		// column of 30 rows, all EMPTY_CELL.
		NumCols = (numcol == 0) ? 1 : (numcol > MAX_NUM_COLUMNS ? MAX_NUM_COLUMNS : numcol);
		NumRows = (numrow == 0) ? 1 : (numrow > MAX_NUM_ROWS ? MAX_NUM_ROWS : numrow);
		_pGems = new uint[NumCols * NumRows];
		for (uint i = 0; i < (NumCols * NumRows); i++) {
			_pGems[i] = EMPTY_CELL;
		}
	}
	#endregion

	#region function
	public uint NumCols { get; private set; }
	public uint NumRows { get; private set; }

	public uint GetGemAtIndex(uint index)
	{
		if (index >= (NumCols * NumRows))
			return OUT_OF_RANGE;
		return _pGems[index];
	}

	public uint GetGemAtColRow(uint col, uint row)
	{
		if (col >= NumCols || row >= NumRows)
			return OUT_OF_RANGE;
		return _pGems[(col * NumRows) + row];
	}

	/// <summary>
	/// Returns the index of the neighbouring cell in the given direction, or OUT_OF_RANGE when that
	/// step leaves the board; Up adds 1, Down subtracts 1, and Left or Right move by a whole
	/// column.
	/// </summary>
	public uint GetIndexWithDir(uint index, Direction dir)
	{
		if (index >= (NumCols * NumRows))
			return OUT_OF_RANGE;

		uint dstIndex = index;
		switch (dir)
		{
			case Direction.Left:
				dstIndex -= NumRows;
				break;
			case Direction.Right:
				dstIndex += NumRows;
				break;
			case Direction.Up:
				if ((index % NumRows) + 1 >= NumRows)
				{
					return OUT_OF_RANGE;
				}
				dstIndex += 1;
				break;
			case Direction.Down:
				// At row 0 this unsigned subtraction wraps to a huge value, so the same >= NumRows
				// test rejects a step down off the bottom.
				if ((index % NumRows) - 1 >= NumRows)
				{
					return OUT_OF_RANGE;
				}
				dstIndex -= 1;
				break;
			default:
				return OUT_OF_RANGE;
		}

		// Left from column 0 wraps below zero and Right from the last column runs past the end,
		// and both are caught here; with a 5x5 board, index 2 Left and index 22 Right (giving 27)
		// both return OUT_OF_RANGE.
		if (dstIndex >= (NumCols * NumRows))
			return OUT_OF_RANGE;

		return dstIndex;
	}

	/// <summary>
	/// Uses the same neighbour arithmetic as GetIndexWithDir but returns the gem stored in that
	/// cell instead of its index.
	/// </summary>
	public uint GetGemAtIndex(uint index, Direction dir)
	{
		if (index >= (NumCols * NumRows))
			return OUT_OF_RANGE;

		uint dstIndex = index;
		switch (dir) {
			case Direction.Left:
				dstIndex -= NumRows;
				break;
			case Direction.Right:
				dstIndex += NumRows;
				break;
			case Direction.Up:
				if ((index % NumRows) + 1 >= NumRows) {
					return OUT_OF_RANGE;
				}
				dstIndex += 1;
				break;
			case Direction.Down:
				if ((index % NumRows) - 1 >= NumRows) {
					return OUT_OF_RANGE;
				}
				dstIndex -= 1;
				break;
			default:
				return OUT_OF_RANGE;
		}

		if (dstIndex >= (NumCols * NumRows))
			return OUT_OF_RANGE;
		
		return GetGemAtIndex(dstIndex);
	}

	/// <summary>
	/// Reports whether two valid, distinct cells touch. It checks orthogonal adjacency first and
	/// checks the four diagonals only when includeDiagonal is true.
	/// </summary>
	public bool IsNeighbourOf(uint indexA, uint indexB, bool includeDiagonal = false)
	{
		if (indexA == indexB)
			return false;
		if (indexA >= (NumCols * NumRows))
			return false;
		if (indexB >= (NumCols * NumRows))
			return false;
		
		// A difference of 1 means vertical adjacency only inside one column; with NumRows 5,
		// indices 4 and 5 differ by 1 but are the top of column 0 and the bottom of column 1.
		if (Math.Abs((long)indexA - indexB) == 1) {
			uint colA = (uint)((float)indexA / (float)NumRows);
			uint colB = (uint)((float)indexB / (float)NumRows);
			if (colA == colB) return true;
		} else if (Math.Abs((long)indexA - indexB) == NumRows) {
			uint colA = (uint)((float)indexA / (float)NumRows);
			uint colB = (uint)((float)indexB / (float)NumRows);
			if (colA < NumCols && colB < NumCols && Math.Abs((long)colA - colB) == 1) return true;
		}

		if (!includeDiagonal)
			return false;

		// Candidates can wrap as unsigned values; the column-difference and row-difference checks
		// reject wrapped or cross-column matches. With NumRows 5, A=7 (col 1, row 2) and B=3 (col
		// 0, row 3) match 7-5+1 with both differences equal to 1.
		uint[] diagonal = {
			indexA - NumRows + 1,
			indexA - NumRows - 1, 
			indexA + NumRows - 1,
			indexA + NumRows + 1
		};
		for (int i = 0; i < diagonal.Length; i++) {
			if (diagonal[i] == indexB
				&& Math.Abs((long)(indexA / NumRows) - (indexB / NumRows)) == 1
				&& Math.Abs((long)(indexA % NumRows) - (indexB % NumRows)) == 1) return true;
		}
		return false;
	}

	/// <summary>
	/// Scans indices in order and returns the first cell holding eID, so a duplicated ID always
	/// resolves to its lowest index.
	/// </summary>
	public uint GetGemIndexWithEID(uint eID)
	{
		for (uint i = 0; i < (NumCols * NumRows); i++) {
			if (_pGems[i] == eID)
				return i;
		}
		return OUT_OF_RANGE;
	}

	public void ShowGemBoard()
	{
        // Prints the highest row first, so the log reads top to bottom like the board.
        for (uint r = 0; r < NumRows; r++) {
            uint[] board = GemsInRow(NumRows - r - 1);
            var str = string.Join(",", board.Select(x => x.ToString()).ToArray());
            Debug.LogWarning("row : " + (NumRows - r - 1) + " : " + str);
        }
	}

	public void SetGemAtIndex(uint index, uint eID)
	{
		if (index >= (NumCols * NumRows))
			return;
			
		_pGems[index] = eID;
	}

	public uint GetGemAtColRow(uint col, uint row, Direction dir)
	{
		uint index;
		ConvertToIndex(col, row, out index);
		return GetGemAtIndex(index, dir);
	}

	public void SetGemAtColRow(uint col, uint row, uint eID)
	{
		uint index;
		ConvertToIndex(col, row, out index);
		SetGemAtIndex(index, eID);
	}

	/// <summary>
	/// Writes array entries upward into the empty run at the top of a column. The run is found by
	/// scanning down from the top row while cells are EMPTY_CELL. It returns false only for bad
	/// arguments.
	/// </summary>
	public bool FillColumn(uint column, ref uint[] array, uint size)
	{
		if (array.Length == 0)
			return false;
		if (column >= NumCols)
			return false;
		if (size == 0)
			return false;

		uint fillIndex = NumRows;
		for (uint i = 0; i < NumRows; i++) {
			if (_pGems[(column * NumRows) + (NumRows - i - 1)] == EMPTY_CELL) {
				fillIndex = (NumRows - i - 1);
			} else {
				break;
			}
		}
		// A column with no empty top cell counts as success, and nothing is written.
		if (fillIndex == NumRows) {
			return true;
		}
		// With NumRows 5, rows 0-1 filled and rows 2-4 empty, fillIndex starts at 2 and
		// array[0..2] go to rows 2, 3 and 4; extra entries beyond the top are ignored.
		for (uint i = 0; (i < size) && fillIndex < NumRows; fillIndex++, i++) {
			_pGems[(column * NumRows) + fillIndex] = array[i];
		}
		return true;
	}

	/// <summary>
	/// Walks the column bottom to top, counting empty cells, and moves each gem down by that count.
	/// [E, A, E, B] becomes [A, B, E, E]: A drops 1 and B drops 2. Returns whether anything moved.
	/// </summary>
	public bool CompactColumn(uint column)
	{
		if (column >= NumCols)
			return false;

		uint separator = 0;
		bool bCompacted = false;
		for (uint i = 0; i < NumRows; i++) {       // from bottom to top
			uint gemID = _pGems[(column * NumRows) + i];
			if (gemID == EMPTY_CELL) {
				separator++;
			} else if (GalriVo.GemFramework.GemState.IsCrackInTimeGem(gemID)){
				// A crack-in-time gem resets the count, so gems above it never fall past it.
				separator = 0;
			} else if (separator > 0) {
				_pGems[(column * NumRows) + i - separator] = gemID;
				_pGems[(column * NumRows) + i] = EMPTY_CELL;
				bCompacted = true;
			}
		}
		return bCompacted;
	}

	/// <summary>
	/// Scans from the top down, passing over ordinary gems, and stops at the first crack-in-time
	/// gem. It returns the lowest empty row seen above that point, or COLUMN_FULL if it saw none.
	/// </summary>
	public uint GetFirstEmptyRow(uint column)
	{
		if (column >= NumCols)
			return OUT_OF_RANGE;

		uint firstEmptyRow = 0;
		bool bFind = false;
		for (uint i = 0; i < NumRows; i++) {
			uint gemID = _pGems[(column * NumRows) + (NumRows - i - 1)];
			if (gemID == EMPTY_CELL) {
				firstEmptyRow = (NumRows - i - 1);
				bFind = true;
			} else if (GalriVo.GemFramework.GemState.IsCrackInTimeGem(gemID)) {
				break;
			}
		}
		if (bFind)
			return firstEmptyRow;
		return COLUMN_FULL;
	}

	public bool ConvertToColRow(uint index, out uint col, out uint row)
	{
		if (index >= (NumCols * NumRows)) {
			col = row = OUT_OF_RANGE;
			return false;
		}
		col = index / NumRows;
		row = index % NumRows;
		return true;
	}

	public bool ConvertToIndex(uint col, uint row, out uint index)
	{
		if (col >= NumCols || row >= NumRows) {
			index = OUT_OF_RANGE;
			return false;
		}
		index = (col * NumRows) + row;
		return true;
	}

	public void ClearRow(uint row)
	{
		if (row >= NumRows)
			return;
		// Steps by NumRows so it visits the same row in every column.
		for (uint i = row; i < (NumCols * NumRows); i += NumRows) {
			_pGems[i] = EMPTY_CELL;
		}
	}

	public bool SwapColRow(uint fromCol, uint fromRow, uint toCol, uint toRow)
	{
		if (fromCol >= NumCols || toCol >= NumCols || fromRow >= NumRows || toRow >= NumRows)
			return false;

		uint fromIndex;
		ConvertToIndex(fromCol, fromRow, out fromIndex);
		uint toIndex;
		ConvertToIndex(toCol, toRow, out toIndex);
		uint temp = _pGems[toIndex];
		_pGems[toIndex] = _pGems[fromIndex];
		_pGems[fromIndex] = temp;
		return true;
	}

	public bool SwapIndex(uint fromIndex, uint toIndex)
	{
		if (fromIndex >= (NumCols * NumRows) || toIndex >= (NumCols * NumRows))
			return false;
		uint temp = _pGems[toIndex];
		_pGems[toIndex] = _pGems[fromIndex];
		_pGems[fromIndex] = temp;
		return true;
	}

	/// <summary>
	/// Swaps the first cells holding each ID; it fails if either ID is not on the board.
	/// </summary>
	public bool SwapEID(uint eidA, uint eidB)
	{
		uint fromIndex = GetGemIndexWithEID(eidA);
		if (fromIndex == OUT_OF_RANGE)
			return false;
		uint toIndex = GetGemIndexWithEID(eidB);
		if (toIndex == OUT_OF_RANGE)
			return false;
		return SwapIndex(fromIndex, toIndex);
	}

	public uint[] Gems()
	{
		// Returns a copy, so changing the result does not alter the board.
		return (uint[])_pGems.Clone();
	}

	/// <summary>
	/// Returns the row's cells from left to right, or null for an invalid row.
	/// </summary>
	public uint[] GemsInRow(uint row)
	{
		if (row >= NumRows)
			return null;
		int pos = 0;
		uint[] line = new uint[NumCols];
		for (uint i = row; i < (NumCols * NumRows); i += NumRows)
		{
			line[pos] = _pGems[i];
			pos++;
		}
		return line;
	}

	public uint[] GemsInCol(uint col)
	{
		if (col >= NumCols)
			return null;
		int pos = 0;
		uint[] line = new uint[NumRows];
		for (uint i = (col * NumRows); i < ((col + 1) * NumRows); i++)
		{
			line[pos] = _pGems[i];
			pos++;
		}
		return line;
	}
	#endregion

	/// <summary>
	/// Moves the gem from the source cell into the target cell, empties the source and compacts the
	/// source column so gems above it drop down. It refuses a gem that already moved in this pass.
	/// </summary>
	private bool SwapEmptyCellWithGem(uint fromCol, uint fromRow, uint toCol, uint toRow)
	{
		if (fromCol >= NumCols || fromRow >= NumRows || toCol >= NumCols || toRow >= NumRows)
			return false;

		uint gemId = _pGems[fromCol * NumRows + fromRow];
		if(!m_MovedGems.Contains(gemId)) {
			_pGems[toCol * NumRows + toRow] = gemId;
			_pGems[fromCol * NumRows + fromRow] = EMPTY_CELL;
			// column mesh donot compact when gem disappear
			CompactColumn(fromCol);
			m_MovedGems.Add(gemId);
			return true;
		}

		return false;
	}

	public bool FillEmptyCells()
	{
		// Reset so each gem can move once in this new pass.
		m_MovedGems.Clear();

		LinkedList<CellInfo> emptyCells = new LinkedList<CellInfo>();
		// Rows form the outer loop, so empty cells are queued bottom row first and left to right
		// within a row.
		for(uint row = 0; row < NumRows; row++)
		{
			for(uint col = 0; col < NumCols; col++)
			{
				uint gem = GetGemAtColRow(col, row);
				if (gem == EMPTY_CELL) {
					emptyCells.AddLast(new CellInfo(col, row));
				}
			}
		}

		// Returns false only when the board has no empty cell; otherwise it returns true even if
		// no move was possible.
		if (emptyCells.Count == 0) {
			return false;
		}

		while (emptyCells.Count > 0) {
			CellInfo cellInfo = emptyCells.First();
			emptyCells.RemoveFirst();

			m_TraversedList.Clear();
			// Normal and Invalid leave the cell alone; only the diagonal and sideways results move
			// a gem.
			EvaluateResult result = Evaluate(cellInfo.col, cellInfo.row);
			switch(result)
			{
				case EvaluateResult.UpperLeft:
					SwapEmptyCellWithGem(cellInfo.col - 1, cellInfo.row + 1, cellInfo.col, cellInfo.row);
					break;
				case EvaluateResult.UpperRight:
					SwapEmptyCellWithGem(cellInfo.col + 1, cellInfo.row + 1, cellInfo.col, cellInfo.row);
					break;
				case EvaluateResult.Left:
					if (SwapEmptyCellWithGem(cellInfo.col - 1, cellInfo.row, cellInfo.col, cellInfo.row)) {
						// The sideways move empties the left neighbour, so that cell goes to the
						// front of the queue and is filled next.
						emptyCells.AddFirst(new CellInfo(cellInfo.col - 1, cellInfo.row));
					}
					break;
				case EvaluateResult.Right:
					if (SwapEmptyCellWithGem(cellInfo.col + 1, cellInfo.row, cellInfo.col, cellInfo.row)) {
						emptyCells.AddFirst(new CellInfo(cellInfo.col + 1, cellInfo.row));
					}
					break;
				default:
					break;
			}
		}
		return true;
	}

	/// <summary>
	/// A cell can supply a gem only if it is on the board, is not empty, has not moved in this pass
	/// and is not a crack-in-time gem.
	/// </summary>
	private bool IsMovableCell(uint col, uint row)
	{
		uint gemId = GetGemAtColRow(col, row);
		return ( OUT_OF_RANGE != gemId
			&& EMPTY_CELL != gemId
			&& !m_MovedGems.Contains(gemId)
			&& !GalriVo.GemFramework.GemState.IsCrackInTimeGem(gemId));
	}

	/// <summary>
	/// Picks a source for the empty cell at (col, row), trying in order: directly above (Normal),
	/// upper-left, upper-right, then the left and right neighbours in the same row. The top row
	/// returns Normal. Invalid means no source, or that the cell was already visited in this
	/// recursion.
	/// </summary>
	private EvaluateResult Evaluate(uint col, uint row)
	{
		if (m_TraversedList.Find( each => each.col == col && each.row == row) == null) {
			m_TraversedList.Add(new CellInfo(col, row));
		}
		else {
			return EvaluateResult.Invalid;
		}

		// [1] check current column
		if (row + 1 < NumRows) {
			// [1.1] check upper directly
			if (IsMovableCell(col, row + 1)) {
				return EvaluateResult.Normal;
			}
			// [1.1.1] check upper left
			else if (col > 0 && IsMovableCell(col - 1, row + 1)) {
				return EvaluateResult.UpperLeft;
			}
			// [1.1.2] check upper right
			else if (col + 1 < NumCols && IsMovableCell(col + 1, row + 1)) {
				return EvaluateResult.UpperRight;
			}
		}
		// [1.2] no upper
		else {
			return EvaluateResult.Normal;
		}

		// [2] check other column
		// [2.1] check left column
		if (col > 0 && IsMovableCell(col - 1, row) 
			&& Evaluate(col - 1, row) != EvaluateResult.Invalid) {
			return EvaluateResult.Left;
		}
		// [2.2] check right column
		else if (col + 1 < NumCols && IsMovableCell(col + 1, row)
			&& Evaluate(col + 1, row) != EvaluateResult.Invalid) {
			return EvaluateResult.Right;
		}

		return EvaluateResult.Invalid;
	}

	public bool ContainsEmptyCell()
	{
		// Returns at the first EMPTY_CELL found; a full board scans every cell.
		for(uint col = 0; col < NumCols; col++)
		{
			for(uint row = 0; row < NumRows; row++)
			{
				if (_pGems[col * NumRows + row] == EMPTY_CELL)
					return true;
			}
		}
		return false;
	}
}
