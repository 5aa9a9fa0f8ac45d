// Stand-in for the scene-explorer server: listens on 127.0.0.1 (port 8080, or the first argument) and prints each line a client sends.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

static class Program {

	static readonly object sLock = new object();

	static int Main(string[] args) {
		int port = 8080;
		if (args.Length > 0 && !int.TryParse(args[0], out port)) {
			Console.Error.WriteLine("usage: ExplorerServer [port]");
			return 2;
		}
		TcpListener listener = new TcpListener(IPAddress.Loopback, port);
		listener.Start();
		Console.Error.WriteLine("ExplorerServer listening on 127.0.0.1:" + port);
		while (true) {
			TcpClient client = listener.AcceptTcpClient();
			Task.Run(() => Serve(client));
		}
	}

	/// The game's commands are one JSON text each, with no framing of their own: a message is a line.
	static void Serve(TcpClient client) {
		using (client)
		using (StreamReader reader = new StreamReader(client.GetStream())) {
			try {
				string line;
				while ((line = reader.ReadLine()) != null) {
					lock (sLock) {
						Console.WriteLine(line);
					}
				}
			} catch (IOException) {
			}
		}
	}
}
