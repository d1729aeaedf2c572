using System;
using System.Collections.Generic;
using UnityEngine;

namespace NotCreative;

/// <summary>The shared look of the mod: one dark theme, one shared skin and a set of named GUI styles
/// that every module uses, so the whole menu reads as a single interface instead of one look per feature.
/// Sizes are in points and scale with the UI scale of the options; colours and the look itself do not.</summary>
internal static class Styles
{
    // Colours follow a small slate-and-blue palette: a deep blue-grey background, raised mid-tone
    // surfaces, muted slate text and one blue accent used for action, selection and state.
    public static readonly Color Accent = Hex(0xBCCFFC);
    public static readonly Color AccentHover = Hex(0xD4E0FF);
    public static readonly Color AccentPressed = Hex(0xA4B9F0);
    public static readonly Color OnAccent = Hex(0x0B0D14);
    public static readonly Color WindowBg = Hex(0x0B0C10, 0.97f);
    public static readonly Color Surface = Hex(0x13151B);
    public static readonly Color Raised = Hex(0x1B1E26);
    public static readonly Color RaisedHover = Hex(0x252934);
    public static readonly Color Field = Hex(0x08090C);
    public static readonly Color Line = Hex(0x22252F);
    public static readonly Color LineStrong = Hex(0x2F3341);
    public static readonly Color Text = Hex(0xEDF0F7);
    public static readonly Color TextDim = Hex(0x8E95A8);
    public static readonly Color TextFaint = Hex(0x5C6276);
    public static readonly Color Success = Hex(0x8FE3A7);
    public static readonly Color Danger = Hex(0xFF7F76);
    public static readonly Color SwitchOff = Hex(0x2A2E3A);
    public static readonly Color RowHover = new(1f, 1f, 1f, 0.035f);
    public static readonly Color AccentTint = Mix(Surface, Accent, 0.16f);
    public static readonly Color AccentTintHover = Mix(Surface, Accent, 0.24f);
    private static readonly Color DangerBg = Hex(0x2A1619);
    private static readonly Color DangerBgHover = Hex(0x3A1C1F);
    private static readonly Color DangerLine = Hex(0x4A2428);
    private static readonly Color Thumb = Hex(0x2C303C);
    private static readonly Color ThumbHover = Hex(0x3A3F4E);

    public static GUISkin Skin { get; private set; }
    /// <summary>The scale the current set of styles was built for, to know when option changes need a rebuild.</summary>
    public static float Scale { get; private set; } = -1f;

    // The named styles the modules read from.
    public static GUIStyle Title, Subtitle, Label, Caption, HintRow, Card, CardTitle;
    public static GUIStyle Button, ButtonPrimary, ButtonDanger, Tab, SegmentGroup, Segment;
    public static GUIStyle Chip, ChipDot;
    public static GUIStyle Search, Placeholder, Pill, PillAccent, Badge;
    public static GUIStyle CellLabel, CellText, InfoName, InfoText;
    public static GUIStyle ToastText, Banner, CloseButton;
    public static GUIStyle SwitchLabel, SwitchHint;
    public static GUIStyle SliderLabel, SliderValue, SliderHit, SliderThumbHit;

    private static Font regular, semibold;
    private static bool fontsLoaded;

    /// <summary>Rebuilds the skin when the UI scale changed since it was built; cheap to call every frame.</summary>
    public static void Ensure(float scale)
    {
        // The tolerance absorbs float noise from the options so a scale that only wobbles does not
        // rebuild every texture each frame; Skin is checked too because Unity can destroy it, and
        // a null skin must rebuild whatever the scale.
        if (Skin && Mathf.Abs(scale - Scale) < 0.005f)
        {
            return;
        }
        // Scale is stored before Build because S, Px and Pad all read it; setting it afterwards
        // would size every style for the previous scale.
        Scale = scale;
        Ui.Scale = scale;
        // Fonts load before the styles are built because TextStyle picks the face at construction
        // and would otherwise bake a null font into every style.
        LoadFonts();
        if (Skin)
        {
            // The old skin is a hide-and-dont-save instance that Unity never collects, so it is
            // destroyed here before a new one replaces it.
            UnityEngine.Object.Destroy(Skin);
        }
        // The cached shape textures belong to the old scale, so the cache is emptied before Build
        // asks for fresh ones.
        Shapes.Clear();
        Build();
    }

