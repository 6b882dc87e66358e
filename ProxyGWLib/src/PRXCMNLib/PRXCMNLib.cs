/*
 * Declares the COM interop surface shared by the proxy libraries: enums and [ComImport] interfaces
 * that map by GUID and DISPID onto native objects, so none of these members has a managed body.
 * Collection interfaces expose their contents only through a DISPID -4 GetEnumerator that is
 * marshaled into a .NET IEnumerator, so callers walk them with foreach and cast each item.
 * Certificate errors tie several types together: IProxyCertError pairs an IProxyEncodedCert with
 * an HRESULT and a CertErrorAction that can be read or set. IProxySecurity2 extends IProxySecurity
 * with a security descriptor and access-right lookups.
 */
namespace PRXCMNLib {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Reflection;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;
    using System.Runtime.InteropServices.ComTypes;
    
    
    /// <summary>
    /// Values cross to the native side as plain integers through IProxyUserModeProfile.imageType,
    /// so the numbers, starting at 1, must stay as they are; 0 has no named member.
    /// </summary>
    public enum UserModeImageType {
        
        imagetypeJPEG = 1,
        
        imagetypeHDPhoto = 2,
        
        imagetypeJPEG2000 = 3,
        
        imagetypeHextile = 4,
        
        imagetypeBMP = 5,
        
        imagetypeBMPXOR = 6,
    }
    
    /// <summary>
    /// Read through IProxyAccessRight.rightType; the two nonzero members are single bits (0x10000
    /// and 0x20000), and the numbers must match the ones the native object returns.
    /// </summary>
    public enum ProxyAccessRightType {
        
        PROXY_ACCESS_DESCRIPTION = 0,
        
        PROXY_ACCESS_SPECIFIC = 65536,
        
        PROXY_ACCESS_GENERAL = 131072,
    }
    
    /// <summary>
    /// ComImport with a Guid binds this interface to the native object by its IID, and each DispId
    /// must match the type library entry for a call to reach the right member.
    /// </summary>
    [ComImportAttribute()]
    [GuidAttribute("D1290CD8-156A-11D4-8356-00105A6BC646")]
    public interface IProxyAccessRight {
        
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string name { get; }
        
        [DispId(2)]
        int bitmask { get; }
        
        [DispId(3)]
        ProxyAccessRightType rightType { get; }
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290CD9-156A-11D4-8356-00105A6BC646")]
    [DefaultMemberAttribute("Item")]
    public interface IProxyAccessRights : IEnumerable {
        
        /// <summary>
        /// DISPID -4 is the standard COM enumeration member. The custom marshaler wraps the native
        /// IEnumVARIANT as an IEnumerator so foreach works, and new hides IEnumerable.GetEnumerator
        /// so this attributed declaration is the one used.
        /// </summary>
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cus" +
            "tomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290C24-156A-11D4-8356-00105A6BC646")]
    public interface IProxyEncodedCert {
        
        [DispId(1)]
        int encoding { get; [param: In()]
        set; }
        
        /// <summary>
        /// Marshaled as a SAFEARRAY of unsigned bytes, like thumbprint below; each setter takes the
        /// whole array at once.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        byte[] data { get; [param: In()]
        set; }
        
        [DispId(3)]
        [return: MarshalAs(UnmanagedType.SafeArray, SafeArraySubType=VarEnum.VT_UI1)]
        byte[] thumbprint { get; [param: In()]
        set; }
        
