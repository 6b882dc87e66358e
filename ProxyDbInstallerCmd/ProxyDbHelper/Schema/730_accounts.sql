-- Accounts and security pages of the web console: a group's inherit-permissions flag, as a host's.
ALTER TABLE PrxGroup ADD COLUMN IF NOT EXISTS InheritPermissions TINYINT(1) NOT NULL DEFAULT 1;
-- Accounts page: the rights an account was imported with (settings in SettingMaxAccess) and the groups it was given.
ALTER TABLE PrxAccount ADD COLUMN IF NOT EXISTS DataMaxAccess INT NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS OperationMaxAccess INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS GroupAccess INT NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS HostAccess INT NOT NULL DEFAULT 0,
  ADD COLUMN IF NOT EXISTS SessionAccess INT NOT NULL DEFAULT 0, ADD COLUMN IF NOT EXISTS IpAddress VARCHAR(64) NULL;
CREATE TABLE IF NOT EXISTS PrxAccountGroup (TokenId INT NOT NULL, GroupId CHAR(36) NOT NULL, PRIMARY KEY (TokenId, GroupId));
