namespace ServiceReference1 {
    using System.Runtime.Serialization;
    using System;
    using System.ServiceModel;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://dss.nortavio.ru/services/2015/04/", ConfigurationName="ServiceReference1.IVerificationService")]
    public interface IVerificationService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/GetSignersInfo", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/GetSignersInfoResponse" +
            "")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/GetSignersInfoDssFaultF" +
            "ault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<SignersInfo> GetSignersInfoAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignature", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureRes" +
            "ponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureDssF" +
            "aultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VerificationResult> VerifySignatureAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureAll", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureAll" +
            "Response")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureAllDs" +
            "sFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResult>> VerifySignatureAllAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignatureR" +
            "esponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignatu" +
            "reDssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VerificationResult> VerifyDetachedSignatureAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "All", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "AllResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "AllDssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResult>> VerifyDetachedSignatureAllAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyGost34102001", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyGost341020" +
            "01Response")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyGost341020" +
            "01DssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VerificationResult> VerifyGost34102001Async(byte[] certificate, byte[] signature, byte[] data, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyRawSignature", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyRawSig" +
            "natureResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyRawSignatu" +
            "reDssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VerificationResult> VerifyRawSignatureAsync(byte[] certificate, byte[] signature, byte[] data, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureEx", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatu" +
            "reExResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureEx" +
            "DssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VerificationResultEx> VerifySignatureExAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureAllEx", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatu" +
            "reAllExResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifySignatureAl" +
            "lExDssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResultEx>> VerifySignatureAllExAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "Ex", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "ExResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "ExDssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VerificationResultEx> VerifyDetachedSignatureExAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "AllEx", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "AllExResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyDetachedSignature" +
            "AllExDssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResultEx>> VerifyDetachedSignatureAllExAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyCertificate", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyCertifica" +
            "teResponse")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/VerifyCertificate" +
            "DssFaultFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VerificationResult> VerifyCertificateAsync(byte[] certificate);

        [System.ServiceModel.OperationContractAttribute(Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/GetPolicy", ReplyAction="http://dss.nortavio.ru/services/2015/04/IVerificationService/GetPolicyRespon" +
            "se")]
        [System.ServiceModel.FaultContractAttribute(typeof(DssFault), Action="http://dss.nortavio.ru/services/2015/04/IVerificationService/GetPolicyDssFaul" +
            "tFault", Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
        System.Threading.Tasks.Task<VsPolicy> GetPolicyAsync();
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SignatureInfoParams", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public enum SignatureInfoParams : int {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CAdESType = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SigningTime = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LocalSigningTime = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DataToBeSigned = 3,
    }
}