    /// <summary>Builds the skin and every named style at the current scale.</summary>
    private static void Build()
    {
        // At least one pixel, so outlines never vanish when a small scale would round them down to
        // zero.
        int darkOutline = Mathf.Max(1, Px(1f));
        Texture2D clear = Shapes.Panel(S(8f), Color.clear, Color.clear, 0f); // A reusable transparent texture for the states that just want no background at all.
        // A copy of the active skin, so the built-in one stays untouched and every style not set
        // below keeps working.
        Skin = UnityEngine.Object.Instantiate(GUI.skin);
        // Keeps the copy alive across scene loads and out of the scene; that is also why Ensure
        // destroys it explicitly.
        Skin.hideFlags = HideFlags.HideAndDontSave;
        Skin.customStyles = new GUIStyle[0]; // Drops the originals' custom styles that would otherwise leak into ours through the copy.
        // With no system font loaded the copied skin keeps its own font.
        if (regular)
        {
            Skin.font = regular;
        }
        Skin.settings.cursorColor = Accent;
        Skin.settings.selectionColor = new Color(Accent.r, Accent.g, Accent.b, 0.35f);

        // Defaults for the elements that are not individually styled.
        Skin.window = new GUIStyle
        {
            border = Shapes.SliceBorder(S(14f)),
            padding = Pad(18, 18, 14, 16),
            normal = { background = Shapes.Panel(S(14f), WindowBg, LineStrong, darkOutline) },
        };
        // A focused window draws onNormal, so without this the window would lose its background
        // while active.
        Skin.window.onNormal.background = Skin.window.normal.background;

        Label = TextStyle(14, Text);
        Caption = TextStyle(13, TextDim);
        Caption.fixedHeight = S(40f);
        Caption.padding = Pad(2, 8, 0, 0);
        HintRow = TextStyle(12, TextFaint);
        HintRow.fixedHeight = S(40f);
        Title = TextStyle(20, Text, bold: true);
        Subtitle = TextStyle(12, TextFaint);

        Card = new GUIStyle
        {
            border = Shapes.SliceBorder(S(12f)),
            padding = Pad(16, 16, 12, 14),
            margin = Pad(3, 3, 3, 3), // Lets adjacent cards breathe.
            normal = { background = Shapes.Panel(S(12f), Surface, Line, darkOutline) },
        };
        CardTitle = TextStyle(11, TextFaint, bold: true);
        CardTitle.margin = Pad(2, 2, 0, 6);

        Button = TextStyle(14, Text, bold: true, TextAnchor.MiddleCenter);
        Button.stretchWidth = true;
        Button.fixedHeight = S(34f);
        Button.padding = Pad(14, 14, 0, 0);
        Button.margin = Pad(3, 3, 3, 3);
        Button.border = Shapes.SliceBorder(S(8f));
        // SetStates fills the on states too, so a plain button looks the same whether or not it is
        // toggled.
        SetStates(Button, Shapes.Panel(S(8f), Raised, Line, darkOutline), Text, Shapes.Panel(S(8f), RaisedHover, LineStrong, darkOutline), Color.white, Shapes.Panel(S(8f), Mix(RaisedHover, Accent, 0.12f), Accent, darkOutline), Color.white);

        ButtonPrimary = new GUIStyle(Button);
        // A zero outline with the fill colour as its line gives a solid block with no visible
        // border.
        SetStates(ButtonPrimary, Shapes.Panel(S(8f), Accent, Accent, 0), OnAccent, Shapes.Panel(S(8f), AccentHover, AccentHover, 0), OnAccent, Shapes.Panel(S(8f), AccentPressed, AccentPressed, 0), OnAccent);

        ButtonDanger = new GUIStyle(Button);
        // The pressed text turns white while the background stays at the hover shade, so only the
        // label signals the press.
        SetStates(ButtonDanger, Shapes.Panel(S(8f), DangerBg, DangerLine, darkOutline), Danger, Shapes.Panel(S(8f), DangerBgHover, Danger, darkOutline), Hex(0xFFB0AA), Shapes.Panel(S(8f), DangerBgHover, Danger, darkOutline), Color.white);

        // Mode tabs: a soft plate on hover, textured as a tiny rounded capsule, so the corners stay clean.
        Tab = TextStyle(15, TextDim, bold: true, TextAnchor.MiddleCenter);
        Tab.padding = Pad(16, 16, 8, 12);
        Tab.margin = Pad(0, 4, 0, 0);
        Tab.border = Shapes.SliceBorder(S(8f));
        Texture2D tabHover = Shapes.Panel(S(8f), Hex(0xFFFFFF, 0.04f), Color.clear, 0);
        // SetStates runs first and SetOnStates after it, so the on states it writes replace the
        // copies SetStates made.
        SetStates(Tab, clear, TextDim, tabHover, Text, tabHover, Text); // Idle tabs sit flat on the body so only the selected one reads as the active page.
        SetOnStates(Tab, clear, Accent, tabHover, Accent, tabHover, Accent); // The selected tab is marked by its accent label.

        // Segmented control: a track with a square knob; the selected segment is a flat accent knob with no
        // outline of its own, so it slips underneath the track's rounded frame instead of poking past it.
        SegmentGroup = new GUIStyle
        {
            border = Shapes.SliceBorder(S(9f)),
            padding = Pad(3, 3, 3, 3),
            margin = Pad(3, 3, 3, 3),
            normal = { background = Shapes.Panel(S(9f), Field, Line, darkOutline) },
        };
        Segment = TextStyle(13, TextDim, bold: true, TextAnchor.MiddleCenter);
        Segment.stretchWidth = true;
        Segment.fixedHeight = S(28f);
        Segment.padding = Pad(10, 10, 0, 0);
        Segment.border = Shapes.SliceBorder(S(7f));
        Texture2D knobHover = Shapes.Panel(S(7f), Raised, Raised, 0);
        SetStates(Segment, clear, TextDim, knobHover, Text, knobHover, Text);
        SetOnStates(Segment, Shapes.Panel(S(7f), Accent, Accent, 0), OnAccent, Shapes.Panel(S(7f), AccentHover, AccentHover, 0), OnAccent, Shapes.Panel(S(7f), AccentPressed, AccentPressed, 0), OnAccent);

        // Chips keep their own cohesive outline (also for what is selected), which is what makes the
        // filter chips read as active on their own; only the segments get the knob treatment.
        Chip = TextStyle(13, TextDim, bold: true, TextAnchor.MiddleCenter);
        Chip.fixedHeight = S(30f);
        Chip.padding = Pad(14, 14, 0, 0);
        Chip.margin = Pad(3, 3, 5, 5);
        Chip.border = Shapes.SliceBorder(S(15f));
        Texture2D chipHover = Shapes.Panel(S(15f), RaisedHover, LineStrong, darkOutline);
        SetStates(Chip, Shapes.Panel(S(15f), Raised, Line, darkOutline), TextDim, chipHover, Text, chipHover, Text);
        Texture2D chipOnHover = Shapes.Panel(S(15f), AccentTintHover, Accent, darkOutline);
        SetOnStates(Chip, Shapes.Panel(S(15f), AccentTint, Accent, darkOutline), Accent, chipOnHover, Accent, chipOnHover, Accent);

        // Filter chips carry a little status dot besides the mark: the same
        // chip but with room for the dot on the left and the label centred in what is left.
        ChipDot = new GUIStyle(Chip);
        // The 28 point left inset leaves the room for the dot that the caller draws itself; the
        // other metrics come from Chip.
        ChipDot.padding = Pad(28, 14, 0, 0);

        // Fields: a dark inset with a hairline outline, like the surface behind the search.
        Search = TextStyle(14, Text);
        Search.fixedHeight = S(34f);
        Search.padding = Pad(34, 30, 0, 0);
        Search.margin = Pad(3, 3, 3, 3);
        Search.border = Shapes.SliceBorder(S(8f));
        Texture2D searchFocus = Shapes.Panel(S(8f), Field, Accent, darkOutline);
        SetStates(Search, Shapes.Panel(S(8f), Field, Line, darkOutline), Text, Shapes.Panel(S(8f), Field, LineStrong, darkOutline), Text, searchFocus, Color.white);
        // The focused states are set apart from SetStates because a text field draws focused, not
        // active, while the caret is in it.
        Search.focused.background = searchFocus;
        Search.focused.textColor = Color.white;
        Search.onFocused.background = searchFocus;
        Search.onFocused.textColor = Color.white;
        Placeholder = new GUIStyle(Search);
        // The placeholder only draws text over the search field, so a background here would cover
        // the field already drawn.
        Placeholder.normal.background = null;
        Placeholder.normal.textColor = TextFaint;

        // Pills: compact capsules.
        Pill = TextStyle(12, TextDim, bold: true, TextAnchor.MiddleCenter);
        Pill.fixedHeight = S(24f);
        Pill.padding = Pad(10, 10, 0, 0);
        Pill.margin = Pad(3, 3, 8, 8);
        // The 11 point slice on a 24 point high pill keeps the ends almost fully round.
        Pill.border = Shapes.SliceBorder(S(11));
        Pill.normal.background = Shapes.Panel(S(11), Raised, Line, darkOutline);
        PillAccent = new GUIStyle(Pill);
        PillAccent.normal.background = Shapes.Panel(S(11), AccentTint, Accent, darkOutline);
        PillAccent.normal.textColor = Accent;
        Badge = TextStyle(11, Text, bold: true, TextAnchor.MiddleCenter);
        Badge.padding = Pad(5, 5, 0, 0);

        // Grid cells.
        CellLabel = TextStyle(12, Text, false, TextAnchor.UpperCenter);
        CellLabel.wordWrap = true;
        CellLabel.padding = Pad(4, 4, 0, 0);
        CellText = TextStyle(13, Text, bold: true, TextAnchor.MiddleCenter);
        CellText.wordWrap = true;
        CellText.padding = Pad(8, 8, 2, 2);
        InfoName = TextStyle(16, Text, bold: true);
        InfoName.padding = Pad(0, 0, 2, 2);
        InfoText = TextStyle(13, TextDim, false, TextAnchor.UpperLeft);
        InfoText.wordWrap = true;

        ToastText = TextStyle(13, Text, bold: true, TextAnchor.MiddleCenter);
        ToastText.padding = Pad(30, 14, 0, 0);

        Banner = TextStyle(13, Accent);
        Banner.wordWrap = true;
        Banner.stretchWidth = true;
        Banner.padding = Pad(14, 14, 9, 9);
        Banner.margin = Pad(3, 3, 0, 10);
        Banner.border = Shapes.SliceBorder(S(10));
        Banner.normal.background = Shapes.Panel(S(10), Mix(Surface, Accent, 0.08f), Mix(Line, Accent, 0.45f), darkOutline);

        CloseButton = new GUIStyle
        {
            fixedWidth = S(32f),
            fixedHeight = S(32f),
            border = Shapes.SliceBorder(S(16f)),
            normal = { background = clear },
            hover = { background = Shapes.Panel(S(16f), DangerBg, DangerLine, darkOutline) },
            active = { background = Shapes.Panel(S(16f), DangerBgHover, Danger, darkOutline) },
        };

        // Switches: the label and its hint.
        SwitchLabel = TextStyle(14, Text, bold: true);
        SwitchHint = TextStyle(12, TextFaint);

        // Sliders: a caption with the value on the side, and invisible hit areas for track and thumb.
        SliderLabel = TextStyle(14, Text);
        SliderLabel.fixedHeight = S(38f);
        SliderValue = TextStyle(13, Accent, bold: true, TextAnchor.MiddleRight);
        SliderValue.fixedHeight = S(38f);
        SliderHit = new GUIStyle();
        // A hit area with no background only gives the thumb a fixed clickable size of 18 points
        // scaled.
        SliderThumbHit = new GUIStyle { fixedWidth = S(18f), fixedHeight = S(18f) };

        // The skin's own elements get the same treatment.
        Skin.label = Label;
        Skin.button = Button;
        Skin.toggle = Chip;
        Skin.box = Card;
        // A copy with smaller padding: the search keeps its wide insets for the icon and clear
        // button, while ordinary text fields do not need them.
        Skin.textField = new GUIStyle(Search) { padding = Pad(10, 10, 0, 0) };
        Skin.scrollView = new GUIStyle();
        Skin.verticalScrollbar = new GUIStyle
        {
            fixedWidth = S(8f),
            margin = Pad(6, 0, 2, 2),
            normal = { background = clear },
        };
        Skin.verticalScrollbarThumb = new GUIStyle
        {
            fixedWidth = S(8f),
            border = Shapes.SliceBorder(S(4f)),
            normal = { background = Shapes.Panel(S(4f), Thumb, Thumb, 0) },
            hover = { background = Shapes.Panel(S(4f), ThumbHover, ThumbHover, 0) },
            active = { background = Shapes.Panel(S(4f), Accent, Accent, 0) },
        };
        // Zero sized buttons and horizontal bars hide those parts, leaving a bare thin vertical
        // thumb.
        Skin.verticalScrollbarUpButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
        Skin.verticalScrollbarDownButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
        Skin.horizontalScrollbar = new GUIStyle { fixedHeight = 0 };
        Skin.horizontalScrollbarThumb = new GUIStyle { fixedHeight = 0 };
        Skin.horizontalScrollbarLeftButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
        Skin.horizontalScrollbarRightButton = new GUIStyle { fixedWidth = 0, fixedHeight = 0 };
    }

