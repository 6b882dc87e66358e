-- Configuration pages of the web console: a polling range's schedule is kept as the gateway gives it,
-- cron-like comma lists ("1,15,30" minutes, "Mon,Wed" days of week), so its schedule columns hold text.
ALTER TABLE PrxGatewayPollSetting MODIFY COLUMN SchMonths VARCHAR(255) NOT NULL DEFAULT '', MODIFY COLUMN SchHours VARCHAR(255) NOT NULL DEFAULT '',
  MODIFY COLUMN SchMinutes VARCHAR(255) NOT NULL DEFAULT '', MODIFY COLUMN DaysOfMonth VARCHAR(255) NOT NULL DEFAULT '', MODIFY COLUMN DaysOfWeek VARCHAR(255) NOT NULL DEFAULT '';
