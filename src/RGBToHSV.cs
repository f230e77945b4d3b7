/*
 * Converts an RGB colour to hue, saturation and value, packed into a Vector3 as x, y and z, each
 * in the 0 to 1 range when the channels are.
 */
using UnityEngine;

public static class RGBToHSV {
    public static Vector3 ConverRGBToHSV(Color inputColor) {
        Vector3 hsv = new Vector3(0f, 0f, 0f);
        Vector3 color_control = new Vector3(inputColor.r, inputColor.g, inputColor.b);
        float color_maximum, color_minimum;
        // Two comparisons, then two checks against blue, find the largest and smallest channel
        // without sorting.
        if (color_control.x > color_control.y) {
            color_maximum = color_control.x;
            color_minimum = color_control.y;
        } else {
            color_maximum = color_control.y;
            color_minimum = color_control.x;
        }
        if (color_control.z > color_maximum) {
            color_maximum = color_control.z;
        }
        if (color_control.z < color_minimum) {
            color_minimum = color_control.z;
        }

        hsv.z = color_maximum;
        float color_gap = color_maximum - color_minimum;
        // A zero gap means grey, black or white; hue and saturation stay 0, and the division by
        // value is skipped.
        if (color_gap != 0) {
            hsv.y = color_gap / hsv.z;
            Vector3 compute;
            // Example: pure green (0, 1, 0) gives a gap of 1 and compute.x = compute.z = 4/6, so
            // the hue is 1/3 + 4/6 - 4/6 = 1/3.
            compute.x = ((hsv.z - color_control.x) + 3 * color_gap) / (6 * color_gap);
            compute.y = ((hsv.z - color_control.y) + 3 * color_gap) / (6 * color_gap);
            compute.z = ((hsv.z - color_control.z) + 3 * color_gap) / (6 * color_gap);

            // Red wins ties. Hue is wrapped into 0..1, so (1, 0, 0.5) gives 11/12.
            if (color_control.x == hsv.z) {
                hsv.x = compute.z - compute.y;
                if (hsv.x < 0f) {
                    hsv.x += 1f;
                }
            } else if (color_control.y == hsv.z) {
                hsv.x = (1.0f / 3.0f) + compute.x - compute.z;
            } else if (color_control.z == hsv.z) {
                hsv.x = (2.0f / 3.0f) + compute.y - compute.x;
            }
        }
        return hsv;
    }
}
