-- The diagnostics report (009) reads the gateway's id as PrxGateway.GatewayId, the name every
-- other table gives it: the same value as WorkstationId (filled for old and new rows).
ALTER TABLE PrxGateway ADD COLUMN IF NOT EXISTS GatewayId CHAR(36) NULL DEFAULT (WorkstationId);
