using System.Collections.Generic;

namespace GalriVo.GemFramework
{
	// Searches the drags worth making on a board: from each gem a drag path (each step swaps the dragged gem with
	// the next one, as a real drag does), scored by the combos the board then makes, cascades included.
	// A beam search: each step extends the best solutions by one move and keeps max_solution_count of them.
	// Weights by colour (GemPathData.Normal for 3-4 gems, Mass for 5 or more), each match raised by
	// multi_orb_bonus per gem over three, the total by combo_bonus per combo over one.
	public class GemPathUtility
	{
		public struct Cursor
		{
			public int col;
			public int row;

			public Cursor(int col, int row)
			{
				this.col = col;
				this.row = row;
			}
		}

		public class Solution
		{
			public float weight;
			public Cursor init_cursor;
			public Cursor cursor;
			public List<GemBoard.Direction> path = new List<GemBoard.Direction>();
			public int[] board;

			public Solution Clone()
			{
				Solution copy = new Solution();
				copy.weight = weight;
				copy.init_cursor = init_cursor;
				copy.cursor = cursor;
				copy.path = new List<GemBoard.Direction>(path);
				copy.board = (int[])board.Clone();
				return copy;
			}
		}

		private const int EMPTY = 0;
		private const int COLOR_COUNT = 7;

		private GemPathData m_Data;
		private int m_NumCols;
		private int m_NumRows;
		private bool[] m_Blocked;

		public GemPathUtility() : this(null)
		{
		}

		public GemPathUtility(GemPathData data)
		{
			if (data == null)
			{
				data = new GemPathData();
				data.max_path_length = 10;
				data.multi_orb_bonus = 0.25f;
				data.combo_bonus = 0.25f;
				data.max_solution_count = (int)(DWGemManager.BOARD_COLUMNS * DWGemManager.BOARD_ROWS * 8);
				data.Normal = new float[COLOR_COUNT];
				data.Mass = new float[COLOR_COUNT];
				for (int i = 0; i < COLOR_COUNT; i++)
				{
					data.Normal[i] = 1f;
					data.Mass[i] = 3f;
				}
			}
			m_Data = data;
		}

		// The board is DWGemManager's (GemBoard.Gems()): its size, colours and locks are read from there.
		// The best solutions first.
		public List<Solution> Solve_Board(uint[] gems)
		{
			GemBoard gemBoard = DWGemManager.Instance.gemBoard;
			m_NumCols = (int)gemBoard.NumCols;
			m_NumRows = (int)gemBoard.NumRows;

			int[] colors = new int[gems.Length];
			m_Blocked = new bool[gems.Length];
			bool[] touchable = new bool[gems.Length];
			for (int i = 0; i < gems.Length; i++)
			{
				uint eid = gems[i];
				if (eid == GemBoard.EMPTY_CELL)
				{
					m_Blocked[i] = true;
					continue;
				}
				GemType gemType;
				if (GemState.IsGemDestroyable(eid) && DWGemManager.Instance.gemtypes.TryGetValue(eid, out gemType) && gemType.types.Count > 0)
				{
					colors[i] = (int)gemType.types[0];
				}
				m_Blocked[i] = !GemState.IsGemMoveable(eid) || !GemState.IsGemSwapable(eid);
				touchable[i] = GemState.IsGemTouchable(eid);
			}

			List<Solution> solutions = new List<Solution>();
			for (int col = 0; col < m_NumCols; col++)
			{
				for (int row = 0; row < m_NumRows; row++)
				{
					if (!touchable[Index(col, row)])
					{
						continue;
					}
					Solution seed = new Solution();
					seed.init_cursor = new Cursor(col, row);
					seed.cursor = seed.init_cursor;
					seed.board = (int[])colors.Clone();
					seed.weight = Evaluate(seed.board);
					solutions.Add(seed);
				}
			}

			for (int step = 0; step < m_Data.max_path_length; step++)
			{
				solutions = Evolve(solutions);
			}

			solutions.RemoveAll(each => each.path.Count == 0);
			solutions.Sort(Compare);
			return Simplify(solutions);
		}

		private int Index(int col, int row)
		{
			return col * m_NumRows + row;
		}

		private static int Compare(Solution a, Solution b)
		{
			int byWeight = b.weight.CompareTo(a.weight);
			return byWeight != 0 ? byWeight : a.path.Count.CompareTo(b.path.Count);
		}

		private List<Solution> Evolve(List<Solution> solutions)
		{
			List<Solution> next = new List<Solution>(solutions);
			foreach (Solution solution in solutions)
			{
				for (GemBoard.Direction dir = GemBoard.Direction.Left; dir < GemBoard.Direction.MAX; dir++)
				{
					Cursor to;
					if (!CanMove(solution, dir, out to))
					{
						continue;
					}
					Solution moved = solution.Clone();
					int from = Index(moved.cursor.col, moved.cursor.row);
					int target = Index(to.col, to.row);
					int swap = moved.board[from];
					moved.board[from] = moved.board[target];
					moved.board[target] = swap;
					moved.cursor = to;
					moved.path.Add(dir);
					moved.weight = Evaluate((int[])moved.board.Clone());
					next.Add(moved);
				}
			}
			next.Sort(Compare);
			if (next.Count > m_Data.max_solution_count)
			{
				next.RemoveRange(m_Data.max_solution_count, next.Count - m_Data.max_solution_count);
			}
			return next;
		}

