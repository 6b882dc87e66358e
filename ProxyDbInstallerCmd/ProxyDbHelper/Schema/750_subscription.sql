-- Hosted subscriptions page of the web console: the licence keys of each subscription (comma-separated).
ALTER TABLE PrxHostedSubscription ADD COLUMN IF NOT EXISTS Licenses TEXT NULL;
