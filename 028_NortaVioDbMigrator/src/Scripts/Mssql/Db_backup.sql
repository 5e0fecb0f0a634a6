-- Full copy-only backup of the target database into the server's default backup folder, named after the database and time.
DECLARE @file nvarchar(4000) = N'$(DatabaseName)_' + FORMAT(SYSDATETIME(), 'yyyyMMdd_HHmmss') + N'.bak';
BACKUP DATABASE [$(DatabaseName)] TO DISK = @file WITH COPY_ONLY, INIT;
