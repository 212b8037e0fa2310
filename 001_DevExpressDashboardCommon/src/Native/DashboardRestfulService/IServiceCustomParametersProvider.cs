/*
 * Receives a dashboard id and a parameter list and returns a List<IParameter>.
 */
using DevExpress.Data;
using System.Collections.Generic;

namespace DevExpress.DashboardCommon.Native.DashboardRestfulService {
    public interface IServiceCustomParametersProvider {
        List<IParameter> CustomizeParameters(string dashboardId, List<IParameter> parameters);
    }
}
