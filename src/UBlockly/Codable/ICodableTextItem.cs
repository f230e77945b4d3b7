/*
 * Text contract: set the text, its color and its background color.
 */
using UBlockly;
using UBlockly.Codable;
using Garmetor.Module;

namespace UBlockly.Codable
{
    using UnityEngine;

    public interface ICodableTextItem : ICodable
    {
        void SetText(string content);
        void SetTextColor(Color color);
        void SetTextBackgroundColor(Color color);
    }
}
