// Stand-in for the registry's WHOIS server, for machines with no internet. It listens on
// 127.0.0.1:43, reads one name a connection, answers a short record when the name is in
// registered.txt (beside this program, one name a line, any case) and "No match for" otherwise,
// then closes the connection. It runs until it is ended.
namespace WhoisStub
{
	using System;
	using System.Collections;
	using System.IO;
	using System.Net;
	using System.Net.Sockets;
	using System.Text;

	class WhoisServer
	{
		static void Main()
		{
			Hashtable registered = new Hashtable( StringComparer.OrdinalIgnoreCase );
			foreach( string line in File.ReadAllLines( Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "registered.txt" ) ) )
				if ( line.Trim() != "" )
					registered[line.Trim()] = true;

			TcpListener listener = new TcpListener( IPAddress.Loopback, 43 );
			listener.Start();
			Console.WriteLine( "WHOIS stand-in on 127.0.0.1:43, " + registered.Count + " registered names" );
			while ( true )
			{
				TcpClient client = listener.AcceptTcpClient();
				try
				{
					NetworkStream stm = client.GetStream();
					string name = ( new StreamReader( stm, Encoding.ASCII ).ReadLine() ?? "" ).Trim();
					string answer = registered.Contains( name )
						? "   Domain Name: " + name.ToUpper() + "\r\n   Registrar: Stand-in Registrar\r\n"
						: "No match for \"" + name.ToUpper() + "\".\r\n";
					byte[] bytes = Encoding.ASCII.GetBytes( answer );
					stm.Write( bytes, 0, bytes.Length );
				}
				catch ( IOException )
				{
				}
				client.Close();
			}
		}
	}
}
