using UnityEngine;
using pumpkin.display;
using pumpkin.events;
using pumpkin.text;

/// <summary>
/// A menu button whose caption is a translated text. It owns the mouse events of its clip: it
/// shows the up/over/down looks, and hands the pointer entering, leaving and clicking to the
/// interface (OnTranslationBtnsEnter / OnTranslationBtnsLeave / OnTranslationBtnsClick, each with
/// this button). A ghost button is greyed and dead. A ghost_with_events button looks greyed but
/// still reports its events, so the interface can explain why it is locked. While the interface
/// has its input locked (during page animations) the button ignores the mouse.
/// The clip holds the caption in the text field "tfLabel" between its side pieces "mcButtonLeft",
/// "mcButtonFill" and "mcButtonRight".
/// </summary>
public class LocalizedButton
{
    public enum ButtonState
    {
        up,
        over,
        down,
        ghost,
        ghost_with_events
    }

    public enum ButtonType
    {
        big,
        small
    }

    public enum Alignment
    {
        center,
        left
    }

    public const string LabelName = "tfLabel";

    /// <summary>
    /// Width of a side piece, by button type.
    /// </summary>
    private const float BigSideWidth = 20f;
    private const float SmallSideWidth = 12f;

    public MovieClip mc;
    /// <summary>
    /// The caption before translation, with its keys in braces: "{play_championship}".
    /// </summary>
    public string text;

    private ButtonType type;
    private Alignment alignment;
    private bool fitToText;
    private ButtonState state = ButtonState.up;
    private GameObject receiver;

    /// <summary>
    /// Takes over the clip's mouse events (any earlier listeners of the clip are dropped) and
    /// shows the translated caption. With fitToText the side pieces are laid out around the
    /// caption's width. The receiver is the interface object that gets the button's events.
    /// </summary>
    public LocalizedButton(MovieClip mc, string text, ButtonType type, Alignment alignment, bool fitToText, GameObject receiver)
    {
        this.mc = mc;
        this.text = text;
        this.type = type;
        this.alignment = alignment;
        this.fitToText = fitToText;
        this.receiver = receiver;

        mc.removeAllEventListeners(MouseEvent.MOUSE_ENTER);
        mc.removeAllEventListeners(MouseEvent.MOUSE_LEAVE);
        mc.removeAllEventListeners(MouseEvent.MOUSE_DOWN);
        mc.removeAllEventListeners(MouseEvent.MOUSE_UP);
        mc.addEventListener(MouseEvent.MOUSE_ENTER, OnMouseEnter);
        mc.addEventListener(MouseEvent.MOUSE_LEAVE, OnMouseLeave);
        mc.addEventListener(MouseEvent.MOUSE_DOWN, OnMouseDown);
        mc.addEventListener(MouseEvent.MOUSE_UP, OnMouseUp);

        ShowState(ButtonState.up);
        Translate();
    }

    public ButtonState GetButtonState()
    {
        return state;
    }

    public void SetButtonState(ButtonState newState)
    {
        ShowState(newState);
    }

    /// <summary>
    /// Shows the caption in the current language.
    /// </summary>
    public void Translate()
    {
        TextField label = mc.getChildByName<TextField>(LabelName);
        if (label == null)
        {
            return;
        }
        label.text = Localizations.Instance.replaceText(text);
        Layout(label);
    }

    /// <summary>
    /// Left alignment starts the caption after the left piece; center alignment centres it on the
    /// clip's origin.
    /// </summary>
    private void Layout(TextField label)
    {
        float width = 0f;
        float spacing = label.textFormat.letterSpacing;
        foreach (char c in label.text)
        {
            width += label.getGlyph(c).charWidth + spacing;
        }
        float side = type == ButtonType.big ? BigSideWidth : SmallSideWidth;
        float start = alignment == Alignment.center ? -width / 2f : side;

        label.x = start;
        if (fitToText)
        {
            mc.getChildByName<MovieClip>("mcButtonLeft").x = start - side;
            mc.getChildByName<MovieClip>("mcButtonFill").x = start;
            mc.getChildByName<MovieClip>("mcButtonRight").x = start + width;
        }
    }

    /// <summary>
    /// Clip labels of the looks: "up", "ov", "dn" and "gh" for both ghosts.
    /// </summary>
    private void ShowState(ButtonState newState)
    {
        state = newState;
        switch (state)
        {
            case ButtonState.up:
                mc.gotoAndStop("up");
                break;
            case ButtonState.over:
                mc.gotoAndStop("ov");
                break;
            case ButtonState.down:
                mc.gotoAndStop("dn");
                break;
            default:
                mc.gotoAndStop("gh");
                break;
        }
    }

    private bool InputEnabled()
    {
        if (receiver == null)
        {
            return true;
        }
        RR_Interface ui = receiver.GetComponent<RR_Interface>();
        return ui == null || ui.InputEnabled;
    }

    private void Send(string message)
    {
        if (receiver != null)
        {
            receiver.SendMessage(message, this);
        }
    }

    private void OnMouseEnter(CEvent evt)
    {
        if (state == ButtonState.ghost || !InputEnabled())
        {
            return;
        }
        if (state == ButtonState.up)
        {
            ShowState(ButtonState.over);
        }
        Send("OnTranslationBtnsEnter");
    }

    private void OnMouseLeave(CEvent evt)
    {
        if (state == ButtonState.ghost)
        {
            return;
        }
        if (state == ButtonState.over || state == ButtonState.down)
        {
            ShowState(ButtonState.up);
        }
        Send("OnTranslationBtnsLeave");
    }

    private void OnMouseDown(CEvent evt)
    {
        if (state == ButtonState.ghost || state == ButtonState.ghost_with_events || !InputEnabled())
        {
            return;
        }
        ShowState(ButtonState.down);
    }

    /// <summary>
    /// A release counts as a click only after a press on the button; a ghost_with_events button
    /// reports every release, and the interface decides.
    /// </summary>
    private void OnMouseUp(CEvent evt)
    {
        if (state == ButtonState.ghost || !InputEnabled())
        {
            return;
        }
        if (state == ButtonState.ghost_with_events)
        {
            Send("OnTranslationBtnsClick");
            return;
        }
        if (state != ButtonState.down)
        {
            return;
        }
        ShowState(ButtonState.over);
        Send("OnTranslationBtnsClick");
    }
}
