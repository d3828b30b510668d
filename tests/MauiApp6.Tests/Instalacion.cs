using System.IO.Compression;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Maui;

namespace MauiApp6.Tests;

/// <summary>What the page tests share: a fresh install, and the text an exported PDF draws.</summary>
static class Instalacion
{
    /// <summary>A new data folder for the Essentials, then the app's own reset (database and preferences); returns the folder.</summary>
    public static async Task<string> NuevaAsync(string nombre)
    {
        var dir = Directory.CreateTempSubdirectory(nombre).FullName;
        StandInEssentials.Install(dir);
        await App.ResetApplicationAsync();
        return dir;
    }

    /// <summary>The PDF's streams inflated (the stand-in draws text as WinAnsi strings).</summary>
    public static string TextoDelPdf(string ruta) => string.Concat(Regex.Matches(File.ReadAllText(ruta, Encoding.Latin1), @"stream\r?\n(.*?)endstream", RegexOptions.Singleline)
        .Select(m =>
        {
            try { return new StreamReader(new ZLibStream(new MemoryStream(Encoding.Latin1.GetBytes(m.Groups[1].Value)), CompressionMode.Decompress), Encoding.Latin1).ReadToEnd(); }
            catch (InvalidDataException) { return ""; }
        }));
}
