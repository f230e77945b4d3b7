// Stand-in for uGUI-Hypertext (setchi): RegexHypertext, a Text whose parts matching a regular
// expression are links with their own colour, calling back with the matched text when clicked. Text
// is not laid out here, so a driver or test clicks a character by its index (ClickCharacter).
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityEngine.UI;

public class RegexHypertext : Text
{
    struct Clickable
    {
        public Regex Pattern;
        public Color Color;
        public Action<string> OnClick;
    }

    readonly List<Clickable> clickables = new List<Clickable>();

    /// <summary>Makes each match of the pattern in the text a link of the colour.</summary>
    public void SetClickableByRegex(string regex, Color color, Action<string> onClick)
    {
        clickables.Add(new Clickable { Pattern = new Regex(regex), Color = color, OnClick = onClick });
    }

    public void RemoveClickable()
    {
        clickables.Clear();
    }

    /// <summary>
    /// Not part of the package: a click on the character at the index of the text. The first link
    /// that covers it is called with its matched text; true when one was.
    /// </summary>
    public bool ClickCharacter(int characterIndex)
    {
        foreach (var clickable in clickables)
        {
            foreach (Match match in clickable.Pattern.Matches(text ?? string.Empty))
            {
                if (characterIndex >= match.Index && characterIndex < match.Index + match.Length)
                {
                    clickable.OnClick(match.Value);
                    return true;
                }
            }
        }
        return false;
    }
}
