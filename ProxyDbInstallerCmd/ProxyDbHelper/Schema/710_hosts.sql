-- The web console's hosts page (023): host groups nest in the console's group tree.
ALTER TABLE PrxGroup ADD COLUMN IF NOT EXISTS ParentGroupId CHAR(36) NULL;
