/*
 * Implements the unset verb, which removes custom MIME entries from the Mime.Headers section of
 * the API applications' settings files. With --mime, Act removes by type when --type is given and
 * by header only otherwise, printing the result for each file. A missing settings file throws
 * FileNotFoundException instead of producing a failed result. Failed removals do not change the
 * exit code.
 */
using Archive.Config.Models;
using Archive.Common.Utilities.Json;
using CommandLine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Archive.Config.Options
{
    [Verb("unset", HelpText = "Сброс параметров ValdeTra Архив.")]
    public class UnsetOptions
    {
        [Option("mime", HelpText = "Сброс пользовательских MIME-типов.")]
        public bool Mime { get; set; }

        [Option("type", HelpText = "Имя MIME-типа.")]
        public string? MimeType { get; set; }

        [Option("header", HelpText = "Заголовок файла.")]
        public string? MimeHeader { get; set; }

        public static void Act(UnsetOptions options)
        {
            if (options.Mime)
            {
                // Either option is enough; when both are given, the type branch runs and the
                // header is ignored.
                if (string.IsNullOrWhiteSpace(options.MimeType) && string.IsNullOrWhiteSpace(options.MimeHeader))
                {
                    Environment.ExitCode = 1;
                    Console.Error.WriteLine("Не передано имя MIME-типа. Примеры:");
                    Console.Error.WriteLine("Archive.Config unset --mime --type application/zip");
                    Console.Error.WriteLine("Archive.Config unset --mime --header 504b0304");
                    return;
                }
                if (!string.IsNullOrWhiteSpace(options.MimeType))
                {
                    // Each API application file is processed separately, so a type missing in one
                    // file does not prevent its removal from another.
                    foreach (var update in Applications.GetActive(AppModule.Api))
                    {
                        Console.WriteLine(UnsetMimeType(options.MimeType, update.ConfigPath));
                    }
                }
                else if (!string.IsNullOrWhiteSpace(options.MimeHeader))
                {
                    foreach (var update in Applications.GetActive(AppModule.Api))
                    {
                        Console.WriteLine(UnsetMimeHeader(options.MimeHeader, update.ConfigPath));
                    }
                }

                return;
            }
        }

        /// <summary>
        /// Matches against stored values, which AddMimeType writes lower-cased, so
        /// "Application/ZIP" finds "application/zip".
        /// </summary>
        private static Result UnsetMimeType(string mimeTypeRaw, string configPath)
        {
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException("Конфигурационный файл не найден.", configPath);
            }

            var mimeType = mimeTypeRaw.Trim().ToLower();

            using var jsonFileEditor = new JsonFileEditor(configPath);
            
            var mimeHeaders = jsonFileEditor.GetOrDefault<Dictionary<string, string>>("Mime.Headers");

            // When GetOrDefault yields null, the same failure as for an unknown type is returned.
            if (mimeHeaders == null)
            {
                return Result.Failure("Запрашиваемый MIME-тип не задан.");
            }

            // Every header mapped to the type is removed: with 504B0304 and 504B0506 both mapped
            // to application/zip, unsetting that type clears both keys.
            var toRemove = mimeHeaders
                .Where(x => x.Value == mimeType)
                .Select(x => x.Key);

            if (!toRemove.Any())
            {
                return Result.Failure("Запрашиваемый MIME-тип не задан.");
            }

            foreach (var key in toRemove)
            {
                mimeHeaders.Remove(key);
            }

            jsonFileEditor.Set("Mime.Headers", mimeHeaders);

            return Result.Success();
            
        }

        /// <summary>
        /// Removes one header key. The input is trimmed and upper-cased to match keys stored by
        /// AddMimeType, so "504b0304" matches "504B0304", but no hex normalisation is applied.
        /// </summary>
        private static Result UnsetMimeHeader(string mimeHeaderRaw, string configPath)
        {
            if (!File.Exists(configPath))
            {
                throw new FileNotFoundException("Конфигурационный файл не найден.", configPath);
            }

            var mimeHeader = mimeHeaderRaw.Trim().ToUpper();

            using var jsonFileEditor = new JsonFileEditor(configPath);

            var mimeHeaders = jsonFileEditor.GetOrDefault<Dictionary<string, string>>("Mime.Headers");

            if (mimeHeaders == null)
            {
                return Result.Failure("Запрашиваемый MIME-тип не задан.");
            }

            // Remove returns false for an absent key, which yields the same failure message as an
            // unknown type, and Set is then not called.
            if (!mimeHeaders.Remove(mimeHeader))
            {
                return Result.Failure("Запрашиваемый MIME-тип не задан.");
            }

            jsonFileEditor.Set("Mime.Headers", mimeHeaders);

            return Result.Success();
        }
    }
}
