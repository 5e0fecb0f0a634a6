namespace Archive.DAL.DocumentStore.Constants
{
  /// <summary>
  /// Предоставляет доступ к такстовым ресурсам сборки.
  /// </summary>
  internal static class Resources
  {
    public const string FaultEmptyFile = "Передан пустой файл для записи.";
    public const string FaultCreateDocumentFailed = "Произошла ошибка при создании документа.";

    /// <summary>
    /// Parameter names must match the placeholders in the SQL texts below.
    /// </summary>
    public const string BinaryContentParameter = "@binary_content";

    /// <summary>
    /// Inserts the row with the stream id and the binary content; a repeated id would collide with
    /// the existing row.
    /// </summary>
    public const string SqlWriteSmallFile = @"INSERT INTO public.""document_contents"" (""id"", ""binary_content"") VALUES(@stream_id, @binary_content)";
    public const string SqlStreamIdParameter = "@stream_id";

    public const string ErrMsgInvalidConnectionState = "Ошибка открытия соединения к БД.";

    public const string FileNotFound = "Файл не найден";

    /// <summary>
    /// Reads the id and content of one row by the same stream id parameter.
    /// </summary>
    public const string SqlGetDocumentStreamInfo = @"SELECT ""id"",""binary_content"" FROM public.""document_contents"" WHERE ""id"" = @stream_id;";

    /// <summary>
    /// Deletes the row of one stream by the same stream id parameter.
    /// </summary>
    public const string SqlDeleteStream = @"DELETE FROM public.""document_contents"" WHERE ""id"" = @stream_id;";
  }
}
