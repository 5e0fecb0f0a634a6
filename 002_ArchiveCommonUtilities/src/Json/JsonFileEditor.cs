/*
 * Reads a JSON file into the editor base when constructed and writes Get() back to the same path
 * on Dispose, so edits are lost without Dispose.
 */
using System;
using System.IO;

namespace Archive.Common.Utilities.Json;

/// <summary>
/// Предоставляет возможность присваивания новых значений в поля файла формата json,
/// а также добавления новых полей
/// </summary>
public class JsonFileEditor : JsonEditorBase, IDisposable
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="path">Путь к json-файлу</param>
    public JsonFileEditor(string path)
    {
        // A missing or unreadable file throws here.
        string content = File.ReadAllText(path);
        _path = path;
        Initialize(content);
    }

    /// <inheritdoc/>
    public void Dispose()
    {
        File.WriteAllText(_path, Get());
    }

    private readonly string _path;
}
