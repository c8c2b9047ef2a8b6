namespace ServiceDirectory {
	using System.Xml.Serialization;
	
	
	[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
	[System.SerializableAttribute()]
	[System.Diagnostics.DebuggerStepThroughAttribute()]
	[System.ComponentModel.DesignerCategoryAttribute("code")]
	[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="http://ws.gematik.de/conn/ServiceDirectory/v3.1")]
	[System.Xml.Serialization.XmlRootAttribute(Namespace="http://ws.gematik.de/conn/ServiceDirectory/v3.1", IsNullable=false)]
	public class ConnectorServices {
		
		private ProductInformation productInformationField;
		
		private bool tLSMandatoryField;
		
		private bool clientAutMandatoryField;
		
		private ServiceType[] serviceInformationField;
		
		[System.Xml.Serialization.XmlElementAttribute(Namespace="http://ws.gematik.de/int/version/ProductInformation/v1.1")]
		public ProductInformation ProductInformation {
			get {
				return this.productInformationField;
			}
			set {
				this.productInformationField = value;
			}
		}
		
		public bool TLSMandatory {
			get {
				return this.tLSMandatoryField;
			}
			set {
				this.tLSMandatoryField = value;
			}
		}
		
		public bool ClientAutMandatory {
			get {
				return this.clientAutMandatoryField;
			}
			set {
				this.clientAutMandatoryField = value;
			}
		}
		
		[System.Xml.Serialization.XmlArrayAttribute(Namespace="http://ws.gematik.de/conn/ServiceInformation/v2.0")]
		[System.Xml.Serialization.XmlArrayItemAttribute("Service", IsNullable=false)]
		public ServiceType[] ServiceInformation {
			get {
				return this.serviceInformationField;
			}
			set {
				this.serviceInformationField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/int/version/ProductInformation/v1.1")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://ws.gematik.de/int/version/ProductInformation/v1.1", IsNullable = false)]
    public class ProductInformation {

		private System.DateTime informationDateField;
		
		private ProductTypeInformation productTypeInformationField;
		
		private ProductIdentification productIdentificationField;
		
		private ProductMiscellaneous productMiscellaneousField;
		
		public System.DateTime InformationDate {
			get {
				return this.informationDateField;
			}
			set {
				this.informationDateField = value;
			}
		}
		
		public ProductTypeInformation ProductTypeInformation {
			get {
				return this.productTypeInformationField;
			}
			set {
				this.productTypeInformationField = value;
			}
		}
		
		public ProductIdentification ProductIdentification {
			get {
				return this.productIdentificationField;
			}
			set {
				this.productIdentificationField = value;
			}
		}
		
		public ProductMiscellaneous ProductMiscellaneous {
			get {
				return this.productMiscellaneousField;
			}
			set {
				this.productMiscellaneousField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/int/version/ProductInformation/v1.1")]
    public class ProductTypeInformation {
		
		private string productTypeField;
		
		private string productTypeVersionField;
		
		public string ProductType {
			get {
				return this.productTypeField;
			}
			set {
				this.productTypeField = value;
			}
		}
		
		public string ProductTypeVersion {
			get {
				return this.productTypeVersionField;
			}
			set {
				this.productTypeVersionField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/conn/ServiceInformation/v2.0")]
    public class WSDLLocationType {
		
		private string locationField;
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
		public string Location {
			get {
				return this.locationField;
			}
			set {
				this.locationField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/conn/ServiceInformation/v2.0")]
    public class EndpointType {
		
		private string locationField;
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
		public string Location {
			get {
				return this.locationField;
			}
			set {
				this.locationField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/conn/ServiceInformation/v2.0")]
    public class VersionType {
		
		private string abstractField;
		
		private EndpointType endpointField;
		
		private EndpointType endpointTLSField;
		
		private WSDLLocationType wSDLField;
		
		private string targetNamespaceField;
		
		private string versionField;
		
		public string Abstract {
			get {
				return this.abstractField;
			}
			set {
				this.abstractField = value;
			}
		}
		
		public EndpointType Endpoint {
			get {
				return this.endpointField;
			}
			set {
				this.endpointField = value;
			}
		}
		
		public EndpointType EndpointTLS {
			get {
				return this.endpointTLSField;
			}
			set {
				this.endpointTLSField = value;
			}
		}
		
		public WSDLLocationType WSDL {
			get {
				return this.wSDLField;
			}
			set {
				this.wSDLField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute(DataType="anyURI")]
		public string TargetNamespace {
			get {
				return this.targetNamespaceField;
			}
			set {
				this.targetNamespaceField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Version {
			get {
				return this.versionField;
			}
			set {
				this.versionField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/conn/ServiceInformation/v2.0")]
    public class ServiceType {
		
		private string abstractField;
		
		private VersionType[] versionsField;
		
		private string nameField;
		
		public string Abstract {
			get {
				return this.abstractField;
			}
			set {
				this.abstractField = value;
			}
		}
		
		[System.Xml.Serialization.XmlArrayItemAttribute("Version", IsNullable=false)]
		public VersionType[] Versions {
			get {
				return this.versionsField;
			}
			set {
				this.versionsField = value;
			}
		}
		
		[System.Xml.Serialization.XmlAttributeAttribute()]
		public string Name {
			get {
				return this.nameField;
			}
			set {
				this.nameField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/int/version/ProductInformation/v1.1")]
    public class ProductMiscellaneous {
		
		private string productVendorNameField;
		
		private string productNameField;
		
		public string ProductVendorName {
			get {
				return this.productVendorNameField;
			}
			set {
				this.productVendorNameField = value;
			}
		}
		
		public string ProductName {
			get {
				return this.productNameField;
			}
			set {
				this.productNameField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/int/version/ProductInformation/v1.1")]
    public class ProductVersionLocal {
		
		private string hWVersionField;
		
		private string fWVersionField;
		
		public string HWVersion {
			get {
				return this.hWVersionField;
			}
			set {
				this.hWVersionField = value;
			}
		}
		
		public string FWVersion {
			get {
				return this.fWVersionField;
			}
			set {
				this.fWVersionField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/int/version/ProductInformation/v1.1")]
    public class ProductVersion {
		
		private object itemField;
		
		[System.Xml.Serialization.XmlElementAttribute("Central", typeof(string))]
		[System.Xml.Serialization.XmlElementAttribute("Local", typeof(ProductVersionLocal))]
		public object Item {
			get {
				return this.itemField;
			}
			set {
				this.itemField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/int/version/ProductInformation/v1.1")]
    public class ProductIdentification {
		
		private string productVendorIDField;
		
		private string productCodeField;
		
		private ProductVersion productVersionField;
		
		public string ProductVendorID {
			get {
				return this.productVendorIDField;
			}
			set {
				this.productVendorIDField = value;
			}
		}
		
		public string ProductCode {
			get {
				return this.productCodeField;
			}
			set {
				this.productCodeField = value;
			}
		}
		
		public ProductVersion ProductVersion {
			get {
				return this.productVersionField;
			}
			set {
				this.productVersionField = value;
			}
		}
	}

    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.8.3928.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://ws.gematik.de/conn/ServiceInformation/v2.0")]
    [System.Xml.Serialization.XmlRootAttribute("ServiceInformation", Namespace="http://ws.gematik.de/conn/ServiceInformation/v2.0", IsNullable=false)]
    public class ServicesType {
		
		private ServiceType[] serviceField;
		
		[System.Xml.Serialization.XmlElementAttribute("Service")]
		public ServiceType[] Service {
			get {
				return this.serviceField;
			}
			set {
				this.serviceField = value;
			}
		}
	}
}