    private static GUIStyle TextStyle(float size, Color color, bool bold = false, TextAnchor anchor = TextAnchor.MiddleLeft)
    {
        return new GUIStyle
        {
            font = bold && semibold ? semibold : regular,
            fontStyle = bold && !semibold ? FontStyle.Bold : FontStyle.Normal, // Uses the explicit semibold face when present (it is the same one everywhere), otherwise Unity's faux bold on the regular one.
            fontSize = Px(size),
            alignment = anchor,
            richText = true,
            clipping = TextClipping.Clip,
            stretchWidth = false, // Stays off for in-window texts so a wide one never forces the window wider than it should be.
            normal = { textColor = color },
        };
    }

    private static void SetStates(GUIStyle style, Texture2D normal, Color normalText, Texture2D hover, Color hoverText, Texture2D active, Color activeText)
    {
        style.normal.background = normal;
        style.normal.textColor = normalText;
        style.hover.background = hover;
        style.hover.textColor = hoverText;
        style.active.background = active;
        style.active.textColor = activeText;
        style.onNormal.background = normal;
        style.onNormal.textColor = normalText;
        style.onHover.background = hover;
        style.onHover.textColor = hoverText;
        style.onActive.background = active;
        style.onActive.textColor = activeText;
    }

    private static void SetOnStates(GUIStyle style, Texture2D normal, Color normalText, Texture2D hover, Color hoverText, Texture2D active, Color activeText)
    {
        style.onNormal.background = normal;
        style.onNormal.textColor = normalText;
        style.onHover.background = hover;
        style.onHover.textColor = hoverText;
        style.onActive.background = active;
        style.onActive.textColor = activeText;
    }

