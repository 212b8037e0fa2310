/*
 * Maps an object space to a unit of work, returned as Object.
 */
using System;
using DevExpress.ExpressApp;

namespace DevExpress.ExpressApp.Security.Adapters {
    public interface IUnitOfWorkProvider {
        Object GetUnitOfWork(IObjectSpace objectSpace);
    }
}
