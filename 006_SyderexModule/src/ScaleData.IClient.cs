using System.Reflection;
using RemObjects.SDK;
using RemObjects.SDK.Types;

namespace Syderex.Module {
}