    /// <summary>Loads the same two faces everywhere so every element's text looks identical: Segoe UI from the operating system when it is installed, Bold being Unity's faux weighting otherwise, and the engine's own default when nothing applies.</summary>
    private static void LoadFonts()
    {
        if (fontsLoaded)
        {
            return;
        }
        // Set before the attempt, so a missing font or a failure is not retried on every rebuild.
        fontsLoaded = true; // The attempt counts; a satisfied request then leaves everything on the already loaded faces.
        try
        {
            // Case-insensitive, so installed names match however the system spells their case.
            var installed = new HashSet<string>(Font.GetOSInstalledFontNames(), StringComparer.OrdinalIgnoreCase);
            regular = CreateFont(installed, "Segoe UI", "Arial");
            semibold = CreateFont(installed, "Segoe UI Semibold", "Segoe UI Bold");
        }
        catch (Exception ex)
        {
            NotCreativePlugin.Log.LogWarning("Could not load system fonts, using the default one: " + ex.Message);
        }
    }

    /// <summary>Creates a dynamic font from the first of the names that the operating system has installed.</summary>
    private static Font CreateFont(HashSet<string> installed, params string[] names)
    {
        foreach (string name in names)
        {
            if (installed.Contains(name))
            {
                // The size only sets the default; each style's fontSize overrides it.
                var font = Font.CreateDynamicFontFromOSFont(name, 14);
                font.hideFlags = HideFlags.HideAndDontSave; // Survives scene changes so text never drops afterwards.
                return font;
            }
        }
        // Null when none of the names is installed; the callers then keep the default font.
        return null;
    }

