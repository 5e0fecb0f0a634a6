-- Restores the access mode saved by Db_userAccess_to_SINGLE_USER.sql: @userAccess (0 MULTI_USER, 1 SINGLE_USER,
-- 2 RESTRICTED_USER) and @statsAsyncOn (1 = asynchronous statistics on).
IF @userAccess = 0
    ALTER DATABASE [$(DatabaseName)] SET MULTI_USER;
ELSE IF @userAccess = 1
    ALTER DATABASE [$(DatabaseName)] SET SINGLE_USER;
ELSE IF @userAccess = 2
    ALTER DATABASE [$(DatabaseName)] SET RESTRICTED_USER;
IF @statsAsyncOn = 1
    ALTER DATABASE [$(DatabaseName)] SET AUTO_UPDATE_STATISTICS_ASYNC ON;
