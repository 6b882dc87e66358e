-- The web console (023): the schema generation it is built for, checked by its Startup.
INSERT IGNORE INTO PrxConfiguration (ConfigKey, ConfigValue) VALUES ('CompatibleWebConsole', '1005170');
-- Sign-in through the identity manager from outside the local network: off until an administrator allows it (the console reads an absent setting as off).
INSERT IGNORE INTO PrxPIMSetting (SettingName, SettingValue) VALUES ('ExternalLoginAllowed', 'False');

-- The console's configuration by module (PrxConfigDataManager.GetAccessConfiguration, GetHodConfiguration,
-- GetWebConsoleConfiguration); a key that exists keeps its value and gets the module when it had none.
INSERT INTO PrxConfiguration (ConfigKey, ConfigValue, Module) VALUES
  ('GatewayProtocolInternal', 'SSL', 'Access'), ('GatewaySpecifierInternal', '', 'Access'), ('GatewayProtocolExternal', 'SSL', 'Access'),
  ('GatewaySpecifierExternal', '', 'Access'), ('OnDemandAppsMode', '2', 'Access'), ('OnDemandAppsCustomURL', '', 'Access'), ('HodAdditionalGateways', '', 'Access'),
  ('HodIsEnabled', 'Disabled', 'HOD'), ('HodIsLicensed', 'N', 'HOD'), ('HodJsonDeliveryMode', 'Dynamic', 'HOD'), ('HodPermissionToConnect', '1', 'HOD'),
  ('HodPermissionToConnectTimeout', '300', 'HOD'), ('HodLockWorkstationOnDefault', '0', 'HOD'), ('HodExtensionTag', '', 'HOD'), ('HodStationName', '', 'HOD'),
  ('HodHostServicesEnabled', '0', 'HOD'), ('HodUserModeProfile', '', 'HOD'), ('HodCustomProfile', '', 'HOD'), ('HodContextMode', 'ondemand', 'HOD'),
  ('WebConsoleDisplayCustomStyle', '0', 'WebConsole'), ('WebConsoleHideInactiveTab', '0', 'WebConsole'), ('WebConsoleDefaultTableSize', '20', 'WebConsole'),
  ('WebConsoleGatewayMessage', '', 'WebConsole'), ('WebConsoleShowQuickConnect', '1', 'WebConsole'), ('OperationMode', 'Normal', 'WebConsole'),
  ('ModIsLicensed', 'N', 'WebConsole')
ON DUPLICATE KEY UPDATE Module = IFNULL(PrxConfiguration.Module, VALUES(Module));

-- Sortable address columns the console's active grids order by, and the tenant of a host connection.
ALTER TABLE PrxActiveMaster ADD COLUMN IF NOT EXISTS IpAddressSortable VARCHAR(64) AS (IFNULL(HEX(INET6_ATON(IpAddress)), '')) VIRTUAL;
ALTER TABLE PrxActiveClient ADD COLUMN IF NOT EXISTS IpAddressSortable VARCHAR(64) AS (IFNULL(HEX(INET6_ATON(IpAddress)), '')) VIRTUAL;
ALTER TABLE PrxActiveConcurrentUser ADD COLUMN IF NOT EXISTS IpAddressSortable VARCHAR(64) AS (IFNULL(HEX(INET6_ATON(IpAddress)), '')) VIRTUAL;
ALTER TABLE PrxActiveHostConnection ADD COLUMN IF NOT EXISTS IpAddressSortable VARCHAR(64) AS (IFNULL(HEX(INET6_ATON(IpAddress)), '')) VIRTUAL;
ALTER TABLE PrxActiveHostConnection ADD COLUMN IF NOT EXISTS Tenant VARCHAR(255) NULL;

-- Accounts: directory account type and, for a personal user, the primary workstation.
ALTER TABLE PrxAccount ADD COLUMN IF NOT EXISTS AccountType TINYINT UNSIGNED NOT NULL DEFAULT 1;
ALTER TABLE PrxAccount ADD COLUMN IF NOT EXISTS WorkstationId CHAR(36) NULL;
ALTER TABLE PrxAccount ADD COLUMN IF NOT EXISTS DateCreated DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6);
ALTER TABLE PrxAccount ADD COLUMN IF NOT EXISTS DateModified DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6);

-- One row per service event the gateway audits (times: UTC FILETIME, EndTime -1 while open; EventType: HostService).
CREATE TABLE IF NOT EXISTS PrxEventAudit (EventId CHAR(36) NOT NULL PRIMARY KEY, ClientWksId VARCHAR(64) NULL, ClientAppId VARCHAR(64) NULL,
  ClientAddress VARCHAR(64) NULL, ClientUser VARCHAR(255) NULL, ClientUserAuthority VARCHAR(255) NULL, MasterUser VARCHAR(255) NULL, ProcessId CHAR(36) NULL,
  StartTime BIGINT NOT NULL, ConnectTime BIGINT NOT NULL DEFAULT -1, EndTime BIGINT NOT NULL DEFAULT -1, ConnectionStatus TINYINT(1) NOT NULL,
  EventType INT NOT NULL, HostId CHAR(36) NULL, StationName VARCHAR(255) NULL, MachineName VARCHAR(255) NULL, Protocol VARCHAR(32) NULL, Port VARCHAR(16) NULL,
  HostIpAddress VARCHAR(64) NULL, UserCategory INT NOT NULL DEFAULT 0, Subscription VARCHAR(255) NULL,
  ClientAddressSortable VARCHAR(64) AS (IFNULL(HEX(INET6_ATON(ClientAddress)), '')) VIRTUAL, KEY IX_PrxEventAudit_StartTime (StartTime));