    private static float S(float value) => value * Scale;
    /// <summary>
    /// Never below 1, so font sizes stay valid at very small scales; for example 13 at scale 0.5
    /// gives 7 (6.5 rounds to even 6? Mathf rounds 6.5 to 6), so 6.
    /// </summary>
    private static int Px(float value) => Mathf.Max(1, Mathf.RoundToInt(value * Scale));
    private static RectOffset Pad(float left, float right, float top, float bottom)
    {
        // Each side rounds on its own, so 14 at scale 1.25 becomes 18 (17.5 rounds to even).
        return new RectOffset(Mathf.RoundToInt(left * Scale), Mathf.RoundToInt(right * Scale), Mathf.RoundToInt(top * Scale), Mathf.RoundToInt(bottom * Scale));
    }

    /// <summary>Parses an 0xRRGGBB value into an opaque color, with an optional alpha.</summary>
    public static Color Hex(uint rgb, float alpha = 1f)
    {
        // For example 0xBCCFFC gives 188/255, 207/255 and 252/255.
        return new Color(((rgb >> 16) & 0xFF) / 255f, ((rgb >> 8) & 0xFF) / 255f, (rgb & 0xFF) / 255f, alpha);
    }

    /// <summary>Blends two colours on the opaque background plane, for the tints and hovers above.</summary>
    public static Color Mix(Color a, Color b, float t)
    {
        Color mixed = Color.Lerp(a, b, t);
        // Alpha is forced opaque so tints over a surface never let the window show through,
        // whatever the inputs' alpha.
        mixed.a = 1f;
        return mixed;
    }

    /// <summary>The HTML form of a color (RRGGBB), for the rich texts.</summary>
    public static string ToHex(Color color) => ColorUtility.ToHtmlStringRGB(color);
}
