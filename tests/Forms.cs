namespace VelleLix.Utilities.DomainFinder.Tests
{
	using System;
	using System.Collections;
	using System.Configuration;
	using System.IO;
	using System.Reflection;
	using System.Runtime.Serialization.Formatters.Binary;
	using System.Threading;
	using System.Windows.Forms;
	using NUnit.Framework;

	/// <summary>
	/// Drives a real MainForm the way a user would: buttons, menus and list events.
	/// </summary>
	public class Forms
	{
		public static string CachePath = Path.Combine( Path.GetDirectoryName( Application.ExecutablePath ), "cache.bin" );

		[SetUp]
		public void CleanCacheAndServer()
		{
			File.Delete( CachePath );
			SetServer( "127.0.0.1" );
			// a control touched from a worker thread throws, so the tests catch it
			Control.CheckForIllegalCrossThreadCalls = true;
		}

		// Points Whois at another WHOIS host, as an edited config file would. Mono's RefreshSection
		// does nothing, so the value is changed in the configuration that ConfigurationManager holds.
		public static void SetServer( string host )
		{
			Assert.IsNotNull( ConfigurationManager.AppSettings["WhoisServer"] );
			object system = typeof( ConfigurationManager ).GetField( "configSystem", BindingFlags.NonPublic | BindingFlags.Static ).GetValue( null );
			Configuration config = (Configuration)system.GetType().GetField( "cfg", BindingFlags.NonPublic | BindingFlags.Instance ).GetValue( system );
			config.AppSettings.Settings["WhoisServer"].Value = host;
		}

		public static void WriteCache( Hashtable cache )
		{
			using ( Stream s = File.Create( CachePath ) )
				new BinaryFormatter().Serialize( s, cache );
		}

		public static MainForm Open( params string[] args )
		{
			MainForm form = new MainForm( args );
			form.Show();
			return form;
		}

		public static T Get<T>( Form form, string name ) where T : Control
		{
			return (T)form.Controls.Find( name, true )[0];
		}

		public static ListView Populate( MainForm form, string rules )
		{
			Get<TextBox>( form, "txtRules" ).Text = rules;
			Get<Button>( form, "btnFillList" ).PerformClick();
			return Get<ListView>( form, "lvwDomains" );
		}

		// Search List, with its notice box dismissed; returns once the run has started
		public static void StartSearch( MainForm form )
		{
			WithModal( Get<Button>( form, "btnRun" ).PerformClick, delegate( Form box ) { box.Close(); } );
		}

		public static ListView Search( MainForm form )
		{
			StartSearch( form );
			WaitFor( delegate { return Get<Button>( form, "btnRun" ).Text == "&Search List"; } );
			Application.DoEvents();
			return Get<ListView>( form, "lvwDomains" );
		}

		// runs act while a timer hands the modal form it opens to onModal
		public static void WithModal( MethodInvoker act, Action<Form> onModal )
		{
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach ( Form f in Application.OpenForms )
					if ( false == f is MainForm )
					{
						timer.Stop();
						onModal( f );
						return;
					}
			};
			timer.Start();
			act();
			timer.Stop();
		}

		// clicks the button with this text on a message box
		public static Action<Form> Answer( string text )
		{
			return delegate( Form box )
			{
				foreach ( Control control in box.Controls )
					if ( control is Button && control.Text == text )
						( (Button)control ).PerformClick();
			};
		}

		// closes the form, answering No when it asks to save changed rules
		public static void CloseDiscarding( MainForm form )
		{
			WithModal( form.Close, Answer( "No" ) );
		}

		public static void WaitFor( Func<bool> done )
		{
			DateTime end = DateTime.Now.AddSeconds( 20 );
			while ( false == done() )
			{
				Assert.Less( DateTime.Now, end, "timed out" );
				Application.DoEvents();
				Thread.Sleep( 10 );
			}
		}

		public static void Raise( Control control, string method, EventArgs e )
		{
			control.GetType().GetMethod( method, BindingFlags.NonPublic | BindingFlags.Instance ).Invoke( control, new object[]{ e } );
		}

		public static MenuItem Menu( MainForm form, int menu, int item )
		{
			return form.Menu.MenuItems[menu].MenuItems[item];
		}

		public static string[] Row( ListView list, string name )
		{
			foreach ( ListViewItem item in list.Items )
				if ( item.Text == name )
					return new string[]{ item.SubItems[1].Text, item.SubItems[2].Text, item.SubItems[3].Text };
			throw new AssertionException( "no row " + name );
		}

		public static string[] Names( ListView list )
		{
			string[] names = new string[list.Items.Count];
			for ( int i = 0; i < names.Length; i++ )
				names[i] = list.Items[i].Text;
			return names;
		}
	}
}
