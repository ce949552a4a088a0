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
			Menu( form, 0, 2 ).PerformClick();
			Assert.AreEqual( "{foo, baz}", File.ReadAllText( path ) );

			Menu( form, 0, 0 ).PerformClick();
			Assert.AreEqual( "", rules.Text );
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
			Menu( form, 0, 5 ).PerformClick();
			Assert.IsTrue( File.Exists( CachePath ) );

			SetServer( "127.0.0.2" );
			form = Open();
			Populate( form, "{shop}" );
			CollectionAssert.AreEqual( new string[]{ "open", "open", "0 hours" }, Row( Search( form ), "shop" ) );
			form.Close();

			File.WriteAllText( CachePath, "not a cache" );
			form = Open();
			Populate( form, "{shop}" );
			CollectionAssert.AreEqual( new string[]{ "ERR", "ERR", "?" }, Row( Search( form ), "shop" ) );
			form.Close();
		}
	}
}
