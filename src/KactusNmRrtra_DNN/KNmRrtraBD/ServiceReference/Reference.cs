namespace KNmRrtraBD.ServiceReference {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmRrtraWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmRrtraWCF {
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AS_ApplyUpdatesResponse", Action="http://kactus/IKNmRrtraWCF/AS_ApplyUpdates")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AS_GetRecordsResponse", Action="http://kactus/IKNmRrtraWCF/AS_GetRecords")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AS_DataRequestResponse", Action="http://kactus/IKNmRrtraWCF/AS_DataRequest")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AS_GetProviderNamesResponse", Action="http://kactus/IKNmRrtraWCF/AS_GetProviderNames")]
        object AS_GetProviderNames();
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AS_GetParamsResponse", Action="http://kactus/IKNmRrtraWCF/AS_GetParams")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AS_RowRequestResponse", Action="http://kactus/IKNmRrtraWCF/AS_RowRequest")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AS_ExecuteResponse", Action="http://kactus/IKNmRrtraWCF/AS_Execute")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/ProgramLoginResponse", Action="http://kactus/IKNmRrtraWCF/ProgramLogin")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/GenericResponse", Action="http://kactus/IKNmRrtraWCF/Generic")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/BuscarFechaServidorResponse", Action="http://kactus/IKNmRrtraWCF/BuscarFechaServidor")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/ActualizarSalidasResponse", Action="http://kactus/IKNmRrtraWCF/ActualizarSalidas")]
        void ActualizarSalidas(string pStCodProg);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/BuscarPathProgramaArregloResponse", Action="http://kactus/IKNmRrtraWCF/BuscarPathProgramaArreglo")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/GenerarRMTResponse", Action="http://kactus/IKNmRrtraWCF/GenerarRMT")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/AsignaEmpresaResponse", Action="http://kactus/IKNmRrtraWCF/AsignaEmpresa")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
        
        [System.ServiceModel.OperationContractAttribute(ReplyAction="http://kactus/IKNmRrtraWCF/EjecutarSQLResponse", Action="http://kactus/IKNmRrtraWCF/EjecutarSQL")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
