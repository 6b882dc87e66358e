/*
 * Holds gateway permissions in three areas (data, settings, operations), each with base lists of
 * specific and general rights, a selected access mask, a parsed security descriptor and a
 * collection of per-identity rights. The two constructors fill different halves: one parses
 * descriptors and creates empty rights collections, the other only records the three masks.
 */
using System.Security.AccessControl;
using Proxy.Common.Enums;

namespace Proxy.Entity.Security
{
    /// <summary>
    /// Definition for Gateway Security
    /// </summary>
    public class GatewaySecurity : ProxySecurity
    {
        #region Properties

        /// <summary>
        /// Base set of Data tab access rights
        /// </summary>
        public AccessRightCollecton DataSpecificRightsBase { get; set; }
        public AccessRightCollecton DataGeneralRightsBase { get; set; }

        public AccessRightCollecton SettingsSpecificRightsBase { get; set; }
        public AccessRightCollecton SettingsGeneralRightsBase { get; set; }

        public AccessRightCollecton OperationSpecificRightsBase { get; set; }
        public AccessRightCollecton OperationGeneralRightsBase { get; set; }

        /// <summary>
        /// The byte-array constructor leaves these masks at 0; only the integer constructor or a
        /// caller gives them values.
        /// </summary>
        public int DataAccessMask { get; set; }
        public int SettingAccessMask { get; set; }
        public int OperationAccessMask { get; set; }

        /// <summary>
        /// Data Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor DataSecurityDescriptor { get; set; }

        /// <summary>
        /// Settings Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor SettingSecurityDescriptor { get; set; }

        /// <summary>
        /// Operation Security Descriptor
        /// </summary>
        public CommonSecurityDescriptor OperationSecurityDescriptor { get; set; }
        
        

        /// <summary>
        /// Private setters mean these collections come only from the byte-array constructor; after
        /// the mask constructor they remain null.
        /// </summary>
        public GatewayDataRightsCollection DataRights { get; private set; }

        public GatewaySettingsRightsCollection SettingsRights { get; private set; }

        public GatewayOperationRightsCollection OperationRights { get; private set; }

        public DataState DataState { get; set; }

        #endregion

        public GatewaySecurity(byte[] dataSec, byte[] settingSec, byte[] opSec)
        {
            // Each binary descriptor is parsed as a container and directory-service descriptor
            // starting at offset 0; a null array leaves that descriptor null instead of parsing.
            this.DataSecurityDescriptor = (dataSec == null) ? null :
                new CommonSecurityDescriptor(true, true, dataSec, 0);

            this.SettingSecurityDescriptor = (settingSec == null) ? null :
                new CommonSecurityDescriptor(true, true, settingSec, 0);

            this.OperationSecurityDescriptor = (opSec == null) ? null :
                new CommonSecurityDescriptor(true, true, opSec, 0);

            this.DataRights = new GatewayDataRightsCollection();

            this.SettingsRights = new GatewaySettingsRightsCollection();

            this.OperationRights = new GatewayOperationRightsCollection();

            this.DataState = DataState.None;
        }
        
        /// <summary>
        /// Records only the three masks; descriptors and rights collections stay null, so code
        /// reading them after this constructor must allow for that.
        /// </summary>
        public GatewaySecurity(int dataAccesssMask, int settingAccessMask, int operationAccessMask)
        {
            this.DataAccessMask = dataAccesssMask;
            this.SettingAccessMask = settingAccessMask;
            this.OperationAccessMask = operationAccessMask;
            this.DataState = DataState.None;
        }
    }
}
