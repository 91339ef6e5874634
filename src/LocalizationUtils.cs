using System.Collections.Generic;
using UnityEngine;
using pumpkin.display;
using pumpkin.text;

/// <summary>
/// Puts translated texts on the interface's text fields and buttons, and keeps track of them so a
/// language change ("OnLanguageChanged" from Localizations) translates them again. Texts hold their
/// keys in braces: "{loading}", "{reward_pts}"; other text is shown as it is.
/// </summary>
public class LocalizationUtils : MonoBehaviour
{
    private class TranslatedText
    {
        public string source;
        public string shown;
    }

    private Dictionary<TextField, TranslatedText> texts = new Dictionary<TextField, TranslatedText>();
    private Dictionary<MovieClip, LocalizedButton> buttons = new Dictionary<MovieClip, LocalizedButton>();

    /// <summary>
    /// Shows the text, translated, in the field, and keeps it translated on later language
    /// changes.
    /// </summary>
    public void AddTranslationText(TextField field, string text)
    {
        if (field == null)
        {
            return;
        }
        TranslatedText entry = new TranslatedText();
        entry.source = text;
        entry.shown = Localizations.Instance.replaceText(text);
        field.text = entry.shown;
        texts[field] = entry;
    }

    /// <summary>
    /// Makes the clip a translated button (replacing any earlier one on the same clip) whose
    /// events go to the interface.
    /// </summary>
    public LocalizedButton AddTranslationButton(MovieClip mc, string text, LocalizedButton.ButtonType type, LocalizedButton.Alignment alignment, bool fitToText)
    {
        GameObject ui = GameObject.FindGameObjectWithTag("Interface");
        LocalizedButton button = new LocalizedButton(mc, text, type, alignment, fitToText, ui);
        buttons[mc] = button;
        return button;
    }

    private void OnLanguageChanged()
    {
        foreach (KeyValuePair<TextField, TranslatedText> pair in texts)
        {
            // A field the interface has written over since keeps what it was given.
            if (pair.Key.text == pair.Value.shown)
            {
                pair.Value.shown = Localizations.Instance.replaceText(pair.Value.source);
                pair.Key.text = pair.Value.shown;
            }
        }
        foreach (LocalizedButton button in buttons.Values)
        {
            button.Translate();
        }
    }
}
