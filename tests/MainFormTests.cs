/*
 * Checks MainForm's list building, status text, Search button state, column sorting and About box,
 * by driving controls and menus as a user would.
 */
namespace VelleLix.Utilities.DomainFinder.Tests
{
	using System;
	using System.Windows.Forms;
	using NUnit.Framework;

	[TestFixture]
	public class MainFormTests : Forms
	{
		[Test]
		public void PopulateListBuildsNamesFromBraceGroupsAndOptionalWords()
		{
			MainForm form = Open();
			ListView list = Populate( form, "my {(the), big}\r\n{shop}" );
			// Text outside braces is ignored; the first group offers the, nothing or big and the
			// second only shop, so 3 × 1 = 3 names.
			CollectionAssert.AreEquivalent( new string[]{ "theshop", "shop", "bigshop" }, Names( list ) );
			Assert.AreEqual( "3 domain names to search.", Get<StatusBar>( form, "statusBar" ).Panels[0].Text );
			Assert.IsTrue( Get<Button>( form, "btnRun" ).Enabled );

			Get<CheckBox>( form, "chkHyphen" ).Checked = true;
			list = Populate( form, "{(the), big}\r\n{shop}" );
			// With the hyphen box checked, each join of two non-empty parts is listed with and
			// without a hyphen, so 3 names become 5.
			CollectionAssert.AreEquivalent( new string[]{ "the-shop", "theshop", "shop", "big-shop", "bigshop" }, Names( list ) );

			Populate( form, "" );
			Assert.IsFalse( Get<Button>( form, "btnRun" ).Enabled );
			CloseDiscarding( form );
		}

		[Test]
		public void ColumnClickSortsByThatColumn()
		{
			MainForm form = Open();
			ListView list = Populate( form, "{a, b, c}" );
			list.Items[0].SubItems[1].Text = "z";
			list.Items[1].SubItems[1].Text = "x";
			list.Items[2].SubItems[1].Text = "y";
			Raise( list, "OnColumnClick", new ColumnClickEventArgs( 1 ) );
			// Sorting is a plain string compare of the clicked column.
			CollectionAssert.AreEqual( new string[]{ "b", "c", "a" }, Names( list ) );
			Raise( list, "OnColumnClick", new ColumnClickEventArgs( 0 ) );
			CollectionAssert.AreEqual( new string[]{ "a", "b", "c" }, Names( list ) );
			CloseDiscarding( form );
		}

		[Test]
		public void AboutShowsIconProductAndVersion()
		{
			MainForm form = Open();
			string shown = null;
			// Item 1 of menu 1 opens About modally, so it is inspected from the timer callback.
			WithModal( Menu( form, 1, 1 ).PerformClick, delegate( Form box )
			{
				shown = box.Text;
				Assert.IsNotNull( Get<PictureBox>( box, "picIcon" ).Image );
				Assert.AreEqual( "Domain Finder", Get<Label>( box, "lblProduct" ).Text );
				StringAssert.Contains( "1.0.0.0", Get<Label>( box, "lblVersion" ).Text );
				Get<Button>( box, "btnOK" ).PerformClick();
			} );
			Assert.AreEqual( "About Domain Finder", shown );
			form.Close();
		}
	}
}
