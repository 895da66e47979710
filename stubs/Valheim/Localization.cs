// Stand-in for the game's Localization class: an English word table filled by AddWord, and Localize replacing $tokens.
using System;
using System.Collections.Generic;
using System.Text;

public partial class Localization
{
    private static Localization s_instance;

    private readonly Dictionary<string, string> m_translations = new Dictionary<string, string>();
    private string m_language = "English";

    public static Localization instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new Localization();
            }
            return s_instance;
        }
    }

    public string GetSelectedLanguage()
    {
        return m_language;
    }

    /// <summary>
    /// Only stores the name, and the word table stays as AddWord filled it; the game loads the
    /// chosen language's words here.
    /// </summary>
    public void SetLanguage(string language)
    {
        m_language = language;
    }

    public void AddWord(string key, string value)
    {
        if (key == null)
        {
            return;
        }
        m_translations[key.TrimStart('$')] = value;
    }

    public string Localize(string text, params string[] words)
    {
        string result = Localize(text);
        for (int i = 0; words != null && i < words.Length; i++)
        {
            result = result.Replace("$" + (i + 1), Localize(words[i]));
        }
        return result;
    }

    // Replaces each $token (letters, digits, '_') with its word; a token with no word stays as it is.
    public string Localize(string text)
    {
        if (string.IsNullOrEmpty(text) || text.IndexOf('$') < 0)
        {
            return text;
        }
        StringBuilder sb = new StringBuilder();
        int i = 0;
        while (i < text.Length)
        {
            char c = text[i];
            if (c == '$' && i + 1 < text.Length && IsTokenChar(text[i + 1]))
            {
                int start = i + 1;
                int end = start;
                while (end < text.Length && IsTokenChar(text[end]))
                {
                    end++;
                }
                string key = text.Substring(start, end - start);
                string word;
                if (m_translations.TryGetValue(key, out word))
                {
                    sb.Append(word);
                }
                else
                {
                    sb.Append(text, i, end - i);
                }
                i = end;
                continue;
            }
            sb.Append(c);
            i++;
        }
        return sb.ToString();
    }

    private static bool IsTokenChar(char c)
    {
        return char.IsLetterOrDigit(c) || c == '_';
    }
}
