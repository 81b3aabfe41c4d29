using System;
using System.ServiceModel;

namespace ComBridge.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(
        Namespace = "http://kactus",
        ConfigurationName = "ServiceReference.IKNmLorlenorWCF",
        SessionMode = SessionMode.Required)]
    public interface IAppServerService
    {
        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IKNmLorlenorWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AS_GetRecords", ReplyAction = "http://kactus/IKNmLorlenorWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AS_DataRequest", ReplyAction = "http://kactus/IKNmLorlenorWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_DataRequest(string ProviderName, object[] Data);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IKNmLorlenorWCF/AS_GetProviderNamesResponse")]
        Object AS_GetProviderNames();

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AS_GetParams", ReplyAction = "http://kactus/IKNmLorlenorWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_GetParams(string ProviderName, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AS_RowRequest", ReplyAction = "http://kactus/IKNmLorlenorWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(object[]))]
        Object AS_RowRequest(string ProviderName, Object Row, int RequestType, ref Object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AS_Execute", ReplyAction = "http://kactus/IKNmLorlenorWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/ProgramLogin", ReplyAction = "http://kactus/IKNmLorlenorWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/Generic", ReplyAction = "http://kactus/IKNmLorlenorWCF/GenericResponse")]
        [ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IKNmLorlenorWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/ActualizarSalidas", ReplyAction = "http://kactus/IKNmLorlenorWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IKNmLorlenorWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/GenerarRMT", ReplyAction = "http://kactus/IKNmLorlenorWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/AsignaEmpresa", ReplyAction = "http://kactus/IKNmLorlenorWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [OperationContract(Action = "http://kactus/IKNmLorlenorWCF/EjecutarSQL", ReplyAction = "http://kactus/IKNmLorlenorWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
