using System;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Представляет скрипт, загруженный из ресурсов сборки.
    /// </summary>
    internal class Script : IUnit
    {
        #region Script: Приватные константы

        private const string ScriptPrefix = "sc";
        private const string BaselinePrefix = "bl";
        private const string LastBaselineSuffix = "last";
        private const string ExtSql = ".sql";
        private const string PreSuffix = "pre";
        private const string PostSuffix = "post";
        #endregion

        #region Script: Приватные поля
        private readonly Func<string, Stream> getResourceStreamHandler;
        #endregion

        #region Script: Конструкторы

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="Script"/>.
        /// </summary>
        /// <param name="fileName">Имя файла с указанием расширения. Имя файла регистрозависимо.</param>
        /// <param name="getResourceStreamHandler">Метод для получения потока с содержимым загружаемого ресурса.</param>
        /// <exception cref="ArgumentException">Расширение файла <paramref name="fileName"/> не поддерживается.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="getResourceStreamHandler"/> равен <c>null</c>.</exception>
        public Script(string fileName, Func<string, Stream> getResourceStreamHandler)
        {
            // Extension check is case-insensitive, so ".SQL" is accepted.
            var ext = Path.GetExtension(fileName);
            if (!string.Equals(ext, ExtSql, StringComparison.OrdinalIgnoreCase))
                throw new ArgumentException("Расширение " + ext + " не поддерживается.");
            if (getResourceStreamHandler == null)
                throw new ArgumentNullException(nameof(getResourceStreamHandler));
            this.getResourceStreamHandler = getResourceStreamHandler;

            Name = fileName;
            // Defaults stay Unknown and -1 when the name matches no naming rule.
            Kind = UnitKind.Unknown;
            Version = -1;
            // Matches sc_NNNN, bl_NNNN, bl_last, sc_pre or sc_post, bounded by a word edge or
            // underscore, so "app_sc_0012_fix" yields "_sc_0012_" and version 12. Exactly four
            // digits are required.
            string pattern = @"(\b|_){0}_\d\d\d\d(\b|_)|(\b|_){1}_\d\d\d\d(\b|_)|(\b|_){1}_{2}(\b|_)|(\b|_){0}_({3}|{4})(\b|_)";
            var regExpText = string.Format(CultureInfo.InvariantCulture, pattern, ScriptPrefix, BaselinePrefix, LastBaselineSuffix, PreSuffix, PostSuffix);

            var m = Regex.Match(Path.GetFileNameWithoutExtension(fileName), regExpText, RegexOptions.IgnoreCase);

            if (m.Success)
            {
                // Splitting on '_' with empty entries removed drops the boundary underscores,
                // leaving prefix and suffix as parts[0] and parts[1].
                var parts = m.Value.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries);
                // The regex ignores case but these switch cases are ordinal, so "SC_0001" matches
                // yet stays Unknown.
                switch (parts[0])
                {
                    // Изменение БД
                    case ScriptPrefix:
                        switch (parts[1].ToLowerInvariant())
                        {
                            // Предшествующий рефакторингу
                            case PreSuffix:
                                Kind = UnitKind.PreUpgrade;
                                break;

                            // Последующий рефакторингу
                            case PostSuffix:
                                Kind = UnitKind.PostUpgrade;
                                break;

                            default:
                                Kind = UnitKind.Upgrade;
                                Version = int.Parse(parts[1], CultureInfo.InvariantCulture);
                                break;
                        }

                        break;

                    // Создание БД с нуля
                    case BaselinePrefix:
                        // bl_last keeps Version at -1; use Kind, not Version, to recognise a
                        // baseline.
                        Kind = UnitKind.Baseline;
                        if (!parts[1].Equals(LastBaselineSuffix, StringComparison.OrdinalIgnoreCase))
                            Version = int.Parse(parts[1], CultureInfo.InvariantCulture);
                        break;
                }
            }
        }

        /// <summary>
        /// Создает экземпляр класса <see cref="Script"/>.
        /// </summary>
        /// <param name="fileName">Имя файла с указанием расширения. Имя файла регистрозависимо.</param>
        /// <param name="getResourceStreamHandler">Метод для получения потока с содержимым загружаемого ресурса.</param>
        /// <returns>Возвращает ссылку на экземпляр класса <see cref="Script"/>; либо <c>null</c> если файл не содержит скрипта.</returns>
        public static Script TryParse(string fileName, Func<string, Stream> getResourceStreamHandler)
        {
            var ext = Path.GetExtension(fileName);
            if (!string.Equals(ext, ExtSql, StringComparison.OrdinalIgnoreCase))
                return null;
            return new Script(fileName, getResourceStreamHandler);
        }
        #endregion

        public string Name { get; }

        public UnitKind Kind { get; }

        public int Version { get; }

        /// <summary>
        /// Выполняет скрипт в контексте, переданном в параметре <paramref name="ctx"/>.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        public void Execute(IContext ctx)
        {
            var text = GetScriptTextWithParams(ctx);
            ctx.ExecuteNonQuery(text);
        }

        /// <summary>
        /// Асинхронно выполняет скрипт в контексте, переданном в параметре <paramref name="ctx"/>.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        public async Task ExecuteAsync(IContext ctx, CancellationToken cancellationToken)
        {
            var text = await GetScriptTextWithParamsAsync(ctx)
                .ConfigureAwait(continueOnCapturedContext: false);
            await ctx.ExecuteNonQueryAsync(text, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
        }

        /// <summary>
        /// Выполняет скрипт в контексте, переданном в параметре <paramref name="ctx"/> и возвращает результат.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <returns>Возвращает первый столбец первой строки результирующего набора, полученного при выполнении запроса. Остальные столбцы или строки игнорируются.</returns>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        public object ExecuteScalar(IContext ctx)
        {
            var text = GetScriptTextWithParams(ctx);
            var res = ctx.ExecuteScalar(text);
            return res;
        }

        /// <summary>
        /// Асинхронно выполняет скрипт в контексте, переданном в параметре <paramref name="ctx"/> и возвращает результат.
        /// </summary>
        /// <param name="ctx">Ссылка на объект, который задает параметры выполнения скрипта.</param>
        /// <param name="cancellationToken">The cancellation token to cancel operation.</param>
        /// <returns>Возвращает первый столбец первой строки результирующего набора, полученного при выполнении запроса. Остальные столбцы или строки игнорируются.</returns>
        /// <exception cref="T:System.Data.Common.DbException">Произошла одна или несколько ошибок, возникших при исполнении скрипта, включая выполнение команд в пакетном режиме.</exception>
        public async Task<object> ExecuteScalarAsync(IContext ctx, CancellationToken cancellationToken)
        {
            var text = await GetScriptTextWithParamsAsync(ctx)
                .ConfigureAwait(continueOnCapturedContext: false);
            var res = await ctx.ExecuteScalarAsync(text, cancellationToken)
                .ConfigureAwait(continueOnCapturedContext: false);
            return res;
        }

        /// <summary>
        /// Replaces $(DatabaseName) case-insensitively with the raw name; the name is not quoted or
        /// escaped, and is inserted literally.
        /// </summary>
        public string GetScriptTextWithParams(IContext ctx)
        {
            var text = GetScriptText();
            var dblName = ctx.DatabaseName;
            var regExpText = @"\$\(DatabaseName\)";
            text = Regex.Replace(text, regExpText, _ => dblName, RegexOptions.IgnoreCase);
            return text;
        }

        public async Task<string> GetScriptTextWithParamsAsync(IContext ctx)
        {
            var text = await GetScriptTextAsync().ConfigureAwait(continueOnCapturedContext: false);
            var dblName = ctx.DatabaseName;
            var regExpText = @"\$\(DatabaseName\)";
            text = Regex.Replace(text, regExpText, _ => dblName, RegexOptions.IgnoreCase);
            return text;
        }

        /// <summary>
        /// Загружает содержимое скрипта в кодировке UTF-8.
        /// </summary>
        /// <returns>Возвращает текст скрипта.</returns>
        /// <exception cref="ArgumentException">Ошибка поиска ресурса, соответствующего значению свойства <see cref="IUnit.Name"/>.</exception>
        /// <exception cref="IOException">Ошибка ввода-вывода, например: поток выбранного ресурса закрыт.</exception>
        public string GetScriptText()
        {
            // StreamReader defaults to UTF-8 with BOM detection.
            using (var stream = getResourceStreamHandler.Invoke(Name))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        /// <summary>
        /// Загружает содержимое скрипта в кодировке UTF-8.
        /// </summary>
        /// <returns>Возвращает текст скрипта.</returns>
        /// <exception cref="ArgumentException">Ошибка поиска ресурса, соответствующего значению свойства <see cref="IUnit.Name"/>.</exception>
        /// <exception cref="IOException">Ошибка ввода-вывода, например: поток выбранного ресурса закрыт.</exception>
        public async Task<string> GetScriptTextAsync()
        {
            using (var stream = getResourceStreamHandler.Invoke(Name))
            using (var streamReader = new StreamReader(stream))
            {
                return await streamReader.ReadToEndAsync().ConfigureAwait(continueOnCapturedContext: false);
            }
        }
    }
}
