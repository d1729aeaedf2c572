/*
 * Draws a five-tab cheat window with Unity's immediate-mode GUI and turns clicks into game changes
 * for the host or a single player. Open raises the cursor-opener count on every live MPEventSystem
 * and remembers which ones it raised. Close lowers exactly those counts. OnGUI must run every GUI
 * event while open, and Update must run every frame. Anything that changes the game is queued from
 * inside OnGUI and only runs in Update, each action guarded so one failure is reported without
 * stopping the rest. Changes that would alter the window's control layout wait in a second list
 * and are applied at the next Layout event.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection.Emit;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using R2API;
using R2API.Utils;
using RoR2;
using RoR2.ExpansionManagement;
using RoR2.UI;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;
using Random = UnityEngine.Random;

namespace NotCreative
{
    /// <summary>
    /// Holds all per-tab selections, search strings, scroll positions and cached filter results for
    /// the life of the instance, so they survive closing and reopening the window.
    /// </summary>
    internal sealed class CreativeMenu
    {
        /// <summary>
        /// Index order matches the switch in DrawWindow: 0 to 3 pick their own tab, and any other
        /// value falls through to the World tab.
        /// </summary>
        private static readonly string[] TabNames = { "Items", "Equipment", "Player", "Spawn", "World" };
        /// <summary>
        /// Index 0 means no category filter. Index i from 1 up selects entries whose Category value
        /// is i - 1, and the count and colour arrays from Catalogs are read in that same order.
        /// </summary>
        private static readonly string[] ItemFilterNames = { "All", "Common", "Uncommon", "Legendary", "Boss", "Lunar", "Void", "Food", "Other" };
        /// <summary>
        /// Same scheme as the item filters: index 0 is everything, and index i matches equipment
        /// Category i - 1.
        /// </summary>
        private static readonly string[] EquipmentFilterNames = { "All", "Normal", "Lunar", "Boss", "Elite aspects" };
        /// <summary>
        /// Same scheme again: index 0 is everything, and index i matches interactable Category i -
        /// 1.
        /// </summary>
        private static readonly string[] InteractableFilterNames = { "All", "Chests", "Shrines", "Drones", "Printers", "Portals", "Other" };
        private static readonly string[] GiveModeNames = { "Give", "Drop" };
        private static readonly string[] SpawnModeNames = { "Monsters", "Interactables" };
        private static readonly string[] TeamNames = { "Enemy", "Ally" };
        /// <summary>
        /// Parallel to AmountNames. The segmented control returns one index that is used for both
        /// arrays, so the two must keep the same length and order.
        /// </summary>
        private static readonly int[] Amounts = { 1, 5, 10, 50, 100 };
        private static readonly string[] AmountNames = { "1", "5", "10", "50", "100" };
        /// <summary>
        /// Parallel to SpawnCountNames, in the same way as Amounts and AmountNames.
        /// </summary>
        private static readonly int[] SpawnCounts = { 1, 3, 5, 10, 20 };
        private static readonly string[] SpawnCountNames = { "1", "3", "5", "10", "20" };
        /// <summary>
        /// Shown on buttons through ShortNumber, so 100000 reads as "+$100k".
        /// </summary>
        private static readonly uint[] MoneyAmounts = { 100, 1000, 10000, 100000 };
        private static readonly uint[] CoinAmounts = { 1, 10, 100 };
        private static readonly uint[] LevelAmounts = { 1, 5, 10, 50 };

        /// <summary>
        /// GUI.Window uses this id to recognise the same window from one frame to the next.
        /// </summary>
        private const int WindowId = 20035;
        private const float WindowWidth = 1120f;
        private const float WindowHeight = 760f;
        /// <summary>
        /// Unscaled width for rows and grids that span the whole window. Ui.S scales it later,
        /// together with the other sizes.
        /// </summary>
        private const float InnerWidth = WindowWidth - 36f;
        /// <summary>
        /// Unscaled widths of the two columns used by the Player and World tabs.
        /// </summary>
        private const float LeftColumn = 410f;
        private const float RightColumnInner = 624f;

        /// <summary>
        /// Static so other code can check whether the menu is up without a reference to it. Only
        /// Open and Close set it.
        /// </summary>
        public static bool IsOpen { get; private set; }

        private readonly PlayerCheats cheats;
        /// <summary>
        /// Event systems whose cursor count Open raised. Close lowers only these, so the counts
        /// stay balanced even if systems appear or disappear while the menu is open.
        /// </summary>
        private readonly List<MPEventSystem> cursorHolders = new List<MPEventSystem>();
        /// <summary>
        /// Reused buffers for DrawGameCursor, so each repaint does not allocate a new list or
        /// corner array.
        /// </summary>
        private readonly List<Image> cursorImages = new List<Image>();
        private readonly Vector3[] cursorCorners = new Vector3[4];
        /// <summary>
        /// Game-changing actions collected during GUI events. Update runs them and then clears the
        /// list.
        /// </summary>
        private readonly List<Action> queued = new List<Action>();
        /// <summary>
        /// UI-state changes collected during GUI events. OnGUI runs them at the next Layout event.
        /// </summary>
        private readonly List<Action> deferredUi = new List<Action>();

        /// <summary>
        /// Starts at -1 so the first OnGUI always centres the window. ComputeScale never returns
        /// less than 0.4.
        /// </summary>
        private float windowScale = -1f;
        private Rect windowRect;
        /// <summary>
        /// The window rect as it stood when the current GUI.Window call began. Drawing inside the
        /// window uses this instead of windowRect, which GUI.Window may replace with a dragged
        /// position.
        /// </summary>
        private Rect drawnWindowRect;

        private int tab;
        /// <summary>
        /// Reset at the start of every DrawWindow and set by DrawGrid when the mouse is over a
        /// cell. DrawInfoBar reads it later in the same pass.
        /// </summary>
        private IconEntry hovered;

        public CreativeMenu(PlayerCheats cheats)
        {
            // The Player tab reads and writes this object's switches and sliders directly.
            this.cheats = cheats;
        }

        public void Toggle()
        {
            if (IsOpen)
            {
                Close();
            }
            else
            {
                Open();
            }
        }

        /// <summary>
        /// The IsOpen guard stops a second call from raising the cursor counts twice.
        /// </summary>
        public void Open()
        {
            if (IsOpen)
            {
                return;
            }

            IsOpen = true;
            // Builds the catalogs before any tab reads Catalogs.Items, Equipment, Survivors and
            // the rest.
            Catalogs.EnsureBuilt();

            // Let the real game cursor show, over the real game UI.
            if (MPEventSystem.readOnlyInstancesList != null)
            {
                // Each holder that is still alive gets one increment and goes into cursorHolders,
                // which is the record Close undoes.
                foreach (MPEventSystem holder in MPEventSystem.readOnlyInstancesList)
                {
                    if (holder)
                    {
                        // Incremented rather than set, so other users of the same count keep their
                        // share.
                        holder.cursorOpenerCount++;
                        cursorHolders.Add(holder);
                    }
                }
            }

            TimeControl.OnMenuOpened();
        }

        /// <summary>
        /// The IsOpen guard stops a second call from lowering the cursor counts below what Open
        /// added.
        /// </summary>
        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }

            IsOpen = false;

            // Holders that have been destroyed since Open fail Unity's null check and are skipped.
            foreach (MPEventSystem holder in cursorHolders)
            {
                if (holder)
                {
                    holder.cursorOpenerCount--;
                }
            }
            // Emptied so the next Open starts a fresh record.
            cursorHolders.Clear();

            TimeControl.OnMenuClosed();
        }

        /// <summary>
        /// Runs the actions queued by menu buttons outside the GUI pass. Returning early when the
        /// list is empty keeps idle frames free of work.
        /// </summary>
        public void Update()
        {
            if (queued.Count == 0)
            {
                return;
            }

            // Takes a snapshot and clears the list before running anything. An action that queues
            // more work then adds to a fresh list for the next Update instead of changing the list
            // this loop is reading.
            Action[] actions = queued.ToArray();
            queued.Clear();
            foreach (Action action in actions)
            {
                // Each action gets its own try block. A failing action shows its message through
                // Notifier and is logged, and the actions after it still run.
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    Notifier.Error("Something went wrong: " + ex.Message);
                    NotCreativePlugin.Log.LogError(ex);
                }
            }
        }

        /// <summary>
        /// Button handlers call this for anything that touches the game, because those handlers run
        /// inside OnGUI.
        /// </summary>
        private void Queue(Action action)
        {
            queued.Add(action);
        }

        // Run a small bit of code next frame from a menu button, so the menu never changes
        // shape while we are still inside one of its own layout or event passes.
        private void Defer(Action action)
        {
            deferredUi.Add(action);
        }

        /// <summary>
        /// Runs once for each GUI event. The order is: work out the scale, prepare the styles,
        /// flush deferred UI changes, swap in the menu skin, draw the backdrop and shadow, draw the
        /// window, keep it on screen, and restore the skin.
        /// </summary>
        public void OnGUI()
        {
            if (!IsOpen)
            {
                return;
            }

            float scale = ComputeScale();
            // Styles are prepared for the current scale before any of them is used in this event.
            Styles.Ensure(scale);

            // Flush last frame's menu changes the first time layout runs this frame, so we
            // never change control counts between the layout and repaint passes.
            if (Event.current.type == EventType.Layout && deferredUi.Count > 0)
            {
                // Runs inside the Layout check, so tab or mode switches land before GUILayout
                // measures the controls that both passes of this frame will see.
                foreach (Action action in deferredUi)
                {
                    action();
                }

                deferredUi.Clear();
            }

            // The previous skin is put back at the end, so GUI code that runs after this menu
            // keeps its own look.
            GUISkin previousSkin = GUI.skin;
            GUI.skin = Styles.Skin;

            float width = Ui.S(WindowWidth);
            float height = Ui.S(WindowHeight);
            // The window is centred again only when the scale changes. A dragged position is kept
            // until then. For example, a change from 1 to 0.8 re-centres it at the new size.
            if (scale != windowScale)
            {
                windowRect = new Rect((Screen.width - width) / 2f, (Screen.height - height) / 2f, width, height);
                windowScale = scale;
            }

            if (Event.current.type == EventType.Repaint)
            {
                if (TimeControl.MenuPaused)
                {
                    // A 35% black veil over the whole screen, shown only while the menu has the
                    // game paused.
                    Ui.DrawTexture(new Rect(0f, 0f, Screen.width, Screen.height), Texture2D.whiteTexture, new Color(0f, 0f, 0f, 0.35f));
                }

                float shadow = Ui.S(30f);
                // The shadow rect sticks out 30 scaled units on every side and is moved down by 8,
                // so the shadow falls a little below the window.
                Rect shape = new Rect(windowRect.x - shadow, windowRect.y - shadow + Ui.S(8f), windowRect.width + shadow * 2f, windowRect.height + shadow * 2f);
                Color before = GUI.color;
                GUI.color = new Color(1f, 1f, 1f, 0.6f);
                Shapes.Shadow(Ui.S(14f), shadow).Draw(shape, false, false, false, false);
                GUI.color = before;
            }

            // Captured before GUI.Window returns a rect that may have been dragged, so the drawing
            // code inside sees the same origin it is drawn at.
            drawnWindowRect = windowRect;
            windowRect = GUI.Window(WindowId, windowRect, DrawWindow, GUIContent.none);
            // Keeps the window on screen. Mathf.Max(0, ...) handles a screen narrower than the
            // window: with Screen.width 1000 and width 1120 the limit is 0, so x is pinned to the
            // left edge.
            windowRect.x = Mathf.Clamp(windowRect.x, 0f, Mathf.Max(0f, Screen.width - width));
            windowRect.y = Mathf.Clamp(windowRect.y, 0f, Mathf.Max(0f, Screen.height - height));

            GUI.skin = previousSkin;
        }

        /// <summary>
        /// Scales with screen height against 1080 times the user's UiScale. It is capped so the
        /// window plus a 40-unit margin still fits, floored at 0.4, and rounded to steps of 0.02.
        /// At 1280×720 with UiScale 1: 720/1080 = 0.667, the caps are 1.10 and 0.9, and 0.667 × 50
        /// = 33.3 rounds to 33, giving 0.66.
        /// </summary>
        private static float ComputeScale()
        {
            float scale = Screen.height / 1080f * NotCreativePlugin.UiScale.Value;
            scale = Mathf.Min(scale, Screen.width / (WindowWidth + 40f), Screen.height / (WindowHeight + 40f));
            return Mathf.Round(Mathf.Max(scale, 0.4f) * 50f) / 50f;
        }

        // ---- Window -------------------------------------------------------

        private void DrawWindow(int id)
        {
            // Cleared first, so the info bar only shows something the mouse is over during this
            // pass.
            hovered = null;

            DrawHeader();
            DrawTabs();

            // A banner is shown when there is no run or this game is a client, but the tab content
            // is still drawn below it.
            string banner = BannerText();
            if (banner != null)
            {
                GUILayout.Label(banner, Styles.Banner);
            }

            switch (tab)
            {
                case 0:
                    DrawItemsTab();
                    break;
                case 1:
                    DrawEquipmentTab();
                    break;
                case 2:
                    DrawPlayerTab();
                    break;
                case 3:
                    DrawSpawnTab();
                    break;
                default:
                    DrawWorldTab();
                    break;
            }

            Ui.Space(8f);
            DrawInfoBar();
            DrawGameCursor();

            // The drag handle is the top 60 scaled units of the window. The right 60 are left out
            // so the close button is not a drag area.
            GUI.DragWindow(new Rect(0f, 0f, drawnWindowRect.width - Ui.S(60f), Ui.S(60f)));
        }

        private void DrawHeader()
        {
            // The header row is 46 scaled units high, with a logo, the title block, status pills
            // and the close button.
            GUILayout.BeginHorizontal(Ui.Height(46f));

            Rect logo = GUILayoutUtility.GetRect(Ui.S(42f), Ui.S(42f), Ui.Width(42f), Ui.Height(42f));
            Ui.DrawTexture(logo, Shapes.Logo(logo.width), Color.white);
            Ui.Space(12f);

            GUILayout.BeginVertical();
            GUILayout.Label("NotCreative", Styles.Title);
            GUILayout.Label("Creative menu   ·   v1.1.0", Styles.Subtitle);
            GUILayout.EndVertical();

            GUILayout.FlexibleSpace();

            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            if (TimeControl.MenuPaused)
            {
                GUILayout.Label("Paused", Styles.PillAccent);
            }

            if (Run.instance)
            {
                // The mode pill reads "Host" or "Single-player" when NetworkServer.active is true,
                // and "Client" otherwise.
                GUILayout.Label(NetworkServer.active ? (RoR2Application.isInSinglePlayer ? "Single-player" : "Host") : "Client", Styles.Pill);
                // stageClearCount counts cleared stages, so 0 cleared shows "Stage 1".
                GUILayout.Label($"Stage {Run.instance.stageClearCount + 1}", Styles.Pill);
            }

            GUILayout.Label($"{NotCreativePlugin.MenuKey.Value} to close", Styles.Pill);
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            Ui.Space(8f);

            GUILayout.BeginVertical();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button(GUIContent.none, Styles.CloseButton))
            {
                // Queued rather than called here, so IsOpen and the cursor counts stay as they are
                // for the rest of this GUI pass.
                Queue(Close);
            }

            // The empty button's rect is reused to paint the cross centred on it. The cross turns
            // to the danger colour while the mouse is over it.
            Rect close = GUILayoutUtility.GetLastRect();
            float crossSize = Ui.S(13f);
            Ui.DrawTexture(new Rect(close.center.x - crossSize / 2f, close.center.y - crossSize / 2f, crossSize, crossSize),
                Shapes.CloseIcon(crossSize), close.Contains(Event.current.mousePosition) ? Styles.Danger : Styles.TextDim);
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        private void DrawTabs()
        {
            Ui.Space(10f);
            GUILayout.BeginHorizontal();
            for (int i = 0; i < TabNames.Length; i++)
            {
                bool selected = i == tab;
                // GUILayout.Toggle keeps returning true for the tab that is already selected. The
                // !selected test means only a click on a different tab switches tabs.
                if (GUILayout.Toggle(selected, TabNames[i], Styles.Tab) && !selected)
                {
                    // The for-loop variable i is shared by every iteration. Without this copy the
                    // deferred lambda would see i after the loop ended (5), and the default case
                    // would open the World tab.
                    int target = i;
                    Defer(() => tab = target);
                }

                // The underline is painted only during Repaint, because GetLastRect gives the real
                // tab position only after layout.
                if (selected && Event.current.type == EventType.Repaint)
                {
                    Rect underline = GUILayoutUtility.GetLastRect();
                    Ui.Fill(new Rect(underline.x + Ui.S(14f), underline.yMax - Ui.S(3f), underline.width - Ui.S(28f), Ui.S(3f)), Styles.Accent, Ui.S(1.5f));
                }
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            Ui.Divider();
            Ui.Space(12f);
        }

        /// <summary>
        /// Returns null when a run is active and this game is the server, and the banner is then
        /// left out.
        /// </summary>
        private static string BannerText()
        {
            if (!Run.instance)
            {
                return "No run is active. Start a run (single-player, or host a lobby) to use the menu.";
            }

            if (!NetworkServer.active)
            {
                return "You're a client in someone else's lobby. NotCreative only works for the host or in single-player.";
            }

            return null;
        }

        /// <summary>
        /// The icon and badge rects are reserved in every pass so the layout stays the same.
        /// Painting happens only during Repaint.
        /// </summary>
        private void DrawInfoBar()
        {
            string title;
            string line;
            if (hovered != null)
            {
                // Rich-text title with the entry's colour on its name, and a smaller, fainter
                // subtitle whose size follows the scale.
                title = $"<color=#{Styles.ToHex(hovered.Color)}>{hovered.Name}</color>   <size={Mathf.RoundToInt(Ui.S(12f))}><color=#{Styles.ToHex(Styles.TextFaint)}>{hovered.Subtitle}</color></size>";
                // A single space keeps the description line at full height when the entry has no
                // description.
                line = string.IsNullOrEmpty(hovered.Description) ? " " : hovered.Description;
            }
            else
            {
                title = $"<color=#{Styles.ToHex(Styles.TextDim)}>Hover over something to see what it is</color>";
                // Shown when nothing is hovered, to explain where spawned things appear.
                line = "Spawned things appear where your crosshair was pointing when you opened the menu.";
            }

            GUILayout.BeginHorizontal(Styles.Card, Ui.Height(76f));
            GUILayout.BeginVertical(Ui.Width(48f));
            GUILayout.FlexibleSpace();
            Rect icon = GUILayoutUtility.GetRect(Ui.S(48f), Ui.S(48f), Ui.Width(48f), Ui.Height(48f));
            GUILayout.FlexibleSpace();
            GUILayout.EndVertical();
            Ui.Space(14f);

            GUILayout.BeginVertical(GUILayout.ExpandWidth(true));
            GUILayout.Label(title, Styles.InfoName);
            GUILayout.Label(line, Styles.InfoText, GUILayout.ExpandWidth(true));
            GUILayout.EndVertical();

            // A 320-unit strip on the right of the card is kept for the toast pill.
            Rect badge = GUILayoutUtility.GetRect(Ui.S(320f), Ui.S(48f), Ui.Width(320f), GUILayout.ExpandHeight(true));
            GUILayout.EndHorizontal();

            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            Ui.Fill(icon, Styles.Field, Ui.S(10f));
            // Uses the hovered entry's icon when it has one. Otherwise it draws the logo, at 50%
            // alpha when idle and 25% when hovering an entry without an icon.
            if (hovered != null && hovered.Icon)
            {
                Color before = GUI.color;
                GUI.color = Color.white;
                GUI.DrawTextureWithTexCoords(Ui.Inset(icon, Ui.S(5f)), hovered.Icon, hovered.Uv, true);
                GUI.color = before;
            }
            else
            {
                Ui.DrawTexture(Ui.Inset(icon, Ui.S(8f)), Shapes.Logo(icon.width - Ui.S(16f)), new Color(1f, 1f, 1f, hovered != null ? 0.25f : 0.5f));
            }

            DrawToast(badge);
        }

        /// <summary>
        /// Shows the latest Notifier message as a pill aligned to the right of area, and only while
        /// Notifier.IsRecent is true.
        /// </summary>
        private static void DrawToast(Rect area)
        {
            if (!Notifier.IsRecent)
            {
                return;
            }

            float age = Time.unscaledTime - Notifier.ShownAt;
            // fade stays at 1 until the message is 4 seconds old, then falls in a straight line to
            // 0 at 5 seconds. At age 4.5 it is 0.5.
            float fade = Mathf.Clamp01(5f - age);

            Color tint = Notifier.IsError ? Styles.Danger : Styles.Success;
            GUIContent text = new GUIContent(Notifier.Message);
            // The pill is as wide as the text, but never wider than the area given to it.
            float width = Mathf.Min(Styles.ToastText.CalcSize(text).x, area.width);
            float height = Ui.S(34f);
            Rect pill = new Rect(area.xMax - width, area.center.y - height / 2f, width, height);

            // Fill, outline, dot and text all take the same fade, so the whole pill fades out
            // together.
            Ui.Fill(pill, WithAlpha(Styles.Mix(Styles.Surface, tint, 0.14f), fade), height / 2f);
            Ui.Stroke(pill, WithAlpha(Styles.Mix(Styles.Line, tint, 0.6f), fade), height / 2f, Mathf.Max(1f, Ui.S(1f)));

            float dot = Ui.S(8f);
            Ui.Disc(new Rect(pill.x + Ui.S(14f), pill.center.y - dot / 2f, dot, dot), WithAlpha(tint, fade));

            Color before = GUI.color;
            GUI.color = new Color(1f, 1f, 1f, fade);
            GUI.Label(pill, text, Styles.ToastText);
            GUI.color = before;
        }

        /// <summary>
        /// Multiplies the alpha instead of replacing it, so a colour that is already see-through
        /// stays that much fainter. Color is a struct, so the caller's value is unchanged.
        /// </summary>
        private static Color WithAlpha(Color color, float alpha)
        {
            color.a *= alpha;
            return color;
        }

        // ---- Shared helpers -----------------------------------------------

        private static Inventory LocalInventory()
        {
            // Returns null when there is no local master. Callers then show empty counts and no
            // equipment.
            CharacterMaster master = Helpers.LocalMaster;
            return master ? master.inventory : null;
        }

        /// <summary>
        /// What one grid cell looks like for one draw. A null or empty Badge hides the pill, Dim
        /// fades the whole cell, and Selected draws the accent outline.
        /// </summary>
        private struct Cell
        {
            public IconEntry Entry;
            public string Badge;
            public bool Dim;
            public bool Selected;
        }

        private enum CellLayout { Icon, IconLabel, Text }

        /// <summary>
        /// Scroll state for one grid, kept between frames. ViewHeight is the visible height
        /// measured at the last Repaint, and it is 0 until the first one.
        /// </summary>
        private sealed class Grid
        {
            public Vector2 Scroll;
            public float ViewHeight;
        }

        /// <summary>
        /// Index -1 means nothing was clicked. Button uses Unity's numbering: 0 is the left button
        /// and 1 the right.
        /// </summary>
        private struct Click
        {
            public int Index;
            public int Button;
            public bool Shift;
        }

        // Filters a catalog on demand and remembers the answer, so the menu does no work on
        // frames where nothing has changed. The catalogs never change in place, so the result
        // can't go stale.
        private sealed class Filter<T> where T : IconEntry
        {
            /// <summary>
            /// source, sourceCount and key together describe the input that result was built from.
            /// </summary>
            private IList<T> source;
            private int sourceCount = -1;
            private string key;
            private readonly List<T> result = new List<T>();

            public List<T> Apply(IList<T> items, string search, int mode, Func<T, bool> predicate)
            {
                // A null search counts as empty. The query is trimmed and lower-cased, and
                // string.Contains compares ordinally.
                string query = (search ?? "").Trim().ToLowerInvariant();
                // The cache key joins mode and query with a newline. Mode 3 and query "fire" give
                // "3\nfire", and the newline keeps the mode part separate from the text.
                string look = mode + "\n" + query;
                // The cache is reused only for the same list instance, the same count and the same
                // key. The count check notices a list that has grown since the last call.
                if (ReferenceEquals(items, source) && items.Count == sourceCount && look == key)
                {
                    return result;
                }

                source = items;
                sourceCount = items.Count;
                key = look;

                // result is cleared and refilled in place, so every call returns the same List
                // object. Callers that keep the entries past this frame must copy them.
                result.Clear();
                foreach (T entry in items)
                {
                    if (!predicate(entry))
                    {
                        continue;
                    }

                    if (query.Length == 0 || entry.Search.Contains(query))
                    {
                        result.Add(entry);
                    }
                }

                return result;
            }
        }

        // A scrolling grid of equal cells. Only rows inside the visible part are built and
        // drawn; a mouse press on a cell is reported back as a click.
        private bool DrawGrid(Grid grid, int count, Func<int, Cell> cellAt, CellLayout layout, float cellWidth, float cellHeight, float width, out Click click)
        {
            click = new Click { Index = -1 };
            Event current = Event.current;
            float cellW = Ui.S(cellWidth);
            float cellH = Ui.S(cellHeight);
            // Works out how many cells fit across the width after an 18-unit allowance. With width
            // 1084, scale 1 and cellWidth 70: (1084 - 18) / 70 = 15.2, so 15 columns. Rows are
            // rounded up, so 100 entries take 7 rows.
            int columns = Mathf.Max(1, Mathf.FloorToInt((Ui.S(width) - Ui.S(18f)) / cellW));
            int rows = (count + columns - 1) / columns;

            grid.Scroll = GUILayout.BeginScrollView(grid.Scroll, false, false, GUILayout.ExpandHeight(true));
            // Reserves the full content height even though only visible rows are built, so the
            // scroll bar matches the whole list. A minimum of 1 keeps an empty grid valid.
            Rect area = GUILayoutUtility.GetRect(columns * cellW, Mathf.Max(rows * cellH, 1f), GUILayout.ExpandWidth(false));

            float top = grid.Scroll.y;
            // Until a Repaint has measured the view, a 4000-unit band is treated as visible so the
            // first frame still shows rows.
            float bottom = grid.Scroll.y + (grid.ViewHeight > 0f ? grid.ViewHeight : 4000f);
            // Inside the scroll view the mouse is in content coordinates. This test stops a hidden
            // cell scrolled out of the band from taking hover or clicks.
            bool mouseInView = current.mousePosition.y >= top && current.mousePosition.y <= bottom;
            float gap = Ui.S(3f);

            for (int row = 0; row < rows; row++)
            {
                float y = area.y + row * cellH;
                // Rows wholly above or below the visible band are skipped, both for drawing and
                // for hit tests.
                if (y + cellH < top || y > bottom)
                {
                    continue;
                }

                for (int column = 0; column < columns; column++)
                {
                    int index = row * columns + column;
                    if (index >= count)
                    {
                        break;
                    }

                    Rect rect = new Rect(area.x + column * cellW + gap, y + gap, cellW - gap * 2f, cellH - gap * 2f);
                    Cell cell = cellAt(index);
                    // Icons are requested only for cells that are actually built, so entries that
                    // are never scrolled into view never ask for theirs.
                    cell.Entry.RequestIcon();

                    bool hover = mouseInView && rect.Contains(current.mousePosition);
                    if (hover)
                    {
                        hovered = cell.Entry;
                        if (current.type == EventType.MouseDown)
                        {
                            // Only MouseDown is reported. Use() consumes the event so no other
                            // control handles the same press.
                            click = new Click { Index = index, Button = current.button, Shift = current.shift };
                            current.Use();
                        }
                    }

                    if (current.type == EventType.Repaint)
                    {
                        DrawCell(rect, cell, layout, hover);
                    }
                }
            }

            GUILayout.EndScrollView();
            if (current.type == EventType.Repaint)
            {
                // The scroll view's rect is only reliable during Repaint, so ViewHeight is updated
                // there and used on the next pass.
                grid.ViewHeight = GUILayoutUtility.GetLastRect().height;
            }

            return click.Index >= 0;
        }

        // Every visible grid cell is the same tile: a rounded card with the item's colour behind
        // the icon, a coloured underline, and the name or stack count on top.
        private static void DrawCell(Rect rect, Cell cell, CellLayout layout, bool hover)
        {
            IconEntry entry = cell.Entry;
            Color tint = entry.Color;
            float radius = Ui.S(9f);

            Ui.Fill(rect, hover ? Styles.RaisedHover : Styles.Raised, radius);
            // The tint layer's alpha is 0.03 when dimmed, 0.17 when hovered and 0.09 otherwise.
            Ui.Fill(rect, new Color(tint.r, tint.g, tint.b, cell.Dim ? 0.03f : hover ? 0.17f : 0.09f), radius);

            float underline = rect.width - Ui.S(22f);
            Ui.Fill(new Rect(rect.center.x - underline / 2f, rect.yMax - Ui.S(6f), underline, Ui.S(3f)),
                new Color(tint.r, tint.g, tint.b, cell.Dim ? 0.25f : 0.9f), Ui.S(1.5f));

            Color before = GUI.color;
            // GUI.color dims the icon or text to 30% alpha for Dim cells. It is put back before
            // the badge is drawn, so the badge is never dimmed.
            GUI.color = cell.Dim ? new Color(1f, 1f, 1f, 0.3f) : Color.white;

            switch (layout)
            {
                case CellLayout.Icon:
                    if (entry.Icon)
                    {
                        // The Icon layout leaves a 16-unit margin and places the square icon 6
                        // units below the top of the cell.
                        float icon = Mathf.Min(rect.width, rect.height) - Ui.S(16f);
                        GUI.DrawTextureWithTexCoords(new Rect(rect.center.x - icon / 2f, rect.y + Ui.S(6f), icon, icon), entry.Icon, entry.Uv);
                    }
                    else
                    {
                        // An entry without an icon shows its own name instead.
                        GUI.Label(rect, entry.Name, Styles.CellText);
                    }
                    break;
                case CellLayout.IconLabel:
                    // The IconLabel layout keeps 52 units below the icon for the name, which is
                    // drawn even when there is no icon.
                    float size = Mathf.Min(rect.width - Ui.S(24f), rect.height - Ui.S(52f));
                    Rect iconRect = new Rect(rect.center.x - size / 2f, rect.y + Ui.S(7f), size, size);
                    if (entry.Icon)
                    {
                        GUI.DrawTextureWithTexCoords(iconRect, entry.Icon, entry.Uv);
                    }
                    GUI.Label(new Rect(rect.x, iconRect.yMax + Ui.S(3f), rect.width, rect.yMax - iconRect.yMax - Ui.S(8f)), entry.Name, Styles.CellLabel);
                    break;
                default:
                    GUI.Label(new Rect(rect.x, rect.y, rect.width, rect.height - Ui.S(4f)), entry.Name, Styles.CellText);
                    break;
            }

            GUI.color = before;

            if (!string.IsNullOrEmpty(cell.Badge))
            {
                GUIContent label = new GUIContent(cell.Badge);
                float height = Ui.S(18f);
                // The badge is at least as wide as it is tall, so a one-digit count sits in a
                // circle.
                float width = Mathf.Max(height, Styles.Badge.CalcSize(label).x);
                Rect pill = new Rect(rect.xMax - width - Ui.S(4f), rect.y + Ui.S(4f), width, height);
                Ui.Fill(pill, new Color(0f, 0f, 0f, 0.72f), height / 2f);
                GUI.Label(pill, label, Styles.Badge);
            }

            // The selected outline takes priority over the hover outline, and only one of them is
            // drawn.
            if (cell.Selected)
            {
                Ui.Stroke(rect, Styles.Accent, radius, Ui.S(2f));
            }
            else if (hover)
            {
                Ui.Stroke(rect, new Color(1f, 1f, 1f, 0.3f), radius, Mathf.Max(1f, Ui.S(1f)));
            }
        }

        // ---- Mouse cursor -------------------------------------------------

        // Draws the game's own cursor (its sprite, colour and size) at the mouse position, so
        // it's the same cursor the game uses rather than the operating system's one.
        private void DrawGameCursor()
        {
            if (Event.current.type != EventType.Repaint)
            {
                return;
            }

            Color saved = GUI.color;
            foreach (MPEventSystem holder in cursorHolders)
            {
                // Skips event systems that have been destroyed or whose cursor is currently
                // hidden.
                if (!holder || !holder.isCursorVisible)
                {
                    continue;
                }

                CursorIndicatorController indicator = holder.GetComponentInChildren<CursorIndicatorController>();
                if (!indicator)
                {
                    continue;
                }

                // Unity fills the passed list with the active Image components and clears it
                // first, so the shared buffer holds only this indicator's images.
                indicator.GetComponentsInChildren(false, cursorImages);
                foreach (Image image in cursorImages)
                {
                    if (!image.enabled || !image.sprite)
                    {
                        continue;
                    }

                    Canvas canvas = image.canvas;
                    // Overlay canvases map world points to the screen with a null camera. Other
                    // render modes need the canvas's camera.
                    Camera camera = canvas && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
                    image.rectTransform.GetWorldCorners(cursorCorners);
                    // Corner 0 is bottom-left and corner 2 is top-right, which gives the sprite's
                    // screen-space bounds.
                    Vector2 min = RectTransformUtility.WorldToScreenPoint(camera, cursorCorners[0]);
                    Vector2 max = RectTransformUtility.WorldToScreenPoint(camera, cursorCorners[2]);

                    // Screen y grows upward and GUI y grows downward, so the top edge is
                    // Screen.height - max.y. The window origin is then subtracted because this
                    // draws inside the window. With Screen.height 1080, max.y 600 and window y
                    // 100, the top is 380.
                    Rect target = new Rect(min.x - drawnWindowRect.x, Screen.height - max.y - drawnWindowRect.y, max.x - min.x, max.y - min.y);
                    GUI.color = image.color;
                    GUI.DrawTextureWithTexCoords(target, image.sprite.texture, Helpers.SpriteUv(image.sprite));
                }
            }

            GUI.color = saved;
        }

        // ---- Items --------------------------------------------------------

        private int itemFilter;
        private int itemAmount;
        private int itemMode;
        private bool showHidden;
        private string itemSearch = "";
        private readonly Grid itemGrid = new Grid();
        private readonly Filter<ItemEntry> itemView = new Filter<ItemEntry>();
        /// <summary>
        /// Cached chip labels, and the showHidden value they were counted with, so the labels are
        /// rebuilt when that toggle changes.
        /// </summary>
        private string[] itemChipLabels;
        private bool itemChipLabelsHidden;

        /// <summary>
        /// Draws the item search bar, amount, give/drop mode, category chips, the item grid and the
        /// bulk buttons. A grid click is turned into a queued give, drop or remove.
        /// </summary>
        private void DrawItemsTab()
        {
            Inventory inventory = LocalInventory();
            // Read before the amount control below runs, so a click in this pass uses the amount
            // shown at the start of the pass.
            int amount = Amounts[itemAmount];

            GUILayout.BeginHorizontal();
            itemSearch = Ui.Search(itemSearch, 280f);
            Ui.Space(14f);
            Ui.Caption("Amount");
            itemAmount = Ui.Segmented(itemAmount, AmountNames, 250f);
            Ui.Space(14f);
            itemMode = Ui.Segmented(itemMode, GiveModeNames, 150f);
            GUILayout.FlexibleSpace();
            if (Ui.Chip("Show hidden", showHidden))
            {
                // The hidden toggle is deferred, because it changes how many cells and chips are
                // laid out.
                Defer(() => showHidden = !showHidden);
            }
            GUILayout.EndHorizontal();

            itemFilter = Ui.ChipFlow(itemFilter, ItemChipLabels(), ItemChipDots(), InnerWidth);
            Ui.Space(4f);

            // Copied to locals so the predicate and the cache key agree on one filter for this
            // pass.
            int filter = itemFilter;
            bool hidden = showHidden;
            // The cache key mode is filter * 2 plus 1 when hidden items are shown, so each
            // combination is distinct. Filter 3 with hidden shown gives 7.
            List<ItemEntry> items = itemView.Apply(Catalogs.Items, itemSearch, filter * 2 + (hidden ? 1 : 0),
                e => (hidden || !e.Hidden) && (filter == 0 || (int)e.Category == filter - 1));

            if (DrawGrid(itemGrid, items.Count, i => ItemCell(items[i], inventory), CellLayout.Icon, 70f, 70f, InnerWidth, out Click click))
            {
                ItemEntry item = items[click.Index];
                // Captured now, so the queued action uses the mode that was set when the click
                // happened.
                bool drop = itemMode == 1;

                if (click.Button == 1)
                {
                    // Right click removes the chosen amount. Shift passes int.MaxValue as the
                    // count to remove.
                    int count = click.Shift ? int.MaxValue : amount;
                    Queue(() => GameActions.RemoveItem(item, count));
                }
                else if (click.Button == 0)
                {
                    Queue(() =>
                    {
                        if (drop)
                        {
                            // Drop mode turns the item into its pickup index and drops the amount.
                            // Give mode adds it to the inventory directly.
                            GameActions.DropPickup(PickupCatalog.FindPickupIndex(item.Index), item.Name, amount);
                        }
                        else
                        {
                            GameActions.GiveItem(item, amount);
                        }
                    });
                }
            }

            Ui.Space(6f);
            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Clear inventory", Styles.ButtonDanger, Ui.Width(170f)))
            {
                Queue(GameActions.ClearInventory);
            }

            if (GUILayout.Button($"Give all shown  ×{amount}", Styles.Button, Ui.Width(210f)))
            {
                // Copied because the Filter returns the same list every frame, and the queued
                // action runs later.
                ItemEntry[] shown = items.ToArray();
                Queue(() => GameActions.GiveItems(shown, amount));
            }
            GUILayout.FlexibleSpace();
            Ui.Hint("Left click: give      Right click: remove      Shift + right click: remove all");
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// The badge shows the permanent stack count when it is above zero. With no inventory the
        /// count is 0, so there is no badge. Items locked out by the run's expansions are dimmed.
        /// </summary>
        private static Cell ItemCell(ItemEntry item, Inventory inventory)
        {
            int held = inventory ? inventory.GetItemCountPermanent(item.Index) : 0;
            return new Cell
            {
                Entry = item,
                Badge = held > 0 ? held.ToString() : null,
                Dim = Run.instance && Run.instance.IsItemExpansionLocked(item.Index),
            };
        }

        /// <summary>
        /// Chip i from 1 up shows counts[i - 1]. "All" shows their sum. With counts of 40, 30 and
        /// 20 over three categories, "All" reads 90.
        /// </summary>
        private string[] ItemChipLabels()
        {
            if (itemChipLabels == null || itemChipLabelsHidden != showHidden)
            {
                // The counts are taken with or without hidden items to match what the grid is
                // currently showing.
                int[] counts = showHidden ? Catalogs.ItemCategoryCountsWithHidden : Catalogs.ItemCategoryCounts;

                itemChipLabels = new string[ItemFilterNames.Length];
                int total = 0;
                for (int i = 1; i < ItemFilterNames.Length; i++)
                {
                    itemChipLabels[i] = Counted(ItemFilterNames[i], counts[i - 1]);
                    total += counts[i - 1];
                }

                itemChipLabels[0] = Counted(ItemFilterNames[0], total);
                itemChipLabelsHidden = showHidden;
            }

            return itemChipLabels;
        }

        /// <summary>
        /// Slot 0 is left as default(Color), and the category colours fill slots from 1 up, so the
        /// dots line up with ItemFilterNames.
        /// </summary>
        private static Color[] ItemChipDots()
        {
            Color[] dots = new Color[ItemFilterNames.Length];
            Array.Copy(Catalogs.ItemCategoryColors, 0, dots, 1, Catalogs.ItemCategoryColors.Length);
            return dots;
        }

        /// <summary>
        /// Appends the count in the faint text colour after two spaces, using rich text.
        /// </summary>
        private static string Counted(string name, int count)
        {
            return $"{name}  <color=#{Styles.ToHex(Styles.TextFaint)}>{count}</color>";
        }

        // ---- Equipment ----------------------------------------------------

        private int equipmentFilter;
        private int equipmentMode;
        private string equipmentSearch = "";
        private readonly Grid equipmentGrid = new Grid();
        private readonly Filter<EquipmentEntry> equipmentView = new Filter<EquipmentEntry>();
        private string[] equipmentChipLabels;

        /// <summary>
        /// Draws equipment search, mode, the equipped pill and the equipment grid. A left click
        /// queues a drop or an equip, and other buttons do nothing here.
        /// </summary>
        private void DrawEquipmentTab()
        {
            Inventory inventory = LocalInventory();
            // EquipmentIndex.None when there is no inventory, which shows as "Nothing".
            EquipmentIndex current = inventory ? inventory.currentEquipmentIndex : EquipmentIndex.None;

            GUILayout.BeginHorizontal();
            equipmentSearch = Ui.Search(equipmentSearch, 280f);
            Ui.Space(14f);
            equipmentMode = Ui.Segmented(equipmentMode, GiveModeNames, 150f);
            GUILayout.FlexibleSpace();
            Ui.Caption("Equipped");
            GUILayout.Label(EquipmentName(current), current == EquipmentIndex.None ? Styles.Pill : Styles.PillAccent);
            Ui.Space(6f);
            if (GUILayout.Button("Remove", Styles.Button, Ui.Width(100f)))
            {
                Queue(GameActions.RemoveEquipment);
            }
            GUILayout.EndHorizontal();

            equipmentFilter = Ui.ChipFlow(equipmentFilter, EquipmentChipLabels(), EquipmentChipDots(), InnerWidth);
            Ui.Space(4f);

            int filter = equipmentFilter;
            // Here the cache key is the filter alone, because equipment has no hidden toggle.
            List<EquipmentEntry> view = equipmentView.Apply(Catalogs.Equipment, equipmentSearch, filter,
                e => filter == 0 || (int)e.Category == filter - 1);

            // A local function, so the grid callback can mark the equipped entry as Selected and
            // dim entries locked out by the run's expansions.
            Cell Cell(int i) => new Cell
            {
                Entry = view[i],
                Selected = view[i].Index == current,
                Dim = Run.instance && Run.instance.IsEquipmentExpansionLocked(view[i].Index),
            };

            if (DrawGrid(equipmentGrid, view.Count, Cell, CellLayout.Icon, 70f, 70f, InnerWidth, out Click click) && click.Button == 0)
            {
                EquipmentEntry equipment = view[click.Index];
                if (equipmentMode == 1)
                {
                    // Drop mode always drops a single copy.
                    Queue(() => GameActions.DropPickup(PickupCatalog.FindPickupIndex(equipment.Index), equipment.Name, 1));
                }
                else
                {
                    Queue(() => GameActions.SetEquipment(equipment));
                }
            }

            Ui.Space(6f);
            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            Ui.Hint("Left click: equip (replaces what you're holding)");
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Built once, on first use. Each equipment Category cast to int has to be below
        /// EquipmentFilterNames.Length - 1, or the counting step fails.
        /// </summary>
        private string[] EquipmentChipLabels()
        {
            if (equipmentChipLabels == null)
            {
                int[] counts = new int[EquipmentFilterNames.Length - 1];
                foreach (EquipmentEntry equipment in Catalogs.Equipment)
                {
                    counts[(int)equipment.Category]++;
                }

                equipmentChipLabels = new string[EquipmentFilterNames.Length];
                equipmentChipLabels[0] = Counted(EquipmentFilterNames[0], Catalogs.Equipment.Count);
                for (int i = 1; i < EquipmentFilterNames.Length; i++)
                {
                    equipmentChipLabels[i] = Counted(EquipmentFilterNames[i], counts[i - 1]);
                }
            }

            return equipmentChipLabels;
        }

        private static Color[] EquipmentChipDots()
        {
            Color[] dots = new Color[EquipmentFilterNames.Length];
            Array.Copy(Catalogs.EquipmentCategoryColors, 0, dots, 1, Catalogs.EquipmentCategoryColors.Length);
            return dots;
        }

        /// <summary>
        /// Looks the name up with a linear search of the catalog. An index the catalog does not
        /// list falls back to the enum's own text.
        /// </summary>
        private static string EquipmentName(EquipmentIndex index)
        {
            if (index == EquipmentIndex.None)
            {
                return "Nothing";
            }

            foreach (EquipmentEntry equipment in Catalogs.Equipment)
            {
                if (equipment.Index == index)
                {
                    return equipment.Name;
                }
            }

            return index.ToString();
        }

        // ---- Player -------------------------------------------------------

        private Vector2 playerScroll;

        /// <summary>
        /// Two columns: a scrolling left column of cheat switches and stat sliders, and a right
        /// column with resources and the survivor grid.
        /// </summary>
        private void DrawPlayerTab()
        {
            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));

            playerScroll = GUILayout.BeginScrollView(playerScroll, false, false, Ui.Width(LeftColumn), GUILayout.ExpandHeight(true));

            Ui.BeginCard("Cheats");
            // The switches and sliders write straight to cheats during the GUI pass. Only the
            // buttons further down go through Queue.
            cheats.GodMode = Ui.Switch(cheats.GodMode, "God mode", "You can't take damage");
            cheats.NoCooldowns = Ui.Switch(cheats.NoCooldowns, "No cooldowns", "Skills and equipment recharge instantly");
            cheats.Fly = Ui.Switch(cheats.Fly, "Fly", "Jump to go up, Left Ctrl to go down");
            cheats.Noclip = Ui.Switch(cheats.Noclip, "Noclip", "Fly through walls and floors");
            cheats.FlySpeed = Ui.Slider("Fly speed", cheats.FlySpeed, 1f, 10f);
            Ui.EndCard();

            Ui.BeginCard("Stats");
            float move = Ui.Slider("Move speed", cheats.MoveSpeedMult, 1f, 10f);
            float damage = Ui.Slider("Damage", cheats.DamageMult, 1f, 100f);
            float attack = Ui.Slider("Attack speed", cheats.AttackSpeedMult, 1f, 10f);
            // The three multipliers are written back, and MarkStatsDirty is called once, only when
            // at least one slider moved this pass.
            if (move != cheats.MoveSpeedMult || damage != cheats.DamageMult || attack != cheats.AttackSpeedMult)
            {
                cheats.MoveSpeedMult = move;
                cheats.DamageMult = damage;
                cheats.AttackSpeedMult = attack;
                cheats.MarkStatsDirty();
            }

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Reset stats", Styles.Button, Ui.Width(130f)))
            {
                cheats.ResetStats();
            }
            GUILayout.EndHorizontal();
            Ui.EndCard();

            GUILayout.EndScrollView();
            Ui.Space(6f);

            GUILayout.BeginVertical(GUILayout.ExpandHeight(true));
            Ui.BeginCard("Resources");
            AmountRow("Money", MoneyAmounts, "$", amount => GameActions.GiveMoney(amount));
            AmountRow("Lunar coins", CoinAmounts, "", amount => GameActions.GiveLunarCoins(amount));

            // Shows level 0 when there is no TeamManager.
            uint levels = TeamManager.instance ? TeamManager.instance.GetTeamLevel(TeamIndex.Player) : 0;
            AmountRow($"Level  <color=#{Styles.ToHex(Styles.Accent)}>{levels}</color>", LevelAmounts, "", amount => GameActions.AddLevels(amount));

            GUILayout.BeginHorizontal();
            GUILayout.Label("Health", Styles.Caption, Ui.Width(120f));
            if (GUILayout.Button("Full heal", Styles.Button))
            {
                Queue(GameActions.Heal);
            }
            if (GUILayout.Button("Revive", Styles.Button))
            {
                Queue(GameActions.Revive);
            }
            GUILayout.EndHorizontal();
            Ui.EndCard();

            Ui.BeginCard("Change survivor", GUILayout.ExpandHeight(true));
            CharacterMaster master = Helpers.LocalMaster;
            GameObject currentBody = master ? master.bodyPrefab : null;
            List<SurvivorEntry> survivors = Catalogs.Survivors;
            // A survivor counts as selected when its body prefab is the one the local master uses
            // now.
            Cell Cell(int i) => new Cell { Entry = survivors[i], Selected = currentBody && survivors[i].Def.bodyPrefab == currentBody };

            if (DrawGrid(survivorGrid, survivors.Count, Cell, CellLayout.IconLabel, 100f, 118f, RightColumnInner, out Click click)
                && click.Button == 0)
            {
                SurvivorEntry survivor = survivors[click.Index];
                Queue(() => GameActions.ChangeSurvivor(survivor));
            }
            Ui.EndCard();
            GUILayout.EndVertical();

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// One labelled row with a "+" button for each amount. foreach gives each lambda its own
        /// copy of amount, so every button queues its own value.
        /// </summary>
        private void AmountRow(string label, uint[] amounts, string prefix, Action<uint> action)
        {
            GUILayout.BeginHorizontal();
            GUILayout.Label(label, Styles.Caption, Ui.Width(120f));
            foreach (uint amount in amounts)
            {
                if (GUILayout.Button($"+{prefix}{ShortNumber(amount)}", Styles.Button))
                {
                    Queue(() => action(amount));
                }
            }
            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Uses integer division by 1000 above 999: 10000 gives "10k", and 1500 gives "1k".
        /// </summary>
        private static string ShortNumber(uint value)
        {
            return value >= 1000 ? (value / 1000) + "k" : value.ToString();
        }

        private readonly Grid survivorGrid = new Grid();

        // ---- Spawn --------------------------------------------------------

        private int spawnMode;
        private int spawnCount;
        private int spawnTeam;
        private int spawnElite;
        private int interactableFilter;
        private string monsterSearch = "";
        private string interactableSearch = "";
        private readonly Grid monsterGrid = new Grid();
        private readonly Grid interactableGrid = new Grid();
        private readonly Filter<MonsterEntry> monsterView = new Filter<MonsterEntry>();
        private readonly Filter<InteractableEntry> interactableView = new Filter<InteractableEntry>();
        private string[] eliteNames;
        private Color[] eliteDots;
        private string[] interactableChipLabels;

        /// <summary>
        /// Draws the mode switch, spawn count and kill button, then either the monster list or the
        /// interactable list.
        /// </summary>
        private void DrawSpawnTab()
        {
            GUILayout.BeginHorizontal();
            int mode = Ui.Segmented(spawnMode, SpawnModeNames, 300f);
            // A mode switch is deferred, because it replaces the whole list below. The count
            // control changes only its own selection and is stored straight away.
            if (mode != spawnMode)
            {
                Defer(() => spawnMode = mode);
            }
            Ui.Space(14f);
            Ui.Caption("Count");
            spawnCount = Ui.Segmented(spawnCount, SpawnCountNames, 240f);
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Kill all enemies", Styles.ButtonDanger, Ui.Width(170f)))
            {
                Queue(GameActions.KillAllEnemies);
            }
            GUILayout.EndHorizontal();

            if (spawnMode == 0)
            {
                DrawMonsters();
            }
            else
            {
                DrawInteractables();
            }
        }

        private void DrawMonsters()
        {
            int count = SpawnCounts[spawnCount];

            // The elite labels and dots are rebuilt whenever the elite catalog's size changes.
            // spawnElite is reset to 0 so it cannot point past the new list.
            if (eliteNames == null || eliteNames.Length != Catalogs.Elites.Count + 1)
            {
                eliteNames = new string[Catalogs.Elites.Count + 1];
                eliteDots = new Color[eliteNames.Length];
                eliteNames[0] = "No elite";
                for (int i = 0; i < Catalogs.Elites.Count; i++)
                {
                    eliteNames[i + 1] = Catalogs.Elites[i].Name;
                    eliteDots[i + 1] = Catalogs.Elites[i].Color;
                }

                spawnElite = 0;
            }

            GUILayout.BeginHorizontal();
            monsterSearch = Ui.Search(monsterSearch, 280f);
            Ui.Space(14f);
            Ui.Caption("Team");
            spawnTeam = Ui.Segmented(spawnTeam, TeamNames, 180f);
            GUILayout.FlexibleSpace();
            Ui.Hint("Allies follow you and fight for you");
            GUILayout.EndHorizontal();
            spawnElite = Ui.ChipFlow(spawnElite, eliteNames, eliteDots, InnerWidth);
            Ui.Space(4f);

            // Mode 0 and an always-true predicate, so only the search text narrows the monster
            // list.
            List<MonsterEntry> list = monsterView.Apply(Catalogs.Monsters, monsterSearch, 0, _ => true);

            if (DrawGrid(monsterGrid, list.Count, i => new Cell { Entry = list[i] }, CellLayout.IconLabel, 100f, 118f, InnerWidth, out Click click)
                && click.Button == 0)
            {
                MonsterEntry monster = list[click.Index];
                bool ally = spawnTeam == 1;
                // Chip index 0 is "No elite", so chip i maps to Catalogs.Elites[i - 1].
                EliteDef elite = spawnElite > 0 ? Catalogs.Elites[spawnElite - 1].Def : null;
                Queue(() => GameActions.SpawnMonster(monster, count, ally, elite));
            }
        }

        private void DrawInteractables()
        {
            // Makes sure the interactable catalog is filled before the labels and the list below
            // read it.
            Catalogs.EnsureInteractables();

            int count = SpawnCounts[spawnCount];

            GUILayout.BeginHorizontal();
            interactableSearch = Ui.Search(interactableSearch, 280f);
            GUILayout.FlexibleSpace();
            Ui.Hint("Spawns where your crosshair is pointing");
            GUILayout.EndHorizontal();

            interactableFilter = Ui.ChipFlow(interactableFilter, InteractableChipLabels(), InteractableChipDots(), InnerWidth);
            Ui.Space(4f);

            int filter = interactableFilter;
            List<InteractableEntry> list = interactableView.Apply(Catalogs.Interactables, interactableSearch, filter,
                e => filter == 0 || (int)e.Category == filter - 1);

            // Interactables are shown as text-only cells, 214 by 46 units. A left click queues a
            // spawn of the chosen count.
            if (DrawGrid(interactableGrid, list.Count, i => new Cell { Entry = list[i] }, CellLayout.Text, 214f, 46f, InnerWidth, out Click click)
                && click.Button == 0)
            {
                InteractableEntry entry = list[click.Index];
                Queue(() => GameActions.SpawnInteractable(entry, count));
            }
        }

        /// <summary>
        /// Built once, on first use, like the equipment labels. Each Category must index inside
        /// InteractableFilterNames.Length - 1 slots.
        /// </summary>
        private string[] InteractableChipLabels()
        {
            if (interactableChipLabels == null)
            {
                int[] counts = new int[InteractableFilterNames.Length - 1];
                foreach (InteractableEntry entry in Catalogs.Interactables)
                {
                    counts[(int)entry.Category]++;
                }

                interactableChipLabels = new string[InteractableFilterNames.Length];
                interactableChipLabels[0] = Counted(InteractableFilterNames[0], Catalogs.Interactables.Count);
                for (int i = 1; i < InteractableFilterNames.Length; i++)
                {
                    interactableChipLabels[i] = Counted(InteractableFilterNames[i], counts[i - 1]);
                }
            }

            return interactableChipLabels;
        }

        private static Color[] InteractableChipDots()
        {
            Color[] dots = new Color[InteractableFilterNames.Length];
            Array.Copy(Catalogs.InteractableCategoryColors, 0, dots, 1, Catalogs.InteractableCategoryColors.Length);
            return dots;
        }

        // ---- World --------------------------------------------------------

        private Vector2 worldScroll;
        private readonly Grid stageGrid = new Grid();

        /// <summary>
        /// Two columns: a scrolling left column of enemy, teleporter and time controls, and a right
        /// column with the stage grid.
        /// </summary>
        private void DrawWorldTab()
        {
            GUILayout.BeginHorizontal(GUILayout.ExpandHeight(true));

            worldScroll = GUILayout.BeginScrollView(worldScroll, false, false, Ui.Width(LeftColumn), GUILayout.ExpandHeight(true));
            Ui.BeginCard("Enemies");
            // Read from the combat-director console variable every pass, so the switch always
            // shows the live setting.
            bool spawnsOff = CombatDirector.cvDirectorCombatDisable.value;
            if (Ui.Switch(spawnsOff, "Stop enemy spawns", "No new monsters appear") != spawnsOff)
            {
                // The switch's result is only used to spot a change. The queued call receives the
                // value read before the click.
                Queue(() => GameActions.SetEnemySpawning(spawnsOff));
            }

            if (GUILayout.Button("Kill all enemies", Styles.ButtonDanger))
            {
                Queue(GameActions.KillAllEnemies);
            }
            Ui.EndCard();

            Ui.BeginCard("Teleporter");
            TeleporterStatus();

            if (GUILayout.Button("Activate + fully charge", Styles.ButtonPrimary))
            {
                Queue(GameActions.ChargeTeleporter);
            }

            GUILayout.BeginHorizontal();
            if (GUILayout.Button("Blue portal", Styles.Button))
            {
                // The portal is named by a short key string that is passed unchanged to
                // RequestPortal.
                Queue(() => GameActions.RequestPortal("shop"));
            }
            if (GUILayout.Button("Gold portal", Styles.Button))
            {
                Queue(() => GameActions.RequestPortal("gold"));
            }
            if (GUILayout.Button("Celestial", Styles.Button))
            {
                Queue(() => GameActions.RequestPortal("celestial"));
            }
            GUILayout.EndHorizontal();
            Ui.EndCard();

            Ui.BeginCard("Time");
            float speed = Ui.Slider("Game speed", TimeControl.GameSpeed, 0.1f, 4f);
            if (speed != TimeControl.GameSpeed)
            {
                // The game speed is applied straight away during the GUI pass, not queued.
                TimeControl.SetGameSpeed(speed);
            }

            GUILayout.BeginHorizontal();
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Normal speed", Styles.Button, Ui.Width(140f)))
            {
                TimeControl.SetGameSpeed(1f);
            }
            GUILayout.EndHorizontal();

            bool pause = NotCreativePlugin.PauseInSinglePlayer.Value;
            if (Ui.Switch(pause, "Pause while the menu is open", "Single-player only") != pause)
            {
                // Queued with the opposite of the current setting, so each click flips it once.
                Queue(() => TimeControl.SetPauseEnabled(!pause));
            }
            Ui.EndCard();
            GUILayout.EndScrollView();

            Ui.Space(6f);

            Ui.BeginCard("Travel to stage", GUILayout.ExpandHeight(true));
            GUILayout.BeginHorizontal();
            Ui.Hint("Click a stage to go there right away");
            GUILayout.FlexibleSpace();
            if (GUILayout.Button("Next stage", Styles.ButtonPrimary, Ui.Width(130f)))
            {
                // The menu closes only when NextStage reports success. If travel does not start,
                // it stays open.
                Queue(() =>
                {
                    if (GameActions.NextStage())
                    {
                        Close();
                    }
                });
            }
            GUILayout.EndHorizontal();

            // Marks the stage being played now as Selected. Stages whose required expansion is not
            // enabled in this run are dimmed.
            SceneDef current = SceneCatalog.GetSceneDefForCurrentScene();
            List<StageEntry> stages = Catalogs.Stages;
            Cell Cell(int i) => new Cell
            {
                Entry = stages[i],
                Selected = current && stages[i].Def == current,
                Dim = Run.instance && stages[i].Def.requiredExpansion && !Run.instance.IsExpansionEnabled(stages[i].Def.requiredExpansion),
            };

            if (DrawGrid(stageGrid, stages.Count, Cell, CellLayout.Text, 206f, 46f, RightColumnInner, out Click click)
                && click.Button == 0)
            {
                StageEntry stage = stages[click.Index];
                Queue(() =>
                {
                    // As with Next stage, the menu closes only when GoToStage returns true.
                    if (GameActions.GoToStage(stage))
                    {
                        Close();
                    }
                });
            }
            Ui.EndCard();

            GUILayout.EndHorizontal();
        }

        /// <summary>
        /// Checks the teleporter states in order: missing, charged, charging with a holdout zone,
        /// then idle ("Not activated yet") or anything else ("Starting…"). A charge of 0.437 shows
        /// as "Charging  44%".
        /// </summary>
        private static void TeleporterStatus()
        {
            string text;
            Color colour;

            TeleporterInteraction teleporter = TeleporterInteraction.instance;
            if (!teleporter)
            {
                text = "No teleporter on this stage";
                colour = Styles.TextFaint;
            }
            else if (teleporter.isCharged)
            {
                text = "Charged";
                colour = Styles.Success;
            }
            else if (teleporter.isCharging && teleporter.holdoutZoneController)
            {
                text = $"Charging  {Mathf.RoundToInt(teleporter.holdoutZoneController.charge * 100f)}%";
                colour = Styles.Accent;
            }
            else
            {
                text = teleporter.isIdle ? "Not activated yet" : "Starting…";
                colour = Styles.TextDim;
            }

            // The row is reserved in every pass so the layout stays stable. The dot and label are
            // painted only during Repaint.
            Rect rect = GUILayoutUtility.GetRect(Ui.S(100f), Ui.S(30f), GUILayout.ExpandWidth(true));
            if (Event.current.type == EventType.Repaint)
            {
                float dot = Ui.S(9f);
                Ui.Disc(new Rect(rect.x + Ui.S(4f), rect.center.y - dot / 2f, dot, dot), colour);
                Color before = GUI.color;
                GUI.color = colour;
                GUI.Label(new Rect(rect.x + Ui.S(20f), rect.y, rect.width - Ui.S(20f), rect.height), text, Styles.SwitchLabel);
                GUI.color = before;
            }
        }
    }
}
