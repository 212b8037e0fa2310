// Stand-in for the scale server (a device server): the program that serves ScaleService at http://host:port/bin.
using System;
using System.Threading;
using RemObjects.SDK.Server;

namespace ScaleServer {
  /// <summary>
  /// ScaleServer.exe --data &lt;data file&gt; --readings &lt;readings file&gt; --password &lt;password&gt; [--host 127.0.0.1] [--port 6003]
  /// The data file is the one the application writes (its connection string's Data Source); the readings file is described
  /// in Readings. Runs until Ctrl+C or until the process is ended.
  /// </summary>
  public static class Program {
    const string Usage = "ScaleServer.exe --data <data file> --readings <readings file> --password <password> [--host 127.0.0.1] [--port 6003]";

    public static int Main(string[] args) {
      string data = null, readings = null, password = null, host = "127.0.0.1";
      int port = 6003;
      for (int i = 0; i + 1 < args.Length; i += 2) {
        switch (args[i]) {
          case "--data": data = args[i + 1]; break;
          case "--readings": readings = args[i + 1]; break;
          case "--password": password = args[i + 1]; break;
          case "--host": host = args[i + 1]; break;
          case "--port": port = int.Parse(args[i + 1]); break;
          default: Console.Error.WriteLine(Usage); return 2;
        }
      }
      if (data == null || readings == null || password == null || args.Length % 2 != 0) {
        Console.Error.WriteLine(Usage);
        return 2;
      }
      ScaleService service = new ScaleService("XpoProvider=InMemoryDataStore;Data Source=" + data, new Readings(readings), password);
      using (IpHttpServerChannel channel = new IpHttpServerChannel(host, port, service.Handle)) {
        channel.Open();
        Console.WriteLine("Scale server: {0} scale(s), listening on http://{1}:{2}/bin", service.GetScales().Length, host, port);
        ManualResetEvent stop = new ManualResetEvent(false);
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
        stop.WaitOne();
      }
      return 0;
    }
  }
}