		// No stepping back the way it came, off the board or onto a gem the drag can't swap.
		private bool CanMove(Solution solution, GemBoard.Direction dir, out Cursor to)
		{
			to = solution.cursor;
			switch (dir)
			{
				case GemBoard.Direction.Left: to.col--; break;
				case GemBoard.Direction.Right: to.col++; break;
				case GemBoard.Direction.Up: to.row++; break;
				case GemBoard.Direction.Down: to.row--; break;
			}
			if (to.col < 0 || to.col >= m_NumCols || to.row < 0 || to.row >= m_NumRows || m_Blocked[Index(to.col, to.row)])
			{
				return false;
			}
			if (solution.path.Count > 0 && solution.path[solution.path.Count - 1] == Opposite(dir))
			{
				return false;
			}
			return true;
		}

		private static GemBoard.Direction Opposite(GemBoard.Direction dir)
		{
			switch (dir)
			{
				case GemBoard.Direction.Left: return GemBoard.Direction.Right;
				case GemBoard.Direction.Right: return GemBoard.Direction.Left;
				case GemBoard.Direction.Up: return GemBoard.Direction.Down;
				default: return GemBoard.Direction.Up;
			}
		}

		// Removes matches and lets the gems above fall until nothing matches; the weight of all the combos.
		private float Evaluate(int[] board)
		{
			List<KeyValuePair<int, int>> combos = new List<KeyValuePair<int, int>>();
			while (true)
			{
				List<KeyValuePair<int, int>> found = FindMatches(board);
				if (found.Count == 0)
				{
					break;
				}
				combos.AddRange(found);
				Drop(board);
			}

			float total = 0f;
			foreach (KeyValuePair<int, int> combo in combos)
			{
				int color = combo.Key;
				float baseWeight = 1f;
				float[] weights = combo.Value >= 5 ? m_Data.Mass : m_Data.Normal;
				if (weights != null && color >= 1 && color <= weights.Length)
				{
					baseWeight = weights[color - 1];
				}
				total += baseWeight * (1f + (combo.Value - 3) * m_Data.multi_orb_bonus);
			}
			if (combos.Count > 1)
			{
				total *= 1f + (combos.Count - 1) * m_Data.combo_bonus;
			}
			return total;
		}

		// The combos on the board (colour, gem count), their cells emptied: runs of three or more across or up,
		// joined when cells of one colour touch.
		private List<KeyValuePair<int, int>> FindMatches(int[] board)
		{
			bool[] matched = new bool[board.Length];
			for (int col = 0; col < m_NumCols; col++)
			{
				for (int row = 0; row < m_NumRows; row++)
				{
					int color = board[Index(col, row)];
					if (color == EMPTY)
					{
						continue;
					}
					if (col + 2 < m_NumCols && board[Index(col + 1, row)] == color && board[Index(col + 2, row)] == color)
					{
						matched[Index(col, row)] = matched[Index(col + 1, row)] = matched[Index(col + 2, row)] = true;
					}
					if (row + 2 < m_NumRows && board[Index(col, row + 1)] == color && board[Index(col, row + 2)] == color)
					{
						matched[Index(col, row)] = matched[Index(col, row + 1)] = matched[Index(col, row + 2)] = true;
					}
				}
			}

			List<KeyValuePair<int, int>> combos = new List<KeyValuePair<int, int>>();
			for (int i = 0; i < board.Length; i++)
			{
				if (!matched[i])
				{
					continue;
				}
				int color = board[i];
				int count = 0;
				Stack<int> open = new Stack<int>();
				open.Push(i);
				matched[i] = false;
				while (open.Count > 0)
				{
					int cell = open.Pop();
					count++;
					int col = cell / m_NumRows;
					int row = cell % m_NumRows;
					foreach (int next in new int[] {
						col > 0 ? Index(col - 1, row) : -1,
						col + 1 < m_NumCols ? Index(col + 1, row) : -1,
						row > 0 ? Index(col, row - 1) : -1,
						row + 1 < m_NumRows ? Index(col, row + 1) : -1 })
					{
						if (next >= 0 && matched[next] && board[next] == color)
						{
							matched[next] = false;
							open.Push(next);
						}
					}
					board[cell] = EMPTY;
				}
				combos.Add(new KeyValuePair<int, int>(color, count));
			}
			return combos;
		}

		// Gems fall into the empty cells below them; locked cells hold still, and nothing falls through them.
		private void Drop(int[] board)
		{
			for (int col = 0; col < m_NumCols; col++)
			{
				int write = 0;
				for (int row = 0; row < m_NumRows; row++)
				{
					int index = Index(col, row);
					if (m_Blocked[index])
					{
						write = row + 1;
					}
					else if (board[index] != EMPTY)
					{
						int color = board[index];
						board[index] = EMPTY;
						board[Index(col, write)] = color;
						write++;
					}
				}
			}
		}

		// One solution for each start and score: the shortest.
		private static List<Solution> Simplify(List<Solution> solutions)
		{
			List<Solution> simplified = new List<Solution>();
			HashSet<string> seen = new HashSet<string>();
			foreach (Solution solution in solutions)
			{
				string key = solution.init_cursor.col + "," + solution.init_cursor.row + "," + solution.weight;
				if (seen.Add(key))
				{
					simplified.Add(solution);
				}
			}
			return simplified;
		}
	}
}
