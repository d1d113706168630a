/*
 * Dense double matrices and vectors with transpose, products and Gauss-Jordan inversion. Each type
 * keeps a plain array sized at construction; Resize replaces it with a zeroed one, dropping old
 * values. No operation checks that sizes match, so a mismatch shows up as an index exception or as
 * ignored entries.
 */
using System;

namespace GameServer
{
	/// <summary>
	/// A matrix of doubles.
	/// </summary>
	public class Matrix
	{
		private double[,] values;

		public Matrix(int rows, int columns)
		{
			Resize(rows, columns);
		}

		public int Rows { get { return values.GetLength(0); } }
		public int Columns { get { return values.GetLength(1); } }

		/// <summary>Resizes to rows x columns, all zero.</summary>
		public void Resize(int rows, int columns)
		{
			values = new double[rows, columns];
		}

		/// <summary>Sets a row.</summary>
		public void SetRow(int row, Vector vector)
		{
			// Copies Columns entries from the vector, which must hold at least that many.
			for (int column = 0; column < Columns; column++)
				values[row, column] = vector.Get(column);
		}

		/// <summary>The transposed matrix.</summary>
		public Matrix Transposed()
		{
			var result = new Matrix(Columns, Rows);
			for (int row = 0; row < Rows; row++)
				for (int column = 0; column < Columns; column++)
					result.values[column, row] = values[row, column];
			return result;
		}

		/// <summary>Inverts the square matrix into inverse by Gauss-Jordan elimination; false when it is singular.</summary>
		public bool TryInvert(ref Matrix inverse)
		{
			int n = Rows;
			// Reduction runs on a clone so this matrix is left unchanged; inverse starts as
			// identity and receives every row operation applied to work.
			var work = (double[,])values.Clone();
			inverse = new Matrix(n, n);
			for (int i = 0; i < n; i++)
				inverse.values[i, i] = 1d;
			for (int column = 0; column < n; column++)
			{
				// Partial pivoting: the row at or below the diagonal with the largest absolute
				// entry in this column is swapped up. Example: [[0,1],[1,0]] takes row 1 as pivot
				// for column 0, and inverse ends as that same swap matrix.
				int pivot = column;
				for (int row = column + 1; row < n; row++)
					if (Math.Abs(work[row, column]) > Math.Abs(work[pivot, column]))
						pivot = row;
				// Only an exact zero counts as singular; when false is returned, inverse holds a
				// partly reduced matrix.
				if (work[pivot, column] == 0d)
					return false;
				for (int k = 0; k < n; k++)
				{
					double t = work[column, k]; work[column, k] = work[pivot, k]; work[pivot, k] = t;
					t = inverse.values[column, k]; inverse.values[column, k] = inverse.values[pivot, k]; inverse.values[pivot, k] = t;
				}
				double scale = work[column, column];
				for (int k = 0; k < n; k++)
				{
					work[column, k] /= scale;
					inverse.values[column, k] /= scale;
				}
				// Clears this column in every other row, so after the last column work is identity
				// and inverse holds the result.
				for (int row = 0; row < n; row++)
				{
					double factor = work[row, column];
					if (row == column || factor == 0d)
						continue;
					for (int k = 0; k < n; k++)
					{
						work[row, k] -= factor * work[column, k];
						inverse.values[row, k] -= factor * inverse.values[column, k];
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Expects left.Columns equal to right.Rows; the result starts at zero, so entries
		/// accumulate with +=.
		/// </summary>
		public static Matrix operator *(Matrix left, Matrix right)
		{
			var result = new Matrix(left.Rows, right.Columns);
			for (int row = 0; row < left.Rows; row++)
				for (int column = 0; column < right.Columns; column++)
					for (int k = 0; k < left.Columns; k++)
						result.values[row, column] += left.values[row, k] * right.values[k, column];
			return result;
		}

		public static Vector operator *(Matrix left, Vector right)
		{
			var result = new Vector(left.Rows);
			for (int row = 0; row < left.Rows; row++)
			{
				double sum = 0d;
				for (int k = 0; k < left.Columns; k++)
					sum += left.values[row, k] * right.Get(k);
				result.Set(row, sum);
			}
			return result;
		}
	}

	/// <summary>
	/// A vector of doubles.
	/// </summary>
	public class Vector
	{
		private double[] values;

		public Vector(int size)
		{
			Resize(size);
		}

		/// <summary>Resizes, all zero.</summary>
		public void Resize(int size)
		{
			values = new double[size];
		}

		public void Set(int index, double value)
		{
			values[index] = value;
		}

		public double Get(int index)
		{
			return values[index];
		}
	}
}
