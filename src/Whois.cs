/*
 * Checks whether a word's .com and .net domains are registered by querying a whois server over
 * TCP, and writes the results into one list view row. Each Whois instance serves one row. GoThread
 * or the thread-pool callback GoPool records the current thread in a shared static table and runs
 * Go, which calls Test for each domain. Test answers from a shared cache of DomainInfo entries
 * while they are fresh, and SetCell passes cell text to the list's own thread. Static Reset and
 * AbortAll control a batch through the shared thread table, call counter and abort flag.
 */
using System;
using System.Text;
using System.Windows.Forms;
using System.Net.Sockets;
using System.IO;
using System.Collections;
using System.Threading;
using System.Runtime.Serialization;

namespace VelleLix.Utilities.DomainFinder
{
	internal class Whois
	{
		public static int m_cacheExpire = 7;
		private ListViewItem m_lvi;
		/// <summary>
		/// Running lookup threads, keyed by thread hash code, so that AbortAll can reach them.
		/// </summary>
		private static Hashtable m_htThreads = new Hashtable();		
		private static object SyncRoot = new Object();
		/// <summary>
		/// Counts every entry into GoPool, including calls that return at once during an abort;
		/// AbortAll waits on this count.
		/// </summary>
		private static int m_Calls = 0;
		private static bool m_aborting = false;
		private Hashtable m_htCache;
		private ManualResetEvent m_mre;
		
		public Whois(ListViewItem lvi, Hashtable ht, ManualResetEvent mre)
		{
			m_lvi = lvi;
			m_htCache = ht;
			m_mre = mre;
		}
		public static int Reset()
		{
			lock(SyncRoot) {
				m_htThreads.Clear();
				m_Calls = 0;
				m_aborting = false;
			}
			return 0;
		}
		/// <summary>
		/// Sets the abort flag, aborts every registered thread, then polls every 100 ms until
		/// cTotal calls have entered GoPool. cTotal must not exceed the number of queued calls, or
		/// the loop never ends.
		/// </summary>
		public static int AbortAll(int cTotal) 
		{	
			Hashtable htThreads = Hashtable.Synchronized(m_htThreads);
			lock(SyncRoot) {
				m_aborting = true;
				foreach (DictionaryEntry de in htThreads) {
					Thread th = (Thread)(de.Value);
					th.Abort();
				}
			}
			bool done = false;
			while (!done) {
				int c;
				lock(SyncRoot){
					c = m_Calls;
				}
				if (c < cTotal) {
					Thread.Sleep(100);
				}
				else {
					done = true;
				}
			}
			return 0;
		}

		public void GoThread()
		{
			GoPool(null);
		}
		public void GoPool(Object state) 
		{
			Thread thCurrent = Thread.CurrentThread;
			Hashtable htThreads;
			lock(SyncRoot) {
				// The counter rises before the abort check, so skipped calls still count toward
				// the total that AbortAll waits for.
				m_Calls++;
				if (m_aborting) 
				{
					return;
				}
				htThreads = Hashtable.Synchronized(m_htThreads);
				htThreads.Add(thCurrent.GetHashCode(), thCurrent);
			}
			// The event stays reset while this lookup runs and is set again when it ends, even when
			// it throws or is aborted.
			m_mre.Reset();			
			try {
				Go();
			}
			finally {
				m_mre.Set();
				lock(SyncRoot) {
					htThreads.Remove(thCurrent.GetHashCode());
				}
			}
		}

