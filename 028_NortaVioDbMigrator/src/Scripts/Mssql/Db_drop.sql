-- Drops the target database; SINGLE_USER WITH ROLLBACK IMMEDIATE ends the other sessions on it first.
USE master
GO
IF DB_ID(N'$(DatabaseName)') IS NOT NULL
BEGIN
    ALTER DATABASE [$(DatabaseName)] SET SINGLE_USER WITH ROLLBACK IMMEDIATE;
    DROP DATABASE [$(DatabaseName)];
END
