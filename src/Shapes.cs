using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace NotCreative
{
    /// <summary>
    /// Antialiased shapes built at run time as tiny white textures with alpha falloff.
    /// Rounded corners and circles are drawn by stretch-slicing a shape texture, with the
    /// anti-aliasing baked into the image.
    /// </summary>
    internal static class Shapes
    {
        private delegate float IconShape(float x, float y, float size);

        private static Texture2D logoSource;
        private static bool logoLoaded;

        private static readonly Dictionary<string, Texture2D> textures = new Dictionary<string, Texture2D>();
        private static readonly Dictionary<string, GUIStyle> styles = new Dictionary<string, GUIStyle>();
        private static readonly Dictionary<int, GUIStyle> shapeStyles = new Dictionary<int, GUIStyle>();
        private static readonly Dictionary<int, Texture2D> discs = new Dictionary<int, Texture2D>();

        /// <summary>
        /// Destroys every cached texture and forgets the cached styles.
        /// </summary>
        public static void Clear()
        {
            foreach (Texture2D texture in textures.Values)
            {
                // A texture that was already destroyed elsewhere compares as false and is skipped.
                if (texture)
                    UnityEngine.Object.Destroy(texture);
            }
            // Dropping the styles along with the textures keeps any later call from returning a
            // style whose background was just destroyed.
            textures.Clear();
            styles.Clear();
            shapeStyles.Clear();
            discs.Clear();
        }

        /// <summary>
        /// A rounded rectangle with an optional interior border, for use as a sliced
        /// background or button.
        /// </summary>
        public static Texture2D Panel(float radius, Color fill, Color border, float borderWidth = 0f)
        {
            int r = Radius(radius);
            string key = $"panel|{r}|{(Color32)fill}|{(Color32)border}|{borderWidth:0.##}";
            if (textures.TryGetValue(key, out Texture2D cached) && cached)
                return cached;

            // For example, r 6 gives a 16 px texture: two 6 px corners plus 4 px of stretchable
            // middle.
            int size = r * 2 + 4; // center region between the corners is 4px
            Texture2D texture = Rasterize(size, size, (x, y) =>
            {
                float distance = RoundedRect(x, y, 0f, 0f, size, size, r);
                // Within borderWidth of the edge the colour blends toward border, and deeper in it
                // is pure fill. The blend uses the same one-pixel ramp, so the seam is antialiased
                // too.
                Color color = borderWidth > 0f
                    ? Color.Lerp(border, fill, Coverage(distance + borderWidth))
                    : fill;
                color.a *= Coverage(distance);
                return color;
            });
            textures[key] = texture;
            return texture;
        }

        /// <summary>
        /// The 9-slice border for a <see cref="Panel"/>/<see cref="Rounded"/> texture:
        /// corners stay crisp and the uniform gutters stretch, so any size the call site
        /// asks for renders correctly.
        /// </summary>
        public static RectOffset SliceBorder(float radius)
        {
            // One pixel past the radius, so the sliced corner includes the whole antialiased rim.
            // With r 6 the inset is 7, leaving a 2 px centre in a 16 px texture.
            int inset = Radius(radius) + 1;
            return new RectOffset(inset, inset, inset, inset);
        }

        /// <summary>
        /// A sliced rounded-rectangle fill that tracks the current GUI colour.
        /// </summary>
        public static GUIStyle Rounded(float radius)
        {
            return ShapeStyle(radius, 0f);
        }

        /// <summary>
        /// A sliced rounded-rectangle outline at a fixed width.
        /// </summary>
        public static GUIStyle Outline(float radius, float width)
        {
            return ShapeStyle(radius, width);
        }

        /// <summary>
        /// A sliced rounded rectangle that tracks the current GUI colour; with outline, a
        /// hollow ring of that width.
        /// </summary>
        private static GUIStyle ShapeStyle(float radius, float outline)
        {
            int r = Radius(radius);
            // Packs the radius and the outline in tenths into one int. For example, r 6 with
            // outline 1.5 gives 6000 + 15 = 6015.
            int key = r * 1000 + Mathf.RoundToInt(outline * 10f);
            // A destroyed texture compares as false in Unity, so a style whose texture is gone is
            // rebuilt rather than returned.
            if (shapeStyles.TryGetValue(key, out GUIStyle cached) && cached.normal.background)
                return cached;

            int size = r * 2 + 4;
            Texture2D texture = Rasterize(size, size, (x, y) =>
            {
                float distance = RoundedRect(x, y, 0f, 0f, size, size, r);
                float alpha = Coverage(distance);
                if (outline > 0f)
                    alpha *= 1f - Coverage(distance + outline);
                return new Color(1f, 1f, 1f, alpha);
            });
            textures["shape|" + key] = texture;

            GUIStyle style = new GUIStyle
            {
                normal = { background = texture },
                border = SliceBorder(radius)
            };
            shapeStyles[key] = style;
            return style;
        }

        /// <summary>
        /// A glow that falls off around a rounded rectangle, sliced so any content size
        /// draws a uniform shadow around it.
        /// </summary>
        public static GUIStyle Shadow(float radius, float blur)
        {
            int r = Radius(radius);
            // At least 1 pixel, which also keeps the division by blurPixels below from being a
            // division by zero.
            int blurPixels = Mathf.Max(1, Mathf.RoundToInt(blur));
            string key = $"shadow|{r}|{blurPixels}";
            if (styles.TryGetValue(key, out GUIStyle cached) && cached.normal.background)
                return cached;

            // The rounded rectangle is inset by blurPixels on every side, leaving room for the
            // falloff. For example, r 6 with blur 8 gives 32 px.
            int size = (r + blurPixels) * 2 + 4;
            Texture2D texture = Rasterize(size, size, (x, y) =>
            {
                float distance = RoundedRect(x, y, blurPixels, blurPixels,
                    size - 2 * blurPixels, size - 2 * blurPixels, r);
                // Falloff is linear in distance and then squared, so it fades faster near the
                // outer edge. At half the blur distance alpha is 0.25, and at blurPixels it is 0.
                float falloff = 1f - Mathf.Clamp01(distance / blurPixels);
                return new Color(0f, 0f, 0f, distance <= 0f ? 1f : falloff * falloff);
            });
            textures[key] = texture;

            // The corner slice must cover both the radius and the whole blur band, otherwise
            // stretching would smear the falloff.
            int inset = r + blurPixels + 1;
            GUIStyle style = new GUIStyle
            {
                normal = { background = texture },
                border = new RectOffset(inset, inset, inset, inset)
            };
            styles[key] = style;
            return style;
        }

        /// <summary>
        /// A white anti-aliased circle, meant to be drawn tinted.
        /// </summary>
        public static Texture2D Disc(float diameter)
        {
            // At least 2 px, so the disc always has a centre between pixels.
            int size = Mathf.Max(2, Mathf.RoundToInt(diameter));
            if (discs.TryGetValue(size, out Texture2D cached) && cached)
                return cached;

            float half = size / 2f;
            Texture2D texture = Rasterize(size, size, (x, y) =>
                new Color(1f, 1f, 1f, Coverage(new Vector2(x - half, y - half).magnitude - half)));
            textures["disc|" + size] = texture;
            discs[size] = texture;
            return texture;
        }

        /// <summary>
        /// A magnifying glass, for the search box: a ring with a diagonal handle. Meant to be
        /// drawn tinted in the field's text colour.
        /// </summary>
        public static Texture2D SearchIcon(float size)
        {
            return Icon("search", size, (x, y, s) =>
            {
                // abs(distance to the centre - radius) measures distance to the circle line.
                // Subtracting the half-thickness turns that line into a ring.
                float ring = Mathf.Abs(new Vector2(x - s * 0.42f, y - s * 0.42f).magnitude - s * 0.27f) - s * 0.065f;
                float handle = Segment(x, y, s * 0.63f, s * 0.63f, s * 0.86f, s * 0.86f) - s * 0.07f;
                // The minimum of two signed distances draws the union of both shapes.
                return Mathf.Min(ring, handle);
            });
        }

        /// <summary>
        /// A crisp ×, for the close button; drawn in the text colour.
        /// </summary>
        public static Texture2D CloseIcon(float size)
        {
            return Icon("close", size, (x, y, s) =>
            {
                float first = Segment(x, y, s * 0.25f, s * 0.25f, s * 0.75f, s * 0.75f) - s * 0.065f;
                float second = Segment(x, y, s * 0.75f, s * 0.25f, s * 0.25f, s * 0.75f) - s * 0.065f;
                return Mathf.Min(first, second);
            });
        }

        /// <summary>
        /// A white anti-aliased symbol (glass, × and the like): every icon is the same
        /// rasterisation with a different distance-field test.
        /// </summary>
        private static Texture2D Icon(string name, float size, IconShape shape)
        {
            // Icons are never smaller than 4 px, so the stroke widths stay at least a fraction of
            // a pixel.
            int s = Mathf.Max(4, Mathf.RoundToInt(size));
            string key = $"icon|{name}|{s}";
            if (textures.TryGetValue(key, out Texture2D cached) && cached)
                return cached;

            Texture2D texture = Rasterize(s, s, (x, y) => new Color(1f, 1f, 1f, Coverage(shape(x, y, s))));
            textures[key] = texture;
            return texture;
        }

        /// <summary>
        /// The mod's logo: icon.png clipped to a rounded square and supersampled down.
        /// Returns null when the embedded image cannot be loaded.
        /// </summary>
        public static Texture2D Logo(float size)
        {
            // The logo is at least 8 px.
            int s = Mathf.Max(8, Mathf.RoundToInt(size));
            string key = $"logo|{s}";
            if (textures.TryGetValue(key, out Texture2D cached) && cached)
                return cached;

            Texture2D source = LoadLogoSource();
            if (!source)
                return null;

            const int samples = 4;
            float radius = s * 0.24f;
            Texture2D texture = Rasterize(s, s, (x, y) =>
            {
                Color sum = Color.clear;
                for (int i = 0; i < samples; i++)
                {
                    for (int j = 0; j < samples; j++)
                    {
                        // A 4×4 grid of subsamples inside the pixel. x - 0.5 is the pixel's left
                        // edge, and the offsets land at 1/8, 3/8, 5/8 and 7/8 of its width, which
                        // averages the source down without aliasing.
                        float u = (x - 0.5f + (i + 0.5f) / samples) / s;
                        // Shape space runs top-down but texture v runs bottom-up, so v is flipped
                        // back before reading the source image.
                        float v = 1f - (y - 0.5f + (j + 0.5f) / samples) / s;
                        sum += source.GetPixelBilinear(u, v);
                    }
                }
                Color color = sum / (samples * samples);
                color.a *= Coverage(RoundedRect(x, y, 0f, 0f, s, s, radius));
                return color;
            });
            textures[key] = texture;
            return texture;
        }

        private static Texture2D LoadLogoSource()
        {
            if (logoLoaded)
                return logoSource;

            // Tried once: icon.png is embedded in the assembly (EmbeddedResource), so this is
            // a memory read rather than a filesystem probe.
            logoLoaded = true;
            try
            {
                using Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("NotCreative.icon.png");
                using MemoryStream data = new MemoryStream();
                // A missing resource leaves logoSource null, and Logo then returns null.
                if (stream == null)
                    return null;
                stream.CopyTo(data);

                // The 2×2 size is only a placeholder: LoadImage replaces the size and contents
                // with the decoded image.
                Texture2D texture = new Texture2D(2, 2, TextureFormat.RGBA32, false)
                {
                    hideFlags = HideFlags.HideAndDontSave
                };
                if (ImageConversion.LoadImage(texture, data.ToArray()))
                    logoSource = texture;
            }
            catch (Exception error)
            {
                NotCreativePlugin.Log.LogWarning("Could not load the logo: " + error.Message);
            }
            return logoSource;
        }

        private static Texture2D Rasterize(int width, int height, Func<float, float, Color> pixel)
        {
            Texture2D texture = new Texture2D(width, height, TextureFormat.RGBA32, false)
            {
                hideFlags = HideFlags.HideAndDontSave,
                wrapMode = TextureWrapMode.Clamp,
                filterMode = FilterMode.Bilinear
            };

            Color[] colors = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                    colors[y * width + x] = pixel(x + 0.5f, height - y - 0.5f);
            }
            texture.SetPixels(colors);
            // No mipmaps are generated, and the texture stays readable on the CPU.
            texture.Apply(false, false);
            return texture;
        }

        private static int Radius(float radius)
        {
            // The radius is at least 1 px, so the slice inset and the corner shape never collapse
            // to zero.
            return Mathf.Max(1, Mathf.RoundToInt(radius));
        }

        private static float Coverage(float distance)
        {
            // Maps signed distance in pixels to alpha over a one-pixel ramp centred on the edge:
            // distance -0.5 gives 1, 0 gives 0.5, and +0.5 or more gives 0. Every shape's
            // anti-aliasing comes from this.
            return Mathf.Clamp01(0.5f - distance);
        }

        /// <summary>
        /// Signed distance to a rounded rectangle in pixel coordinates (negative inside).
        /// </summary>
        private static float RoundedRect(float px, float py, float x, float y, float width, float height, float radius)
        {
            float dx = Mathf.Abs(px - (x + width * 0.5f)) - (width * 0.5f - radius);
            float dy = Mathf.Abs(py - (y + height * 0.5f)) - (height * 0.5f - radius);
            // The exact signed distance for a box with rounded corners. The first term applies
            // outside the corner region, and the min term gives the negative inside distance.
            return new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude
                + Mathf.Min(Mathf.Max(dx, dy), 0f)
                - radius;
        }

        /// <summary>
        /// Distance from a point to a line segment.
        /// </summary>
        private static float Segment(float px, float py, float ax, float ay, float bx, float by)
        {
            Vector2 point = new Vector2(px - ax, py - ay);
            Vector2 segment = new Vector2(bx - ax, by - ay);
            // Projects the point onto the segment and clamps it to the endpoints, so the distance
            // beyond either end is measured to the nearer endpoint.
            float t = Mathf.Clamp01(Vector2.Dot(point, segment) / Vector2.Dot(segment, segment));
            return (point - segment * t).magnitude;
        }
    }
}
