using System;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using EvviRio.Models;

namespace EvviRio;

public static class SettingsService
{
    private static Settings _settings;

    /// <summary>
    /// Reads settings.json from the program's folder on the first call and hands the same object
    /// back after.
    /// </summary>
    public static Settings GetSettings()
    {
        return _settings ??= JsonSerializer.Deserialize<Settings>(
            File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "settings.json")),
            new JsonSerializerOptions { Converters = { new JsonStringEnumConverter() } });
    }
}
