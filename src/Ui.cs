/*
 * Immediate-mode GUI helpers that scale pixel sizes by the shared Scale factor and draw custom
 * widgets into GUILayout rects. The drawing helpers act only in the Repaint event and restore
 * GUI.color afterwards, while input is read in the other event passes. Each widget must therefore
 * run on every OnGUI pass in the same order, so that layout and repaint rects line up. Widgets
 * take the current value and return the updated one, and the caller stores the result. Switch
 * keeps per-label animation progress in a static dictionary that persists across frames.
 */
using UnityEngine;

namespace NotCreative
{
    internal static class Ui
    {
        /// <summary>
        /// Multiplies by Scale, so with Scale 1.5 a size of 20 becomes 30. Width, Height, Space and
        /// the widgets pass their sizes through it.
        /// </summary>
        public static float S(float value) => value * Scale;

        public static GUILayoutOption Width(float value) => GUILayout.Width(S(value));
        public static GUILayoutOption Height(float value) => GUILayout.Height(S(value));
        public static void Space(float value) => GUILayout.Space(S(value));

        /// <summary>
        /// The drawing helpers return early unless the event is Repaint, so they do no work during
        /// layout and input passes.
        /// </summary>
        private static bool IsRepaint => Event.current.type == EventType.Repaint;

        public static void Fill(Rect rect, Color color, float radius)
        {
            if (!IsRepaint) return;
            // GUI.color tints whatever is drawn next, so restoring it keeps this tint from leaking
            // into later controls in the same pass.
            var saved = GUI.color;
            GUI.color = color;
            Shapes.Rounded(radius).Draw(rect, false, false, false, false);
            GUI.color = saved;
        }

        public static void Stroke(Rect rect, Color color, float radius, float width)
        {
            if (!IsRepaint) return;
            var saved = GUI.color;
            GUI.color = color;
            Shapes.Outline(radius, width).Draw(rect, false, false, false, false);
            GUI.color = saved;
        }

        /// <summary>
        /// The disc texture is sized from rect.width, so the rect should be square, as every call
        /// in this file makes it.
        /// </summary>
        public static void Disc(Rect rect, Color color) => DrawTexture(rect, Shapes.Disc(rect.width), color);

        public static void DrawTexture(Rect rect, Texture texture, Color color)
        {
            // The `!texture` test uses Unity's object truth check, so a null or destroyed texture
            // draws nothing.
            if (!IsRepaint || !texture) return;
            var saved = GUI.color;
            GUI.color = color;
            GUI.DrawTexture(rect, texture);
            GUI.color = saved;
        }

        public static void Divider()
        {
            // Rounds the scaled thickness to whole pixels and never goes below one: Scale 2.4
            // gives 2, and Scale 0.4 rounds to 0, which is raised to 1.
            var thickness = Mathf.Max(1f, Mathf.Round(S(1f)));
            var rect = GUILayoutUtility.GetRect(1f, thickness, GUILayout.ExpandWidth(true));
            DrawTexture(rect, Texture2D.whiteTexture, Styles.Line);
        }

        /// <summary>
        /// Shrinks each side by amount, so width and height each lose twice that; an 18-wide rect
        /// inset by 5 becomes 8 wide.
        /// </summary>
        public static Rect Inset(Rect rect, float amount)
            => new Rect(rect.x + amount, rect.y + amount, rect.width - amount * 2f, rect.height - amount * 2f);

        public static void Caption(string text)
            => GUILayout.Label(text, Styles.Caption);

        public static void Hint(string text)
            => GUILayout.Label(text, Styles.HintRow);

        public static void BeginCard(string title, params GUILayoutOption[] options)
        {
            GUILayout.BeginVertical(Styles.Card, options);
            // A null title gives a card without a heading.
            if (title != null) GUILayout.Label(title.ToUpperInvariant(), Styles.CardTitle);
        }

        /// <summary>
        /// Closes the vertical group opened by BeginCard, and the two must always be called as a
        /// pair.
        /// </summary>
        public static void EndCard() => GUILayout.EndVertical();

