/*
 * Checks MainForm's two files. A rules file given as an argument titles the window, is saved, is
 * prompted for on close and is cleared by New. cache.bin outlives the window and is passed over
 * when it cannot be read.
 */
namespace VelleLix.Utilities.DomainFinder.Tests
{
	using System;
	using System.IO;
	using System.Windows.Forms;
	using NUnit.Framework;

	[TestFixture]
	public class FilesTests : Forms
	{
		[Test]
		public void RulesFileOpensSavesAndNewClears()
		{
			string path = Path.Combine( Path.GetTempPath(), "rules.dfr" );
			File.WriteAllText( path, "{foo, bar}" );
			MainForm form = Open( path );
			TextBox rules = Get<TextBox>( form, "txtRules" );
			Assert.AreEqual( "{foo, bar}", rules.Text );
			Assert.AreEqual( "rules.dfr - Domain Finder", form.Text );

			rules.Text = "{foo, baz}";
			// Item 2 of menu 0 writes the edited rules back to the opened path.
			Menu( form, 0, 2 ).PerformClick();
			Assert.AreEqual( "{foo, baz}", File.ReadAllText( path ) );

			// closing with changed rules asks first: Cancel keeps the window, Yes saves
			rules.Text = "{qux}";
			WithModal( form.Close, Answer( "Cancel" ) );
			Assert.IsFalse( form.IsDisposed );
			WithModal( form.Close, Answer( "Yes" ) );
			Assert.IsTrue( form.IsDisposed );
			Assert.AreEqual( "{qux}", File.ReadAllText( path ) );

			form = Open( path );
			Menu( form, 0, 0 ).PerformClick();
			Assert.AreEqual( "", Get<TextBox>( form, "txtRules" ).Text );
			Assert.AreEqual( "Untitled - Domain Finder", form.Text );
			form.Close();
			File.Delete( path );
		}

		[Test]
		public void CacheFileSurvivesARestart()
		{
			MainForm form = Open();
			Populate( form, "{shop}" );
			Search( form );
			// Answering No to the prompt from item 5 of menu 0 leaves cache.bin written.
			WithModal( Menu( form, 0, 5 ).PerformClick, Answer( "No" ) );
			Assert.IsTrue( File.Exists( CachePath ) );

			SetServer( "127.0.0.2" );
			form = Open();
			Populate( form, "{shop}" );
			CollectionAssert.AreEqual( new string[]{ "open", "open", "0 hours" }, Row( Search( form ), "shop" ) );
			CloseDiscarding( form );

			File.WriteAllText( CachePath, "not a cache" );
			form = Open();
			Populate( form, "{shop}" );
			CollectionAssert.AreEqual( new string[]{ "ERR", "ERR", "?" }, Row( Search( form ), "shop" ) );
			CloseDiscarding( form );
		}
	}
}
