using System;
using System.ServiceModel;
using Midas;

namespace ObteMex.ServiceReference
{
    [System.CodeDom.Compiler.GeneratedCode("System.ServiceModel", "4.0.0.0")]
    [ServiceContract(Namespace = "http://kactus",
                    ConfigurationName = "ServiceReference.IGarteLorWCF",
                    SessionMode = SessionMode.Required)]
    public interface IGarteLorWCF
    {
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AS_ApplyUpdates", ReplyAction = "http://kactus/IGarteLorWCF/AS_ApplyUpdatesResponse")]
        [ServiceKnownType(typeof(Object[]))] 
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AS_GetRecords", ReplyAction = "http://kactus/IGarteLorWCF/AS_GetRecordsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AS_DataRequest", ReplyAction = "http://kactus/IGarteLorWCF/AS_DataRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AS_GetProviderNames", ReplyAction = "http://kactus/IGarteLorWCF/AS_GetProviderNamesResponse")]
        object AS_GetProviderNames();
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AS_GetParams", ReplyAction = "http://kactus/IGarteLorWCF/AS_GetParamsResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AS_RowRequest", ReplyAction = "http://kactus/IGarteLorWCF/AS_RowRequestResponse")]
        [ServiceKnownType(typeof(Object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AS_Execute", ReplyAction = "http://kactus/IGarteLorWCF/AS_ExecuteResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AS_Execute(string ProviderName, String CommandText, ref object Params, ref object OwnerData);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/ProgramLogin", ReplyAction = "http://kactus/IGarteLorWCF/ProgramLoginResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 ProgramLogin(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/Generic", ReplyAction = "http://kactus/IGarteLorWCF/GenericResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 Generic(Object[] pDataIN, out Object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/BuscarFechaServidor", ReplyAction = "http://kactus/IGarteLorWCF/BuscarFechaServidorResponse")]
        DateTime BuscarFechaServidor();
        [OperationContract(Action = "http://kactus/IGarteLorWCF/ActualizarSalidas", ReplyAction = "http://kactus/IGarteLorWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(String pStCodProg);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/BuscarPathProgramaArreglo", ReplyAction = "http://kactus/IGarteLorWCF/BuscarPathProgramaArregloResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void BuscarPathProgramaArreglo(Object[] pArrPrograma, String pStParams, String pStTipUsua, String pStCodUsua, out object[] pDataOUT);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/GenerarRMT", ReplyAction = "http://kactus/IGarteLorWCF/GenerarRMTResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 GenerarRMT(Object[] pDataIN);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/AsignaEmpresa", ReplyAction = "http://kactus/IGarteLorWCF/AsignaEmpresaResponse")]
        [ServiceKnownType(typeof(Object[]))]
        void AsignaEmpresa(Object[] pDataIN);
        [OperationContract(Action = "http://kactus/IGarteLorWCF/EjecutarSQL", ReplyAction = "http://kactus/IGarteLorWCF/EjecutarSQLResponse")]
        [ServiceKnownType(typeof(Object[]))]
        Int32 EjecutarSQL(Object[] pDataIN, out Object[] pDataOUT, out String pStError);
    }
}
