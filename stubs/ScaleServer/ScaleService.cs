// Stand-in for the scale server's ScaleService: the scales of the application's data file with the readings file's weights.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using RemObjects.SDK;
using Syderex.Module;
using Syderex.Module.BusinessObjects;

namespace ScaleServer {
  /// <summary>
  /// The scales are the ScaleDefinition records (Oid, Name) of the data file, read at start and again on Refresh. Each
  /// scale's Weight is its line in the readings file. ZeroScale and Reboot need the server's password; a wrong one answers
  /// false, and a scale the server does not know is an error sent back to the client.
  /// </summary>
  public class ScaleService : IScaleService {
    readonly IDataLayer dataLayer;
    readonly Readings readings;
    readonly string password;
    List<KeyValuePair<Guid, string>> scales = new List<KeyValuePair<Guid, string>>();

    public ScaleService(string connectionString, Readings readings, string password) {
      dataLayer = XpoDefault.GetDataLayer(connectionString, AutoCreateOption.None);
      this.readings = readings;
      this.password = password;
      Refresh();
    }

    public ScaleData[] GetScales() {
      return scales.Select(scale => Describe(scale.Key, scale.Value)).ToArray();
    }

    public ScaleData GetScale(Guid Scale) {
      return Describe(Scale, FindName(Scale));
    }

    public bool ZeroScale(Guid Scale, string Password) {
      string name = FindName(Scale);
      if (Password != password) return false;
      string[] parts = readings.Get(name).Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
      readings.Set(name, "0 " + (parts.Length > 1 ? parts[1] : "kg"));
      return true;
    }

    public bool Reboot(Guid Scale, string Password) {
      FindName(Scale);
      return Password == password;
    }

    /// <summary>Reads the scale list again from the data file (the store loads the file again when it has changed).</summary>
    public void Refresh() {
      List<KeyValuePair<Guid, string>> found = new List<KeyValuePair<Guid, string>>();
      using (UnitOfWork unitOfWork = new UnitOfWork(dataLayer)) {
        foreach (ScaleDefinition scale in unitOfWork.GetObjects(unitOfWork.GetClassInfo(typeof(ScaleDefinition)), null))
          found.Add(new KeyValuePair<Guid, string>(scale.Oid, scale.Name));
      }
      scales = found;
    }

    /// <summary>Runs one request on this service and writes its result as "Result" into the reply.</summary>
    public void Handle(Message request, Message reply) {
      if (request.LibraryName != "ScaleLibrary" || request.InterfaceName != "ScaleService")
        throw new NotSupportedException(string.Format("Unknown service {0}.{1}.", request.LibraryName, request.InterfaceName));
      switch (request.MessageName) {
        case "GetScales":
          reply.Write("Result", GetScales(), typeof(ScaleData[]), StreamingFormat.Default);
          break;
        case "GetScale":
          reply.Write("Result", GetScale(request.ReadGuid("Scale")), typeof(ScaleData), StreamingFormat.Default);
          break;
        case "ZeroScale":
          reply.WriteBoolean("Result", ZeroScale(request.ReadGuid("Scale"), request.ReadAnsiString("Password")));
          break;
        case "Reboot":
          reply.WriteBoolean("Result", Reboot(request.ReadGuid("Scale"), request.ReadAnsiString("Password")));
          break;
        case "Refresh":
          Refresh();
          break;
        default:
          throw new NotSupportedException("Unknown method ScaleService." + request.MessageName + ".");
      }
    }

    string FindName(Guid oid) {
      foreach (KeyValuePair<Guid, string> scale in scales)
        if (scale.Key == oid) return scale.Value;
      throw new ArgumentException("Unknown scale " + oid + ".");
    }

    ScaleData Describe(Guid oid, string name) {
      return new ScaleData { Oid = oid, Name = name, Description = string.Empty, Weight = readings.Get(name), ShowReboot = true, ShowZero = true };
    }
  }
}
