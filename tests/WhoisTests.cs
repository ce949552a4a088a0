namespace VelleLix.Utilities.DomainFinder.Tests
{
	using System;
	using System.Collections;
	using System.Net;
	using System.Net.Sockets;
	using System.Windows.Forms;
	using NUnit.Framework;

	// needs the WHOIS stand-in (stubs/) on 127.0.0.1:43 with stubs/registered.txt
	[TestFixture]
	public class WhoisTests : Forms
	{
		/// <summary>
		/// Three choices for the first part (the, none, my) times two times two give 12 names.
		/// </summary>
		const string Sample = "{(the), my}\r\n{domain, name}\r\n{finder, hunter}";

		[Test]
		public void SearchLooksUpTheFirstTenNames()
		{
			MainForm form = Open();
			ListView list = Populate( form, Sample );
			Assert.AreEqual( 12, list.Items.Count );
			list = Search( form );
			// Empty cells are names the server reports as taken; 0 hours marks a lookup made just
			// now.
			CollectionAssert.AreEqual( new string[]{ "", "open", "0 hours" }, Row( list, "domainfinder" ) );
			CollectionAssert.AreEqual( new string[]{ "open", "open", "0 hours" }, Row( list, "domainhunter" ) );
			CollectionAssert.AreEqual( new string[]{ "open", "", "0 hours" }, Row( list, "thedomainfinder" ) );
			// Only the first ten names are looked up; these two are expected past that point and
			// keep ?.
			CollectionAssert.AreEqual( new string[]{ "?", "?", "?" }, Row( list, "thenamefinder" ) );
			CollectionAssert.AreEqual( new string[]{ "?", "?", "?" }, Row( list, "thenamehunter" ) );
			CloseDiscarding( form );
		}

		[Test]
		public void CacheIsUsedForAWeekAndFailuresShowErr()
		{
			Hashtable cache = new Hashtable();
			cache["shop.com"] = new DomainInfo( "shop.com", true, DateTime.Now.AddHours( -30 ) );
			cache["shop.net"] = new DomainInfo( "shop.net", false, DateTime.Now.AddHours( -30 ) );
			cache["old.com"] = new DomainInfo( "old.com", true, DateTime.Now.AddDays( -8 ) );
			cache["old.net"] = new DomainInfo( "old.net", true, DateTime.Now.AddDays( -8 ) );
			WriteCache( cache );
			// nothing listens there, so every question to the server fails
			SetServer( "127.0.0.2" );
			MainForm form = Open();
			Populate( form, "{shop, old}" );
			ListView list = Search( form );
			// Thirty hours is within a week, so the cached values show with age 1 days 6 hours;
			// eight days is not, and the failed lookup gives ERR.
			CollectionAssert.AreEqual( new string[]{ "open", "", "1 days 6 hours" }, Row( list, "shop" ) );
			CollectionAssert.AreEqual( new string[]{ "ERR", "ERR", "?" }, Row( list, "old" ) );
			CloseDiscarding( form );
		}

		[Test]
		public void DoubleClickRefreshesTheRowFromTheServer()
		{
			Hashtable cache = new Hashtable();
			cache["shop.com"] = new DomainInfo( "shop.com", false, DateTime.Now.AddHours( -2 ) );
			cache["shop.net"] = new DomainInfo( "shop.net", false, DateTime.Now.AddHours( -2 ) );
			WriteCache( cache );
			MainForm form = Open();
			ListView list = Populate( form, "{shop}" );
			list.Items[0].Selected = true;
			// A double-click asks the server again even though the cached entry is only two hours
			// old.
			Raise( list, "OnDoubleClick", EventArgs.Empty );
			Application.DoEvents();
			CollectionAssert.AreEqual( new string[]{ "open", "open", "0 hours" }, Row( list, "shop" ) );
			CloseDiscarding( form );
		}

		[Test, Timeout( 30000 )]
		public void CancelGivesTheWindowBack()
		{
			// a server that takes the connection and never answers
			TcpListener silent = new TcpListener( IPAddress.Parse( "127.0.0.3" ), 43 );
			// The listener queues connections without ever reading them, so lookups hang until
			// cancelled.
			silent.Start();
			SetServer( "127.0.0.3" );
			MainForm form = Open();
			Populate( form, Sample );
			StartSearch( form );
			Button run = Get<Button>( form, "btnRun" );
			Assert.AreEqual( "&Cancel", run.Text );
			DateTime started = DateTime.Now;
			WaitFor( delegate { return DateTime.Now > started.AddSeconds( 0.5 ); } );
			// Cancel must give back the button text, rules box and Fill button at once, not after
			// the stalled lookup.
			run.PerformClick();
			Assert.AreEqual( "&Search List", run.Text );
			Assert.IsTrue( Get<TextBox>( form, "txtRules" ).Enabled );
			Assert.IsTrue( Get<Button>( form, "btnFillList" ).Enabled );
			silent.Stop();
			CloseDiscarding( form );
		}
	}
}
