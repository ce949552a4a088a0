namespace VelleLix.Utilities.DomainFinder
{
	using System;
	using System.Collections;
	using System.Windows.Forms;

	/// <summary>
	/// Orders list rows by the text of the sub-item in CurrentColumn.
	/// </summary>
	public class ColumnSorter : IComparer
	{
		public int CurrentColumn = 0;

		public int Compare( object x, object y )
		{
			ListViewItem a = (ListViewItem)x;
			ListViewItem b = (ListViewItem)y;
			return String.Compare( a.SubItems[CurrentColumn].Text, b.SubItems[CurrentColumn].Text );
		}
	}
}
