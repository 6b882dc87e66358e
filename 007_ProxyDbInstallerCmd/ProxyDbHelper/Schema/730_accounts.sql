-- Accounts and security pages of the web console: a group's inherit-permissions flag, as a host's.
ALTER TABLE PrxGroup ADD COLUMN IF NOT EXISTS InheritPermissions TINYINT(1) NOT NULL DEFAULT 1;
