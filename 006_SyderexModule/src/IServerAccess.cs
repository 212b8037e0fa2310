/*
 * Exposes a scale service through synchronous and asynchronous interfaces.
 */
using RemObjects.SDK.Server;

namespace Syderex.Module {

  internal interface IServerAccess {
    IScaleService ScaleService {
      get;
    }
    IScaleService_Async ScaleServiceAsync {
      get;
    }
  }

}
