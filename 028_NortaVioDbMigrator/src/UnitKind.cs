namespace NortaVio.DbMigrator
{
    /// <summary>
    /// Определяет вид скрипта.
    /// </summary>
    public enum UnitKind
    {
        /// <summary>
        /// Абсолютный путь и имя файла не соответствуют правилам составления имен скриптов.
        /// </summary>
        Unknown = 0,

        /// <summary>
        /// Content of file <i>bl_0000.sql</i> or <i>bl_last.sql</i> with application name.
        /// </summary>
        Baseline = 1,

        /// <summary>
        /// Content of file <i>sc_0000.sql</i> with application name.
        /// </summary>
        Upgrade = 2,

        /// <summary>
        /// Content of file <i>sc_pre.sql</i> with application name.
        /// </summary>
        PreUpgrade = 3,

        /// <summary>
        /// Content of file <i>sc_post.sql</i> with application name.
        /// </summary>
        PostUpgrade = 4
    }
}
