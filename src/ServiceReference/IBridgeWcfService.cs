using System.CodeDom.Compiler;
using System.ServiceModel;

namespace KNmConcnBD.ServiceReference
{
    [GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(
        Namespace = "http://kactus",
        ConfigurationName = "ServiceReference.IKNmConcnWCF",
        SessionMode = SessionMode.Required)]
    public interface IBridgeWcfService
    {
        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmConcnWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmConcnWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(
            string ProviderName,
            int Count,
            out int RecsOut,
            int Options,
            string CommandText,
            ref object[] Params,
            ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmConcnWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmConcnWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmConcnWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmConcnWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);


        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AS_Execute", ReplyAction = "http://kactus/IKNmConcnWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(
            string ProviderName,
            string CommandText, ref object Params, ref object OwnerData);


        [OperationContract(Action = "http://kactus/IKNmConcnWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmConcnWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/Generic", ReplyAction = "http://kactus/IKNmConcnWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic( object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmConcnWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmConcnWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmConcnWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(
                                        object[] pArrPrograma,
                                        string pStParams,
                                        string pStTipUsua,
                                        string pStCodUsua,
                                        out object[] pDataOUT
                                        );

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmConcnWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmConcnWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmConcnWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);


        [OperationContract(Action = "http://kactus/IKNmConcnWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmConcnWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(
                        object[] pDataIN,
                        out object[] pDataOUT,
                        out string pStError);

    }
}
