/*
 * Renders a URL as a QR code texture with an icon pasted over its center and shows it on the
 * RawImage. SetPath stores the URL, rescales sourceIcon into pasteIcon at a quarter of the code
 * width, encodes the URL with ZXing and builds the texture. ChangeSize sets the size to 128 times
 * 2 to the power rate, frees the old textures through Reset and reruns SetPath with the stored
 * URL. Reset also runs when the component is destroyed.
 */
using System.Collections.Generic;
using ZXing;
using UnityEngine.UI;
using ZXing.Common;
using UnityEngine;

[RequireComponent(typeof(RawImage))]
public class QRCodeGenerator : MonoBehaviour
{
    public Texture2D sourceIcon;

    public Texture2D pasteIcon;
    private int WIDTH = 128;
    private int HEIGHT = 128;

    private Texture2D encoded;

    private string url;

    public void SetPath(string url, int rate = 1)
    {
        // An empty URL returns early and leaves the current texture and stored URL as they were.
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        this.url = url;
        ResizeIcon();
        BitMatrix BIT = GetBitMatrixBySring(url);
        this.encoded = GetEncodedTexture(BIT);
        GetComponent<RawImage>().texture = encoded;
    }

    private void ResizeIcon()
    {
        if (pasteIcon == null)
        {
            // The icon side is a quarter of WIDTH, e.g. 32 pixels for a 128-pixel code.
            pasteIcon = new Texture2D(WIDTH / 4, WIDTH / 4);
        }
        else
        {
            pasteIcon.Reinitialize(WIDTH / 4, WIDTH / 4);
        }
        // Nearest-neighbour scaling: each target pixel samples the source at its index times the
        // scale, truncated; a 256-wide source into 32 pixels reads columns 0, 8, 16 and so on.
        float sourceWidthScale = (float)sourceIcon.width / pasteIcon.width;
        float sourceHeightScale = (float)sourceIcon.height / pasteIcon.height;

        for (int x = 0; x < pasteIcon.width; x++)
        {
            for (int y = 0; y < pasteIcon.height; y++)
            {
                pasteIcon.SetPixel(x, y, sourceIcon.GetPixel((int)(x * sourceWidthScale), (int)(y * sourceHeightScale)));
            }
        }
        pasteIcon.Apply();
    }

    public void ChangeSize(int rate)
    {
        if (string.IsNullOrEmpty(url))
        {
            return;
        }
        // rate 0 gives 128 pixels, rate 2 gives 512.
        WIDTH = 128 * (int)Mathf.Pow(2, rate);
        HEIGHT = 128 * (int)Mathf.Pow(2, rate);
        ResizeIcon();
        this.Reset();
        SetPath(url);
    }

    private BitMatrix GetBitMatrixBySring(string url)
    {
        MultiFormatWriter writer = new MultiFormatWriter();
        BitMatrix BIT = writer.encode(url, BarcodeFormat.QR_CODE, WIDTH, HEIGHT, GetEncodeTypeDictionary());
        return BIT;
    }

    private Texture2D GetEncodedTexture(BitMatrix BIT)
    {
        Texture2D texture = new Texture2D(WIDTH, HEIGHT);
        // Each matrix cell is written to the texture with its two indices swapped.
        for (int x = 0; x < BIT.Height; x++)
        {
            for (int y = 0; y < BIT.Width; y++)
            {
                if (BIT[x, y])
                {
                    texture.SetPixel(y, x, Color.black);
                }
                else
                {
                    texture.SetPixel(y, x, Color.white);
                }
            }
        }

        //start draw icon to center
        int offsetWidth = texture.width / 2, offsetHeight = texture.height / 2;
        int halfPasteWidth = pasteIcon.width / 2, halfPasteHeight = pasteIcon.height / 2;
        int xposition = 0, yposition = 0;
        for (int x = 0; x < HEIGHT; x++)
        {
            for (int y = 0; y < WIDTH; y++)
            {
                xposition = x - offsetWidth;
                yposition = y - offsetHeight;

                if (Mathf.Abs(xposition) <= halfPasteWidth && Mathf.Abs(yposition) <= halfPasteHeight)
                {
                    texture.SetPixel(x, y, pasteIcon.GetPixel(xposition + halfPasteWidth, yposition + halfPasteHeight));
                }
            }
        }


        //end draw

        texture.Apply();
        return texture;
    }
    private Dictionary<EncodeHintType, object> GetEncodeTypeDictionary()
    {
        Dictionary<EncodeHintType, object> dictionary = new Dictionary<EncodeHintType, object>();
        // MARGIN 1 keeps a quiet zone of one module around the code.
        dictionary.Add(EncodeHintType.CHARACTER_SET, "UTF-8");
        dictionary.Add(EncodeHintType.MARGIN, 1);
        dictionary.Add(EncodeHintType.ERROR_CORRECTION, ZXing.QrCode.Internal.ErrorCorrectionLevel.H);
        return dictionary;
    }

    private void Reset()
    {
        // The displayed texture is detached before being destroyed so the RawImage holds no
        // destroyed reference.
        Texture texture = GetComponent<RawImage>().texture;
        GetComponent<RawImage>().texture = null;
        DestroyImmediate(texture);
        if (encoded != null)
        {
            DestroyImmediate(encoded);
            // pasteIcon is destroyed here; the next ResizeIcon then sees it as null and creates a
            // fresh one.
            DestroyImmediate(pasteIcon);
            encoded = null;
        }
        return;
    }
    private void OnDestroy()
    {
        this.Reset();
    }
}
