/*
 * Converts between XNA Colors and HSV vectors. X is hue in sixths of the colour circle, from 0 up
 * to under 6; Y is saturation and Z is value, both from 0 to 1. Both methods use the same hue
 * scale, so a colour converted out and back differs only by byte rounding of the channels.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View
{
    static class HsvColorConverter
    {
        public static Vector3 ColorToHsv(Color color)
        {
            var rgb = color.ToVector3();

            float hue, saturation;
            // cmax is the value, and cdelta is the chroma, the spread between the largest and
            // smallest channels.
            float cmax = Math.Max(rgb.X, Math.Max(rgb.Y, rgb.Z));
            float cdelta = cmax - Math.Min(rgb.X, Math.Min(rgb.Y, rgb.Z));

            // If cmax and cmin are equal then h = 0
            if (cdelta == 0)
            {
                saturation = 0;
                hue = 0;
            }
            else
            {
                // Compute saturation
                saturation = cdelta / cmax;

                // Compute hue
                if (rgb.X == cmax) hue = (rgb.Y - rgb.Z) / cdelta;
                else if (rgb.Y == cmax) hue = 2f + (rgb.Z - rgb.X) / cdelta;
                else hue = 4f + (rgb.X - rgb.Y) / cdelta;
                // The red-max case can go negative. For r=1, g=0, b=0.5, hue is (0 - 0.5) / 1 =
                // -0.5, and adding 6 gives 5.5.
                if (hue < 0.0f) hue += 6.0f;
            }

            return new Vector3(hue, saturation, cmax);
        }

        public static Color HsvToColor(Vector3 hsv)
        {
            return HsvToColor(hsv.X, hsv.Y, hsv.Z);
        }

        public static Color HsvToColor(float h, float s, float v)
        {
            // Greys are returned directly; ColorToHsv produces h=0, s=0 for them. Zero saturation
            // with another hue still gives grey below, because c becomes 0.
            if (h == 0 && s == 0)
            {
                return new Color(v, v, v);
            }

            var c = s * v;
            // x is the middle channel's share of the chroma. For h=5.5, h % 2 is 1.5, so x = c *
            // (1 - 0.5) = c / 2.
            var x = c * (1f - Math.Abs(h % 2f - 1f));
            var m = v - c;

            // Each branch covers one sixth of the circle; any hue of 6 or more falls into the last
            // branch.
            if (h < 1)
            {
                return new Color(
                    c + m,
                    x + m,
                    0f + m);
            }
            else if (h < 2)
            {
                return new Color(
                    x + m,
                    c + m,
                    0f + m);
            }
            else if (h < 3)
            {
                return new Color(
                    0f + m,
                    c + m,
                    x + m);
            }
            else if (h < 4)
            {
                return new Color(
                    0f + m,
                    x + m,
                    c + m);
            }
            else if (h < 5)
            {
                return new Color(
                    x + m,
                    0f + m,
                    c + m);
            }
            else // (h < 6)
            {
                return new Color(
                    c + m,
                    0f + m,
                    x + m);
            }
        }
    }
}