		public void Go() 
		{
			string sWord    = m_lvi.Text;
			DomainInfo info;
			// Each domain is tried twice; the column shows "ERR" only when both attempts return
			// null.
			info   = Test(sWord + ".com");
			if (info == null)  
			{
				info   = Test(sWord + ".com"); 
			}
			if (info == null) 
			{
				SetCell(1, "ERR");
			}
			else 
			{
				SetCell(1, info.m_avail?"open":"");
			}
			
			info   = Test(sWord + ".net");
			if (info == null)  
			{
				info   = Test(sWord + ".net"); 
			}
			if (info == null) 
			{
				SetCell(2, "ERR");
				// When .net fails, the age column is left unchanged.
				return;
			}
			else 
			{
				SetCell(2, info.m_avail?"open":"");
			}

			// The age comes from the .net result's check time. For example, 1.2 days gives "1 days
			// 4 hours", and 0.6 days gives TotalHours 14.4, which shows as "14 hours".
			TimeSpan diff = DateTime.Now.Subtract(info.m_datChecked);
			int totdays = (int)Math.Floor(diff.TotalDays);
			if (totdays > 0) 
			{ 
				SetCell(3, totdays + " days " + diff.Hours + " hours");
			} 
			else 
			{
				SetCell(3, Math.Round(diff.TotalHours) + " hours");
			}
		}
		// A cell is written on the list's own thread, because Mono's drawing library breaks when
		// several threads lay out and paint the list at once.
		private void SetCell(int col, string text)
		{
			ListViewItem.ListViewSubItem sub = m_lvi.SubItems[col];
			m_lvi.ListView.BeginInvoke(new MethodInvoker(delegate { sub.Text = text; }));
		}
		public DomainInfo Test(string domain) 
		{	
			// first test the cache before launching thread/socket
			if (m_htCache.Contains(domain)) 
			{
				DomainInfo diCached = (DomainInfo)m_htCache[domain];
				TimeSpan diff = DateTime.Now.Subtract(diCached.m_datChecked);
				// An entry checked 8 days ago exceeds the 7-day default, so it is removed and
				// queried again.
				if (diff.TotalDays > m_cacheExpire) 
				{
					m_htCache.Remove(domain);
				} 
				else 
				{
					return diCached;
				}
			}
			// The whois protocol sends the domain followed by CRLF to port 43, and the server
			// closes the connection after replying, which ends ReadToEnd.
			string server = System.Configuration.ConfigurationManager.AppSettings["WhoisServer"];
			const string nomatchtext = "No match for"; 
			TcpClient tcpc = null;
			string resp;
			
			string cmd = domain + "\r\n";
			string stage;
			
			Byte[] sendbuffer = Encoding.ASCII.GetBytes(cmd);		
			stage = "";
			try 
			{
				stage = "connect";
				tcpc = new System.Net.Sockets.TcpClient(server, 43);
				stage = "send req";
				Stream stm = tcpc.GetStream();
				stm.Write(sendbuffer, 0, sendbuffer.Length);		
				stage = "get resp";
				StreamReader sr = new StreamReader(tcpc.GetStream(), Encoding.ASCII);			
				resp = sr.ReadToEnd();
				stage = "closing";
				tcpc.Close();			
				// A reply containing "No match for" is taken to mean the domain is unregistered.
				bool bOpen = resp.IndexOf(nomatchtext) != -1;
				
				DomainInfo diNew = new DomainInfo(domain, bOpen, DateTime.Now);
				m_htCache.Add(domain, diNew);
				return diNew;
			}
			catch (Exception e) 
			{
				stage = "ERR: " + stage + " (" + e.ToString() + ")";
				if (tcpc != null) tcpc.Close();
				// Any failure while connecting, sending or reading gives null, and Go then retries
				// or marks the cell.
				return null;
			}
		}		
	}
	[Serializable()] public class DomainInfo : ISerializable
	{
		public string m_domain;
		public	bool m_avail;
		public DateTime m_datChecked;
		public DomainInfo(string domain, bool avail, DateTime datChecked)
		{
			m_domain = domain;
			m_avail = avail;
			m_datChecked = datChecked;
		}
		/// <summary>
		/// The keys read here must match those written in GetObjectData.
		/// </summary>
		private DomainInfo(SerializationInfo info, StreamingContext c) 
		{
			m_domain = (string)info.GetValue("domain", typeof(string));	
			m_avail = (bool)info.GetValue("avail", typeof(bool));	
			m_datChecked = (DateTime)info.GetValue("checked", typeof(DateTime));	
		}
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
		{
   			info.AddValue("domain", m_domain);   			
			info.AddValue("avail", m_avail);
			info.AddValue("checked", m_datChecked);
			
		}

	}
}
