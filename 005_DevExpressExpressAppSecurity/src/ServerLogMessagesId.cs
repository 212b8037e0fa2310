/*
 * Names the server log messages for function execution, module lookup, object and property
 * details, operation results, and application server start and stop. Two message templates come
 * last. Members take implicit values from zero upward, so inserting one before the end shifts
 * every later value.
 */
namespace DevExpress.ExpressApp.Security {
    public enum ServerLogMessagesId {
        CannotFindMethod,
        CannotFindType,
        Dictionary,
        FunctionExecutionFinished,
        FunctionExecutionStarted,
        FunctionIncorrectSyntax,
        GetModuleEmptyResult,
        GetModulesEmptyResult,
        GetModulesSuccess,
        GetModuleSuccess,
        InvalidArgumentsList,
        ModuleInfoText,
        Object,
        Objects,
        ObjectsForDelete,
        ObjectsForSave,
        ObjectTypes,
        OperationCompleted,
        OperationFailed,
        OperationRequest,
        OwnerObject,
        Properties,
        Property,
        RefPropertyName,
        StartingAppServer,
        ApplicationServerStartedRemoting,
        ApplicationServerStartedWcf,
        AppServerStopped,
        SchemeIsNotSupported,

        EmailBodyTemplate,
        OperationResultTemplate,
    }
}