        // Segmented rocker switch occupying exactly `width`.
        public static int Segmented(int selected, string[] options, float width)
        {
            GUILayout.BeginHorizontal(Styles.SegmentGroup, Width(width));
            for (var i = 0; i < options.Length; i++)
            {
                // Clicking the current segment only turns its toggle off, which is ignored, so a
                // selection never clears. Clicking another segment moves the selection to its
                // index.
                var on = i == selected;
                if (GUILayout.Toggle(on, options[i], Styles.Segment) && !on) selected = i;
            }
            GUILayout.EndHorizontal();
            return selected;
        }

        public static bool Chip(string text, bool on, Color? dot = null)
        {
            // Returns whether a click flipped the chip this pass, not its new state. With a dot,
            // the ChipDot style is used and the disc is painted over it afterwards.
            var toggled = GUILayout.Toggle(on, text, dot.HasValue ? Styles.ChipDot : Styles.Chip) != on;
            if (dot.HasValue && IsRepaint)
            {
                // GetLastRect gives the rect the Toggle just used, so the dot sits 12 scaled
                // pixels in from its left edge, centred vertically.
                var rect = GUILayoutUtility.GetLastRect();
                var ds = S(8f);
                Disc(new Rect(rect.x + S(12f), rect.center.y - ds / 2f, ds, ds), dot.Value);
            }
            return toggled;
        }

        // Pill picker. Wraps to further rows when the panel is too narrow.
        public static int ChipFlow(int selected, string[] labels, Color[] dots, float width)
        {
            // The row budget is scaled here. Each chip's width comes from CalcSize plus its
            // horizontal margins, measured with the shared measure content.
            var available = S(width);
            var used = 0f;
            var open = false;
            for (var i = 0; i < labels.Length; i++)
            {
                // A chip shows a dot only when dots is given and its entry has non-zero alpha.
                // When dots is not null, it must be at least as long as labels.
                var dotted = dots != null && dots[i].a > 0f;
                var style = dotted ? Styles.ChipDot : Styles.Chip;
                measure.text = labels[i];
                var needed = style.CalcSize(measure).x + style.margin.horizontal;
                // The first chip always starts the first row however wide it is.
                if (open && used + needed > available)
                {
                    // Flexible space before each row ends keeps that row's chips packed to the
                    // left.
                    GUILayout.FlexibleSpace();
                    GUILayout.EndHorizontal();
                    open = false;
                }
                if (!open)
                {
                    GUILayout.BeginHorizontal();
                    open = true;
                    used = 0f;
                }
                // Any click selects the clicked chip, and clicking the selected chip leaves the
                // selection as it is.
                if (Chip(labels[i], i == selected, dotted ? (Color?)dots[i] : null)) selected = i;
                used += needed;
            }
            // Closes the last row. With no labels, no row was opened and nothing is emitted.
            if (open)
            {
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
            }
            return selected;
        }

        public static bool Switch(bool value, string label, string hint = null)
        {
            var rect = GUILayoutUtility.GetRect(S(100f), S(hint != null ? 48f : 36f), GUILayout.ExpandWidth(true));
            var e = Event.current;
            var hot = rect.Contains(e.mousePosition);
            // A left click anywhere in the row flips the value and consumes the event, so later
            // controls don't also react to it.
            if (e.type == EventType.MouseDown && e.button == 0 && hot) { value = !value; e.Use(); }
            if (e.type == EventType.Repaint)
            {
                if (hot) Fill(rect, Styles.RowHover, S(8f));
                // Animation state is keyed by label, so switches that share a label also share one
                // animation.
                var t = Animate(label, value ? 1f : 0f);
                var pill = new Rect(rect.x + S(8f), rect.center.y - S(11f), S(40f), S(22f));
                Fill(pill, Color.Lerp(Styles.SwitchOff, Styles.Accent, t), S(11f));
                var d = S(16f);
                // The knob travels from 3 pixels inside the pill's left edge to 3 pixels inside
                // its right edge, a distance of 40 − 16 − 6 = 18 scaled pixels.
                Disc(new Rect(pill.x + S(3f) + t * (pill.width - d - S(6f)), pill.y + S(3f), d, d),
                     Color.Lerp(Styles.TextDim, Styles.OnAccent, t));
                var x = pill.xMax + S(14f);
                var w = rect.xMax - x - S(6f);
                if (hint != null)
                {
                    GUI.Label(new Rect(x, rect.y + S(5f), w, S(21f)), label, Styles.SwitchLabel);
                    GUI.Label(new Rect(x, rect.y + S(25f), w, S(18f)), hint, Styles.SwitchHint);
                }
                else GUI.Label(new Rect(x, rect.y, w, rect.height), label, Styles.SwitchLabel);
            }
            return value;
        }

