/*
 * Picks a name not already in a list, appending a counter in parentheses when the plain name is
 * taken.
 */
using UnityEngine;

public class NameTo
{
    public static string DefaultName(string[] duplicates, string name)
    {
        string _name = null;
        int index = 0;
        bool haveName = false;
        for (int i = 0; i < duplicates.Length; i++)
        {
            if (name == duplicates[i])
            {
                haveName = true;
                break;
            }
        }
        if (!haveName)
        {
            return name;
        }
        haveName = true;
        if (duplicates.Length != 0)
        {
            // Tries " (1)", " (2)" and so on until a suffixed name matches no entry. Example: name
            // A with duplicates A and A (1) gives A (2). A null array throws in the first loop.
            while (haveName)
            {
                index++;
                for (int i = 0; i < duplicates.Length; i++)
                {
                    if ($"{name} ({index})" == duplicates[i])
                    {
                        haveName = true;
                        break;
                    }
                    else
                    {
                        haveName = false;
                    }
                }

            }
            _name = $"{name} ({index})";
        }
        else
        {
            index++;
            _name = $"{name} ({index})";
        }

        return _name;
    }
}
