namespace KAcTiprgBD.ServiceReference {
    using System;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKAcTiprgWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKAcTiprgWCF
    {      
        #region ADO

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKAcTiprgWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref System.Object OwnerData);
       
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AS_GetRecords", ReplyAction="http://kactus/IKAcTiprgWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetRecords(string ProviderName, int Count,out int RecsOut,int Options, string CommandText, ref object[] Params, ref object OwnerData);  

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AS_DataRequest", ReplyAction="http://kactus/IKAcTiprgWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_DataRequest(string ProviderName, object[] Data);
       
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKAcTiprgWCF/AS_GetProviderNamesResponse")]        
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AS_GetParams", ReplyAction="http://kactus/IKAcTiprgWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_GetParams(string ProviderName, ref object OwnerData);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AS_RowRequest", ReplyAction="http://kactus/IKAcTiprgWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AS_Execute", ReplyAction="http://kactus/IKAcTiprgWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData);

        #endregion ADO

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/ProgramLogin", ReplyAction="http://kactus/IKAcTiprgWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/Generic", ReplyAction="http://kactus/IKAcTiprgWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKAcTiprgWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/ActualizarSalidas", ReplyAction="http://kactus/IKAcTiprgWCF/ActualizarSalidasResponse")]       
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKAcTiprgWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/GenerarRMT", ReplyAction="http://kactus/IKAcTiprgWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int GenerarRMT(object[] pDataIN); 
       
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/AsignaEmpresa", ReplyAction="http://kactus/IKAcTiprgWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);
       
        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKAcTiprgWCF/EjecutarSQL", ReplyAction="http://kactus/IKAcTiprgWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownType(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);       
      
    }
}