        [DispId(4)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string name { get; [param: In()]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290C25-156A-11D4-8356-00105A6BC646")]
    public interface IProxyCertError {
        
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IProxyEncodedCert cert { get; [param: In()]
        [param: MarshalAs(UnmanagedType.Interface)]
        set; }
        
        /// <summary>
        /// UnmanagedType.Error marshals this int as an HRESULT, so failure codes read as negative
        /// numbers; for example, 0x80004005 reads as -2147467259.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Error)]
        int error { get; [param: In()]
        [param: MarshalAs(UnmanagedType.Error)]
        set; }

        /// <summary>
        /// The integer values of CertErrorAction are what cross to the native object, so reordering
        /// that enum changes what the native object receives.
        /// </summary>
        [DispId(3)]
        CertErrorAction action { get; [param: In()]
        set; }
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290B7D-156A-11D4-8356-00105A6BC646")]
    [DefaultMemberAttribute("license")]
    public interface IProxyLicense {

        /// <summary>
        /// DispId 0 is the COM default value, which matches DefaultMember("license"), so a
        /// late-bound caller that reads the object itself gets this string.
        /// </summary>
        [DispId(0)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string license { get; }
        
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string description { get; }
        
        
        [DispId(100)]
        void deleteLicense();
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290B84-156A-11D4-8356-00105A6BC646")]
    public interface IProxyLicenseSummary {
        
        [DispId(4)]
        int isLicenseValid { get; }
        
        [DispId(5)]
        int isTrialLicense { get; }
        
        [DispId(7)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string trialInfo { get; }
        
        [DispId(100)]
        int checkCapability([In()] int lType);
        
        [DispId(101)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IProxyLicenses getLicenses();

        [DispId(102)]
        void addLicense([In()] [MarshalAs(UnmanagedType.BStr)] string bstrLicense);
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290B7E-156A-11D4-8356-00105A6BC646")]
    [DefaultMemberAttribute("Item")]
    public interface IProxyLicenses : IEnumerable {
        
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cus" +
            "tomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290B81-156A-11D4-8356-00105A6BC646")]
    public interface IProxySecurity {
        
        [DispId(1)]
        int maxAccess { get; }
    }

    [ComImportAttribute()]
    [GuidAttribute("D1290CD7-156A-11D4-8356-00105A6BC646")]
    public interface IProxySecurity2 : IProxySecurity {

        /// <summary>
        /// ComImport interfaces do not inherit their base's vtable slots, so maxAccess is declared
        /// again here, first, to keep the slot order the native interface expects; removing or
        /// moving it would shift every later call.
        /// </summary>
        [DispId(1)]
        new int maxAccess { get; }

        /// <summary>
        /// UnmanagedType.Struct marshals the object as a VARIANT, so the descriptor is exchanged in
        /// whatever variant form the native side produces or accepts.
        /// </summary>
        [DispId(2)]
        [return: MarshalAs(UnmanagedType.Struct)]
        object sd { get; [param: In()]
        [param: MarshalAs(UnmanagedType.Struct)]
        set; }

        [DispId(0x60030000)]
        [return: MarshalAs(UnmanagedType.Interface)]
        IProxyAccessRights GetProxyAccessRights();

        [DispId(0x60030001)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string GetNameForPermissions([In()] int dwPermissions);
    }
 
    [ComImportAttribute()]
    [GuidAttribute("D1290B73-156A-11D4-8356-00105A6BC646")]
    public interface IProxyVersion {
        
        [DispId(1)]
        int major { get; }
        
        [DispId(2)]
        int minor { get; }
        
        [DispId(3)]
        int revision { get; }
        
        [DispId(4)]
        int buildNo { get; }
        
        [DispId(5)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string version { get; }
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290B83-156A-11D4-8356-00105A6BC646")]
    [DefaultMemberAttribute("Item")]
    public interface IProxyProtocolDescriptors : IEnumerable {
        
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cus" +
            "tomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290C78-156A-11D4-8356-00105A6BC646")]
    public interface IProxyUserModeProfile {
        
        [DispId(99)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string profileKey { get; [param: In()]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
        
        [DispId(1)]
        [return: MarshalAs(UnmanagedType.BStr)]
        string description { get; [param: In()]
        [param: MarshalAs(UnmanagedType.BStr)]
        set; }
        
        /// <summary>
        /// An int with no named UserModeImageType member still passes through this property,
        /// because enums are not range-checked when they are marshaled.
        /// </summary>
        [DispId(2)]
        UserModeImageType imageType { get; [param: In()]
        set; }
        
        [DispId(3)]
        int imageQuality { get; [param: In()]
        set; }
        
        [DispId(4)]
        int fgPollingFrequency { get; [param: In()]
        set; }
        
        [DispId(5)]
        int bgPollingFrequency { get; [param: In()]
        set; }
        
        [DispId(6)]
        int captureFrequency { get; [param: In()]
        set; }
        
        [DispId(7)]
        int bandwidthLimit { get; [param: In()]
        set; }
    }
    
    [ComImportAttribute()]
    [GuidAttribute("D1290C7A-156A-11D4-8356-00105A6BC646")]
    [DefaultMemberAttribute("Item")]
    public interface IProxyUserModeProfiles : IEnumerable {
        
        [DispId(-4)]
        [return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType="System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, Cus" +
            "tomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
        new IEnumerator GetEnumerator();
    }
    
    public enum CertErrorAction {
        
        certReject = 0,
        
        certAcceptCertWithError = 1,

        certAcceptAny = 2
    }
}
