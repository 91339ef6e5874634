using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;

/// <summary>
/// The translation table and the current language. The table is the file Strings.txt beside the
/// game: a header line "key, en, other languages..." and one line per key, the cells separated by
/// tabs; blank lines and lines starting with '#' are skipped, and "\n" in a text is a line break.
/// A text missing in a language falls back to English. Texts shown on screen hold keys in braces,
/// "{play_championship}", which replaceText swaps for the translation.
/// It stands on the managers' object, kept through the scene loads.
/// </summary>
public class Localizations : MonoBehaviour
{
    public const string DefaultLanguage = "en";
    public const string TableFileName = "Strings.txt";

    private static Localizations instance = null;

    /// <summary>
    /// Language code of the texts shown, lowercase ("en", "es").
    /// </summary>
    public string currentLanguage = DefaultLanguage;

    /// <summary>
    /// Language code of the player's system, lowercase; the language selector offers it beside
    /// English when the table has it.
    /// </summary>
    public string mcLanguage = DefaultLanguage;

    /// <summary>
    /// Objects told "OnLanguageChanged" after each language change.
    /// </summary>
    public List<GameObject> listeners = new List<GameObject>();

    /// <summary>
    /// language code -> key -> text.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> table = null;

    public static Localizations Instance
    {
        get { return instance; }
    }

    /// <summary>
    /// Loads the table and picks the starting language: the system language when the table has
    /// it, else English. Only the first call does anything.
    /// </summary>
    public void initialize()
    {
        if (table != null)
        {
            return;
        }
        table = LoadTable(Path.Combine(AppContext.BaseDirectory, TableFileName));
        mcLanguage = SystemLanguage();
        currentLanguage = CheckValidLanguage(mcLanguage);
    }

    /// <summary>
    /// The language itself when the table has it, else English.
    /// </summary>
    public string CheckValidLanguage(string lang)
    {
        initialize();
        if (lang == null)
        {
            return DefaultLanguage;
        }
        lang = lang.ToLower();
        return table.ContainsKey(lang) ? lang : DefaultLanguage;
    }

    /// <summary>
    /// The key's text in the current language, else in English, else the key itself.
    /// </summary>
    public string getString(string key)
    {
        initialize();
        string text;
        Dictionary<string, string> texts;
        if (table.TryGetValue(currentLanguage, out texts) && texts.TryGetValue(key, out text))
        {
            return text;
        }
        if (table.TryGetValue(DefaultLanguage, out texts) && texts.TryGetValue(key, out text))
        {
            return text;
        }
        return key;
    }

    /// <summary>
    /// Swaps every "{key}" in the text for its translation; other text, and keys the table does
    /// not know, are left as they are. "+150" stays "+150".
    /// </summary>
    public string replaceText(string text)
    {
        if (string.IsNullOrEmpty(text))
        {
            return string.Empty;
        }
        initialize();
        StringBuilder result = new StringBuilder();
        int pos = 0;
        while (pos < text.Length)
        {
            int open = text.IndexOf('{', pos);
            int close = open < 0 ? -1 : text.IndexOf('}', open + 1);
            if (close < 0)
            {
                result.Append(text, pos, text.Length - pos);
                break;
            }
            result.Append(text, pos, open - pos);
            string key = text.Substring(open + 1, close - open - 1);
            if (HasKey(key))
            {
                result.Append(getString(key));
            }
            else
            {
                result.Append(text, open, close - open + 1);
            }
            pos = close + 1;
        }
        return result.ToString();
    }

    /// <summary>
    /// Switches the language (English when the table lacks it) and tells the listeners.
    /// </summary>
    public void changeLanguage(string lang)
    {
        currentLanguage = CheckValidLanguage(lang);
        listeners.RemoveAll(listener => listener == null);
        foreach (GameObject listener in listeners.ToArray())
        {
            listener.SendMessage("OnLanguageChanged", SendMessageOptions.DontRequireReceiver);
        }
    }

    private bool HasKey(string key)
    {
        Dictionary<string, string> texts;
        return table.TryGetValue(DefaultLanguage, out texts) && texts.ContainsKey(key);
    }

    /// <summary>
    /// The system's language code from the environment, as a browser would report it: the first
    /// of LANGUAGE, LC_ALL, LC_MESSAGES, LANG that is set ("es_ES.UTF-8" gives "es"). English when
    /// none names a language ("C", "POSIX").
    /// </summary>
    private static string SystemLanguage()
    {
        string[] variables = { "LANGUAGE", "LC_ALL", "LC_MESSAGES", "LANG" };
        foreach (string variable in variables)
        {
            string value = Environment.GetEnvironmentVariable(variable);
            if (string.IsNullOrEmpty(value))
            {
                continue;
            }
            string code = value.Split(':')[0].Split('_', '.', '@', '-')[0].ToLower();
            if (code.Length == 2 && char.IsLetter(code[0]) && char.IsLetter(code[1]))
            {
                return code;
            }
            return DefaultLanguage;
        }
        return DefaultLanguage;
    }

    private static Dictionary<string, Dictionary<string, string>> LoadTable(string path)
    {
        Dictionary<string, Dictionary<string, string>> result = new Dictionary<string, Dictionary<string, string>>();
        result[DefaultLanguage] = new Dictionary<string, string>();
        if (!File.Exists(path))
        {
            Debug.LogError("Localizations: strings table not found at " + path);
            return result;
        }

        string[] languages = null;
        foreach (string rawLine in File.ReadAllLines(path, Encoding.UTF8))
        {
            string line = rawLine.TrimEnd('\r');
            if (line.Trim().Length == 0 || line.StartsWith("#"))
            {
                continue;
            }
            string[] cells = line.Split('\t');
            if (languages == null)
            {
                // Header: "key", then one language code a column.
                languages = new string[cells.Length];
                for (int i = 1; i < cells.Length; i++)
                {
                    languages[i] = cells[i].Trim().ToLower();
                    if (!result.ContainsKey(languages[i]))
                    {
                        result[languages[i]] = new Dictionary<string, string>();
                    }
                }
                continue;
            }
            string key = cells[0].Trim();
            for (int i = 1; i < cells.Length && i < languages.Length; i++)
            {
                if (cells[i].Length > 0)
                {
                    result[languages[i]][key] = cells[i].Replace("\\n", "\n");
                }
            }
        }
        return result;
    }

    private void Awake()
    {
        instance = this;
    }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
