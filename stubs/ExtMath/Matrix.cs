// Stand-in for the ExtMath library's Matrix (no registry serves it): only what
// InputCurveControl.evalParabola calls, solving A·X = B by Gaussian elimination with partial pivoting.
using System;

namespace ExtMath
{
	public class Matrix
	{
		private double[,] m_values;

		public Matrix(int rows, int cols)
		{
			m_values = new double[rows, cols];
		}

		public double this[int row, int col]
		{
			get { return m_values[row, col]; }
			set { m_values[row, col] = value; }
		}

		/// <summary>
		/// Returns X with this·X = b; this must be square and not singular.
		/// </summary>
		public Matrix Solve(Matrix b)
		{
			int n = m_values.GetLength(0), m = b.m_values.GetLength(1);
			double[,] a = (double[,])m_values.Clone();
			double[,] x = (double[,])b.m_values.Clone();
			for (int col = 0; col < n; col++)
			{
				int pivot = col;
				for (int r = col + 1; r < n; r++)
					if (Math.Abs(a[r, col]) > Math.Abs(a[pivot, col])) pivot = r;
				if (a[pivot, col] == 0) throw new InvalidOperationException("Matrix is singular.");
				swapRows(a, col, pivot);
				swapRows(x, col, pivot);
				for (int r = col + 1; r < n; r++)
				{
					double f = a[r, col] / a[col, col];
					for (int c = col; c < n; c++) a[r, c] -= f * a[col, c];
					for (int c = 0; c < m; c++) x[r, c] -= f * x[col, c];
				}
			}
			Matrix result = new Matrix(n, m);
			for (int r = n - 1; r >= 0; r--)
				for (int c = 0; c < m; c++)
				{
					double s = x[r, c];
					for (int k = r + 1; k < n; k++) s -= a[r, k] * result.m_values[k, c];
					result.m_values[r, c] = s / a[r, r];
				}
			return result;
		}

		private static void swapRows(double[,] v, int r1, int r2)
		{
			for (int c = 0; c < v.GetLength(1); c++)
			{
				double t = v[r1, c]; v[r1, c] = v[r2, c]; v[r2, c] = t;
			}
		}
	}
}
