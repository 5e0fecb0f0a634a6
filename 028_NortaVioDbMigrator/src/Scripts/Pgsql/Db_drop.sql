-- Drops the target database; run from the postgres database. FORCE ends the sessions still open on it (pooled ones too).
DROP DATABASE IF EXISTS "$(DatabaseName)" WITH (FORCE);
