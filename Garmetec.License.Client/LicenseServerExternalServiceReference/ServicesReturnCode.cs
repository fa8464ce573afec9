namespace Garmetec.License.Client.LicenseServerExternalServiceReference {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "3.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ServicesReturnCode", Namespace="http://schemas.datacontract.org/2004/07/Garmetec.License.Server.Common")]
    public enum ServicesReturnCode : byte {
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Success = 0,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        Failed = 1,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidInputData = 2,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidType = 3,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UnsupportedType = 4,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ValueOutOfRange = 5,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        DateOutOfRange = 6,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidRangeLimit = 7,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        StringLengthOutOfRange = 8,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidNameFormat = 9,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidModelNumberFormat = 10,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidLoginFormat = 11,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServerConnectionFailed = 12,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ServerVerificationFailed = 13,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        WcfException = 14,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalUserNotFound = 15,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InternalUserAlreadyExists = 16,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidAdminCredentials = 17,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InsufficientAccessLevel = 18,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidCustomerCredentials = 19,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CustomerAccountNotFound = 20,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CustomerAccountDisabled = 21,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivationKeyNotFound = 22,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivationKeyAlreadyExists = 23,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidActivationKeyString = 24,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MustSpecifyAnAccountOrActivationKey = 25,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ActivationKeyDisabled = 26,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ParameterNotFound = 27,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ParameterAlreadyExists = 28,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ParameterIsNotUserConfigurable = 29,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ParameterOverrideAlreadyExists = 30,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductNotFound = 31,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductAlreadyExists = 32,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductEditionNotFound = 33,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductEditionAlreadyExists = 34,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BundleNotFound = 35,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BundleAlreadyExists = 36,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        BundleDisabled = 37,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductQuantityNotFound = 38,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductQuantityAlreadyExists = 39,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductReleaseNotFound = 40,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductReleaseAlreadyExists = 41,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SchemaVersionNotFound = 42,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        SchemaVersionAlreadyExists = 43,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ThirdParyLicenseNotFound = 44,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ThirdParyLicenseAlreadyExists = 45,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InsufficientThirdPartyLicenses = 46,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResellerNotFound = 47,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ResellerAlreadyExists = 48,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseNotFound = 49,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseAlreadyExists = 50,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseMismatch = 51,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseAlreadyActivated = 52,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseNotCurrentlyActivated = 53,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MaximumLicenseReturnsExhausted = 54,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MaximumLicenseRecoversExhausted = 55,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseNotAssignedToAnAccount = 56,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseAndAccountMismatch = 57,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseAndActivationKeyMismatch = 58,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseAndRequestedProductEditionMismatch = 59,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        NoServiceContractDefined = 60,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        ProductReleaseNotSupportedByServiceContract = 61,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseFeatureDefinitionNotFound = 62,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        LicenseFeatureValueNotFound = 63,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidMachineLockConfiguration = 64,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        MachineLockRequirementsNotMet = 65,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        UpgradeRequestMachineLockMismatch = 66,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidLicenseDocument = 67,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        InvalidRequestDocument = 68,
        
        [System.Runtime.Serialization.EnumMemberAttribute()]
        CannotSetLicenseStateToActivatedWithoutLicenseDocuments = 69,
    }
}