        /// <summary>
        /// Holds each label's switch progress between 0 and 1. Entries are never removed.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<string, float> switchAnimation = new System.Collections.Generic.Dictionary<string, float>();

        private static float Animate(string key, float target)
        {
            // A label seen for the first time starts at its target, so a new switch appears in
            // place without animating.
            if (!switchAnimation.TryGetValue(key, out var current)) current = target;
            // Moves 9 units per second of unscaled time, so a full 0→1 change takes about 0.11 s
            // whatever the game's time scale.
            current = Mathf.MoveTowards(current, target, Time.unscaledDeltaTime * 9f);
            switchAnimation[key] = current;
            return current;
        }

        public static float Slider(string label, float value, float min, float max)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, Styles.SliderLabel, Width(118f));
            var rect = GUILayoutUtility.GetRect(S(80f), S(38f), GUILayout.ExpandWidth(true));
            var thumb = S(18f);
            var track = new Rect(rect.x, rect.center.y - thumb / 2f, rect.width, thumb);
            // HorizontalSlider handles dragging through the hit styles; the visible track and
            // thumb are painted separately below.
            value = GUI.HorizontalSlider(track, value, min, max, Styles.SliderHit, Styles.SliderThumbHit);
            // Ranges whose max is above 20 snap to whole numbers and others snap to tenths: 2.46
            // becomes 2.5, and 37.6 with max 100 becomes 38.
            value = max > 20f ? Mathf.Round(value) : Mathf.Round(value * 10f) / 10f;
            if (IsRepaint)
            {
                var fraction = Mathf.InverseLerp(min, max, value);
                var bar = new Rect(track.x + thumb / 2f, track.center.y - S(3f), track.width - thumb, S(6f));
                Fill(bar, Styles.SwitchOff, S(3f));
                // The fill is never narrower than the bar's height, so at the minimum it still
                // shows as a round cap.
                Fill(new Rect(bar.x, bar.y, Mathf.Max(bar.height, bar.width * fraction), bar.height), Styles.Accent, S(3f));
                var th = new Rect(track.x + fraction * (track.width - thumb), track.y, thumb, thumb);
                Disc(th, Styles.Accent);
                Disc(Inset(th, S(5f)), Styles.OnAccent);
            }
            // The number format follows the same max > 20 rule as the rounding.
            GUILayout.Label("×" + value.ToString(max > 20f ? "0" : "0.0"), Styles.SliderValue, Width(56f));
            GUILayout.EndHorizontal();
            return value;
        }

        private static readonly GUIContent measure = new GUIContent();

        public static float Scale = 1f;

        public static string Search(string value, float width)
        {
            value = value ?? "";
            var rect = GUILayoutUtility.GetRect(S(width), S(34f), Styles.Search, Width(width));
            var clearRect = new Rect(rect.xMax - S(30f), rect.y, S(30f), rect.height);
            var e = Event.current;
            // The clear click is handled before the TextField sees the mouse-down. Keyboard focus
            // is dropped so the field shows the emptied value.
            if (value.Length > 0 && e.type == EventType.MouseDown && e.button == 0 && clearRect.Contains(e.mousePosition))
            {
                value = "";
                GUIUtility.keyboardControl = 0;
                e.Use();
            }
            // Typed input is capped at 64 characters.
            value = GUI.TextField(rect, value, 64, Styles.Search);
            if (IsRepaint)
            {
                var icon = S(16f);
                DrawTexture(new Rect(rect.x + S(11f), rect.center.y - icon / 2f, icon, icon), Shapes.SearchIcon(icon), Styles.TextFaint);
                // The placeholder appears only while the field is empty; otherwise a clear cross
                // is drawn, brighter when the mouse is over it.
                if (value.Length == 0) Styles.Placeholder.Draw(rect, "Search…", false, false, false, false);
                else
                {
                    var cross = S(11f);
                    DrawTexture(new Rect(clearRect.center.x - cross / 2f, clearRect.center.y - cross / 2f, cross, cross),
                                Shapes.CloseIcon(cross),
                                clearRect.Contains(e.mousePosition) ? Styles.Text : Styles.TextFaint);
                }
            }
            return value;
        }
    }
}
