-- The web console (023): subscriptions of a hosted gateway and their logos, looked up by name.
CREATE TABLE IF NOT EXISTS PrxHostedSubscription (SubscriptionName VARCHAR(255) NOT NULL PRIMARY KEY, LogoImageSource LONGTEXT NULL,
  DateCreated DATETIME(6) NOT NULL DEFAULT UTC_TIMESTAMP(6));
