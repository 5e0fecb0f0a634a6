namespace ServiceReference1
{
    using System.Runtime.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SignersInfo", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class SignersInfo : object
    {
        
        private AdditionalSignedDocumentInfo AdditionalInfoField;
        
        private System.Collections.Generic.List<SignerInfo> SignerInfoListField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public AdditionalSignedDocumentInfo AdditionalInfo
        {
            get
            {
                return this.AdditionalInfoField;
            }
            set
            {
                this.AdditionalInfoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<SignerInfo> SignerInfoList
        {
            get
            {
                return this.SignerInfoListField;
            }
            set
            {
                this.SignerInfoListField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="AdditionalSignedDocumentInfo", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class AdditionalSignedDocumentInfo : object
    {
        
        private byte[] ContentField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] Content
        {
            get
            {
                return this.ContentField;
            }
            set
            {
                this.ContentField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SignerInfo", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class SignerInfo : object
    {
        
        private string IdField;
        
        private int IndexField;
        
        private string ParentIdField;
        
        private System.Collections.Generic.Dictionary<CertificateInfoParams, string> SignerCertificateInfoField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Id
        {
            get
            {
                return this.IdField;
            }
            set
            {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Index
        {
            get
            {
                return this.IndexField;
            }
            set
            {
                this.IndexField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ParentId
        {
            get
            {
                return this.ParentIdField;
            }
            set
            {
                this.ParentIdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<CertificateInfoParams, string> SignerCertificateInfo
        {
            get
            {
                return this.SignerCertificateInfoField;
            }
            set
            {
                this.SignerCertificateInfoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="DssFault", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class DssFault : object
    {
        
        private string MessageField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get
            {
                return this.MessageField;
            }
            set
            {
                this.MessageField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="VerificationResult", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class VerificationResult : object
    {
        
        private string MessageField;
        
        private bool ResultField;
        
        private byte[] SignerCertificateField;
        
        private System.Collections.Generic.Dictionary<CertificateInfoParams, string> SignerCertificateInfoField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get
            {
                return this.MessageField;
            }
            set
            {
                this.MessageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Result
        {
            get
            {
                return this.ResultField;
            }
            set
            {
                this.ResultField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] SignerCertificate
        {
            get
            {
                return this.SignerCertificateField;
            }
            set
            {
                this.SignerCertificateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<CertificateInfoParams, string> SignerCertificateInfo
        {
            get
            {
                return this.SignerCertificateInfoField;
            }
            set
            {
                this.SignerCertificateInfoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="VerificationResultEx", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class VerificationResultEx : object
    {
        
        private string MessageField;
        
        private bool ResultField;
        
        private System.Collections.Generic.Dictionary<SignatureInfoParams, string> SignatureInfoField;
        
        private byte[] SignerCertificateField;
        
        private System.Collections.Generic.Dictionary<CertificateInfoParams, string> SignerCertificateInfoField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Message
        {
            get
            {
                return this.MessageField;
            }
            set
            {
                this.MessageField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool Result
        {
            get
            {
                return this.ResultField;
            }
            set
            {
                this.ResultField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<SignatureInfoParams, string> SignatureInfo
        {
            get
            {
                return this.SignatureInfoField;
            }
            set
            {
                this.SignatureInfoField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public byte[] SignerCertificate
        {
            get
            {
                return this.SignerCertificateField;
            }
            set
            {
                this.SignerCertificateField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.Dictionary<CertificateInfoParams, string> SignerCertificateInfo
        {
            get
            {
                return this.SignerCertificateInfoField;
            }
            set
            {
                this.SignerCertificateInfoField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="VsPolicy", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class VsPolicy : object
    {
        
        private System.Collections.Generic.List<SignatureType> AllowedSignatureTypesField;
        
        private System.Collections.Generic.List<SignatureTypeDescription> SignatureDescriptionsField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<SignatureType> AllowedSignatureTypes
        {
            get
            {
                return this.AllowedSignatureTypesField;
            }
            set
            {
                this.AllowedSignatureTypesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<SignatureTypeDescription> SignatureDescriptions
        {
            get
            {
                return this.SignatureDescriptionsField;
            }
            set
            {
                this.SignatureDescriptionsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="SignatureTypeDescription", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public partial class SignatureTypeDescription : object
    {
        
        private System.Collections.Generic.List<string> FileExtensionsField;
        
        private SignatureType SignatureTypeField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.Generic.List<string> FileExtensions
        {
            get
            {
                return this.FileExtensionsField;
            }
            set
            {
                this.FileExtensionsField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SignatureType SignatureType
        {
            get
            {
                return this.SignatureTypeField;
            }
            set
            {
                this.SignatureTypeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="CertificateInfoParams", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public enum CertificateInfoParams
    {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SubjectName,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        IssuerName,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotAfter,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotBefore,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SerialNumber,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Thumbprint,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        KeyIdentifier,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SignatureType", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public enum SignatureType
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    [System.Runtime.Serialization.DataContractAttribute(Name="VerifyParams", Namespace="http://dss.nortavio.ru/services/schemas/2014/06/")]
    public enum VerifyParams
    {
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public interface IVerificationServiceChannel : IVerificationService, System.ServiceModel.IClientChannel
    {
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.0.2")]
    public partial class VerificationServiceClient : System.ServiceModel.ClientBase<IVerificationService>, IVerificationService
    {
        
        /// <summary>
        /// Реализуйте этот частичный метод для настройки конечной точки службы.
        /// </summary>
        /// <param name="serviceEndpoint">Конечная точка, которая настраивается</param>
        /// <param name="clientCredentials">Учетные данные конечной точки клиента</param>
        static partial void ConfigureEndpoint(System.ServiceModel.Description.ServiceEndpoint serviceEndpoint, System.ServiceModel.Description.ClientCredentials clientCredentials);
        
        /// <summary>
        /// Создайте новый объект "VerificationServiceClient".
        /// </summary>
        /// <param name="endpointConfiguration">Конфигурация конечной точки</param>
        public VerificationServiceClient(EndpointConfiguration endpointConfiguration) : 
                base(VerificationServiceClient.GetBindingForEndpoint(endpointConfiguration), VerificationServiceClient.GetEndpointAddress(endpointConfiguration))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        /// <summary>
        /// Создайте новый объект "VerificationServiceClient".
        /// </summary>
        /// <param name="endpointConfiguration">Конфигурация конечной точки</param>
        /// <param name="remoteAddress">Удаленный адрес</param>
        public VerificationServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress) : 
                base(VerificationServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress))
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        /// <summary>
        /// Создайте новый объект "VerificationServiceClient".
        /// </summary>
        /// <param name="endpointConfiguration">Конфигурация конечной точки</param>
        /// <param name="remoteAddress">Удаленный адрес</param>
        public VerificationServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(VerificationServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress)
        {
            this.Endpoint.Name = endpointConfiguration.ToString();
            ConfigureEndpoint(this.Endpoint, this.ClientCredentials);
        }
        
        /// <summary>
        /// Создайте новый объект "VerificationServiceClient".
        /// </summary>
        public VerificationServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress)
        {
        }
        
        public System.Threading.Tasks.Task<SignersInfo> GetSignersInfoAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.GetSignersInfoAsync(signatureType, document, verifyParams);
        }
        
        public System.Threading.Tasks.Task<VerificationResult> VerifySignatureAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifySignatureAsync(signatureType, document, verifyParams);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResult>> VerifySignatureAllAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifySignatureAllAsync(signatureType, document, verifyParams);
        }
        
        public System.Threading.Tasks.Task<VerificationResult> VerifyDetachedSignatureAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifyDetachedSignatureAsync(signatureType, document, signature, verifyParams);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResult>> VerifyDetachedSignatureAllAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifyDetachedSignatureAllAsync(signatureType, document, signature, verifyParams);
        }
        
        public System.Threading.Tasks.Task<VerificationResult> VerifyGost34102001Async(byte[] certificate, byte[] signature, byte[] data, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifyGost34102001Async(certificate, signature, data, verifyParams);
        }
        
        public System.Threading.Tasks.Task<VerificationResult> VerifyRawSignatureAsync(byte[] certificate, byte[] signature, byte[] data, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifyRawSignatureAsync(certificate, signature, data, verifyParams);
        }
        
        public System.Threading.Tasks.Task<VerificationResultEx> VerifySignatureExAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifySignatureExAsync(signatureType, document, verifyParams);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResultEx>> VerifySignatureAllExAsync(SignatureType signatureType, byte[] document, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifySignatureAllExAsync(signatureType, document, verifyParams);
        }
        
        public System.Threading.Tasks.Task<VerificationResultEx> VerifyDetachedSignatureExAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifyDetachedSignatureExAsync(signatureType, document, signature, verifyParams);
        }
        
        public System.Threading.Tasks.Task<System.Collections.Generic.List<VerificationResultEx>> VerifyDetachedSignatureAllExAsync(SignatureType signatureType, byte[] document, byte[] signature, System.Collections.Generic.Dictionary<VerifyParams, string> verifyParams)
        {
            return base.Channel.VerifyDetachedSignatureAllExAsync(signatureType, document, signature, verifyParams);
        }
        
        public System.Threading.Tasks.Task<VerificationResult> VerifyCertificateAsync(byte[] certificate)
        {
            return base.Channel.VerifyCertificateAsync(certificate);
        }
        
        public System.Threading.Tasks.Task<VsPolicy> GetPolicyAsync()
        {
            return base.Channel.GetPolicyAsync();
        }

        public virtual System.Threading.Tasks.Task OpenAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }

        public virtual System.Threading.Tasks.Task CloseAsync()
        {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginClose(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndClose));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService1))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService12))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                return result;
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService11))
            {
                System.ServiceModel.BasicHttpBinding result = new System.ServiceModel.BasicHttpBinding();
                result.MaxBufferSize = int.MaxValue;
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.BasicHttpSecurityMode.Transport;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Не удалось найти конечную точку с именем \"{0}\".", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration)
        {
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService))
            {
                return new System.ServiceModel.EndpointAddress("http://dss.nortavio.ru/Verify/service.svc");
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService1))
            {
                return new System.ServiceModel.EndpointAddress("https://dss.nortavio.ru/Verify/service.svc");
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService12))
            {
                return new System.ServiceModel.EndpointAddress("http://dss.nortavio.ru/Verify/service.svc");
            }
            if ((endpointConfiguration == EndpointConfiguration.BasicHttpBinding_IVerificationService11))
            {
                return new System.ServiceModel.EndpointAddress("https://dss.nortavio.ru/Verify/service.svc");
            }
            throw new System.InvalidOperationException(string.Format("Не удалось найти конечную точку с именем \"{0}\".", endpointConfiguration));
        }
        
        public enum EndpointConfiguration
        {
            
            BasicHttpBinding_IVerificationService,
            
            BasicHttpBinding_IVerificationService1,
            
            BasicHttpBinding_IVerificationService12,
            
            BasicHttpBinding_IVerificationService11,
        }
    }
}
