-- Switches the target database to SINGLE_USER (asynchronous statistics off, so no background task takes the
-- single connection) and returns the modes it had before: UserAccess (int, sys.databases.user_access), StatsAsyncOn (bit).
DECLARE @userAccess int, @statsAsyncOn bit;
SELECT @userAccess = user_access, @statsAsyncOn = is_auto_update_stats_async_on
FROM sys.databases WHERE name = N'$(DatabaseName)';
IF @statsAsyncOn = 1
    ALTER DATABASE [$(DatabaseName)] SET AUTO_UPDATE_STATISTICS_ASYNC OFF;
ALTER DATABASE [$(DatabaseName)] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
SELECT @userAccess AS UserAccess, @statsAsyncOn AS StatsAsyncOn;
