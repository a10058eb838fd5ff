namespace KNmCtrasBD.ServiceReference {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://kactus", ConfigurationName="ServiceReference.IKNmCtrasWCF", SessionMode=System.ServiceModel.SessionMode.Required)]
    public interface IKNmCtrasWCF {

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AS_ApplyUpdates", ReplyAction="http://kactus/IKNmCtrasWCF/AS_ApplyUpdatesResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Object AS_ApplyUpdates(string ProviderName, System.Object Delta, int MaxErrors, out int ErrorCount, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AS_GetRecords", ReplyAction="http://kactus/IKNmCtrasWCF/AS_GetRecordsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref System.Object[] Params, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AS_DataRequest", ReplyAction="http://kactus/IKNmCtrasWCF/AS_DataRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Object AS_DataRequest(string ProviderName, System.Object[] Data);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AS_GetProviderNames", ReplyAction="http://kactus/IKNmCtrasWCF/AS_GetProviderNamesResponse")]
        System.Object AS_GetProviderNames();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AS_GetParams", ReplyAction="http://kactus/IKNmCtrasWCF/AS_GetParamsResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Object AS_GetParams(string ProviderName, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AS_RowRequest", ReplyAction="http://kactus/IKNmCtrasWCF/AS_RowRequestResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        System.Object AS_RowRequest(string ProviderName, System.Object Row, int RequestType, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AS_Execute", ReplyAction="http://kactus/IKNmCtrasWCF/AS_ExecuteResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AS_Execute(string ProviderName, string CommandText, ref System.Object Params, ref System.Object OwnerData);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/ProgramLogin", ReplyAction="http://kactus/IKNmCtrasWCF/ProgramLoginResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/Generic", ReplyAction="http://kactus/IKNmCtrasWCF/GenericResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int Generic(object[] pDataIN, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/BuscarFechaServidor", ReplyAction="http://kactus/IKNmCtrasWCF/BuscarFechaServidorResponse")]
        System.DateTime BuscarFechaServidor();

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/ActualizarSalidas", ReplyAction="http://kactus/IKNmCtrasWCF/ActualizarSalidasResponse")]
        void ActualizarSalidas(string pStCodProg);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/BuscarPathProgramaArreglo", ReplyAction="http://kactus/IKNmCtrasWCF/BuscarPathProgramaArregloResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/GenerarRMT", ReplyAction="http://kactus/IKNmCtrasWCF/GenerarRMTResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int GenerarRMT(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/AsignaEmpresa", ReplyAction="http://kactus/IKNmCtrasWCF/AsignaEmpresaResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        void AsignaEmpresa(object[] pDataIN);

        [System.ServiceModel.OperationContractAttribute(Action="http://kactus/IKNmCtrasWCF/EjecutarSQL", ReplyAction="http://kactus/IKNmCtrasWCF/EjecutarSQLResponse")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(object[]))]
        int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError);
    }
}
