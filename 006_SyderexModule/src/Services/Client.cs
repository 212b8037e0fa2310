using System;
using System.Globalization;
using RemObjects.SDK;

namespace Syderex.Module.Services {
  public static class Client {
    private static IScaleService lscaleService;
    private static RemObjects.SDK.BinMessage lMessage;
    private static IpHttpClientChannel lClientChannel = null;

    public static string Host { get; set; } = "127.0.0.1";
    public static int Port { get; set; } = 6003;

    public static void Login() {
      if (lClientChannel == null) {
        lClientChannel = new IpHttpClientChannel();
        lMessage = new BinMessage();
        lClientChannel.TargetUrl = string.Format("http://{0}:{1}/bin", Host,Port);
        lscaleService = CoScaleService.Create(lMessage, lClientChannel);
      }
    }

    public static void Logout() {
      try {
        if (lClientChannel != null) {
          lClientChannel.Dispose();
          lMessage.Dispose();
        }
      }
      finally {
        lClientChannel = null;
        lscaleService = null;
      }
    }

    /// <summary>
    /// Each call opens its own channel and closes it afterwards, so changes to Host and Port apply
    /// from the next call.
    /// </summary>
    public static double GetNet(Guid scaleId) {
      try {
        Login();

        var result = lscaleService.GetScale(scaleId);
        // Only the first whitespace-separated token is parsed, with a dot as the decimal
        // separator whatever the culture; "12.5 kg" gives 12.5.
        return Convert.ToDouble(result.Weight.Split()[0], CultureInfo.InvariantCulture);
      }
      catch (Exception e) {
        // A failure is passed on, so it is not taken for a reading of 0.
        throw new InvalidOperationException("The scale's weight could not be read: " + e.Message, e);
      }
      finally {
        Logout();
      }
    }

    public static ScaleData[] GetScales() {
      try {
        Login();

        return lscaleService.GetScales();
      }
      finally {
        Logout();
      }
    }
  }
}
