/*
 * Builds and drives a gear recolour editor on its own screen-space overlay canvas. Tick hides the
 * panel unless its conditions hold, builds the UI once, and reloads the list of recolourable parts
 * each time the panel goes from hidden to shown. BuildContent creates the widgets and wires each
 * button and slider to a handler that reads the selected part's TintData from GearTintPatch,
 * changes one field or replaces the whole value, and writes it back. The shared state is the
 * target list from GearTintPatch and the selected index into it. LoadSelected copies the stored
 * tint back into the sliders, preview and labels, and relies on BuildContent having created those
 * widgets first.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace ValheimArmory
{
    // ============================================================================
    // In-game gear color editor. Recolour what you're already wearing, with a metal/material preset row
    // + color swatches + glow.
    // ============================================================================
    // One recolourable renderer instance on a wearable.
    public struct TintTarget
    {
        public string key;                 // lookup key for the stored tint
        public string label;               // short readable name
        public Renderer renderer;
        public int matIndex;
    }

    // Standalone in-game gear color editor, built on its own overlay canvas and shown alongside the
    // vanilla inventory window.
    internal static class NativeColorPanel
    {
        /// <summary>
        /// Panel width in canvas units; the height is left at zero here and set by the
        /// ContentSizeFitter from the stacked children.
        /// </summary>
        const float Width = 330f;

        /// <summary>
        /// Public flag tested by Tick together with the plugin, player and inventory state before
        /// the panel is shown.
        /// </summary>
        public static bool Visible;

        static GameObject _canvas, _panel;
        static Collapsible _collapse;
        /// <summary>
        /// Also set when Build throws, so a failed build is not retried on later calls; Tick then
        /// returns at its panel null check if no panel was created.
        /// </summary>
        static bool _built;
        static Image _bg, _preview;
        static Slider _rSlider, _gSlider, _bSlider, _glowSlider;
        static TextMeshProUGUI _rLabel, _gLabel, _bLabel, _glowLabel, _targetLabel, _partInfo;

        /// <summary>
        /// Replaced wholesale by RefreshTargets; _selected indexes into it.
        /// </summary>
        static List<TintTarget> _targets = new List<TintTarget>();
        /// <summary>
        /// Kept inside the list by the reset in RefreshTargets and the wrap-around in Step.
        /// </summary>
        static int _selected;

        /// <summary>
        /// One swatch per entry in the glow row; picking one sets the glow colour through SetGlow
        /// without an explicit intensity.
        /// </summary>
        static readonly Color[] GlowColors = {
            Color.white, new Color(1f, .25f, .2f), new Color(1f, .55f, .15f), new Color(1f, .9f, .3f),
            new Color(.3f, 1f, .4f), new Color(.3f, .9f, 1f), new Color(.35f, .5f, 1f), new Color(.75f, .35f, 1f) };

        // Metal presets: (color, metallic, smoothness) — a base color with a metallic finish. RGB sliders refine it.
        struct MaterialPreset { public string name; public Color color; public float metallic, smoothness; }
        /// <summary>
        /// One button per entry in the material row. Applying a preset writes a new TintData
        /// holding only color, metallic and smoothness, so the part's current glow fields are not
        /// carried over.
        /// </summary>
        static readonly MaterialPreset[] MatPresets = {
            new MaterialPreset { name = "Blackmetal", color = new Color(.20f, .21f, .24f), metallic = 1f, smoothness = .45f },
            new MaterialPreset { name = "Iron",       color = new Color(.56f, .57f, .60f), metallic = 1f, smoothness = .45f },
            new MaterialPreset { name = "Bronze",     color = new Color(.66f, .46f, .26f), metallic = 1f, smoothness = .50f },
            new MaterialPreset { name = "Copper",     color = new Color(.82f, .46f, .26f), metallic = 1f, smoothness = .55f },
            new MaterialPreset { name = "Silver",     color = new Color(.82f, .84f, .88f), metallic = 1f, smoothness = .70f },
        };

        // Color swatches apply to the selected target instantly (it keeps its material).
        static readonly Color[] ColorPresets = {
            new Color(.85f,.2f,.2f), new Color(.95f,.5f,.15f), new Color(.95f,.85f,.3f),
            new Color(.35f,.7f,.25f), new Color(.2f,.7f,.72f), new Color(.25f,.45f,.92f),
            new Color(.55f,.3f,.8f), new Color(.88f,.35f,.7f), new Color(.6f,.4f,.22f),
            new Color(.72f,.75f,.8f), new Color(.15f,.15f,.16f), Color.white,
        };

        /// <summary>
        /// Hides the panel and returns unless every condition holds; otherwise builds once, shows
        /// the panel and refreshes the targets only on the hidden-to-shown transition, so parts
        /// equipped while the inventory was closed appear on reopening without a rescan on every
        /// call.
        /// </summary>
        public static void Tick()
        {
            // Coloring removed for now; the panel never shows.
            Visible = false;
            if (!Visible || !CustomiserPlugin.Active || Player.m_localPlayer == null || !InventoryGui.IsVisible())
            {
                if (_panel != null && _panel.activeSelf) _panel.SetActive(false);
                return;
            }

            // A build failure is logged, and _built is still set so the exception is not raised
            // again on every later call.
            try { if (!_built) Build(); }
            catch (Exception e) { CustomiserPlugin.Log.LogWarning($"Color panel build failed: {e.Message}"); _built = true; return; }

            if (_panel == null) return;
            if (!_panel.activeSelf)
            {
                _panel.SetActive(true);
                RefreshTargets();
            }
            // Re-applies NativeStyle.PanelColor while a panel sprite exists; when there is no
            // sprite the fallback colour set in Build is left as it is.
            if (_bg != null && NativeStyle.PanelSprite != null) _bg.color = NativeStyle.PanelColor;
        }

        /// <summary>
        /// Creates the overlay canvas and panel, sets up dragging, layout and sizing, then fills in
        /// the editor content and wraps it in a Collapsible; Tick calls it at most once.
        /// </summary>
        static void Build()
        {
            NativeStyle.Ensure();

            _canvas = new GameObject("ValheimRPG_ColorCanvas", typeof(Canvas), typeof(GraphicRaycaster));
            Canvas canvas = _canvas.GetComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this canvas above overlay canvases that have a lower
            // order.
            canvas.sortingOrder = 5010;
            // The canvas survives scene loads, which matches _built staying true for the rest of
            // the session.
            UnityEngine.Object.DontDestroyOnLoad(_canvas);

            _panel = new GameObject("RPG_ColorPanel", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
            _panel.transform.SetParent(_canvas.transform, false);
            RectTransform rt = (RectTransform)_panel.transform;
            // Anchor and pivot both sit at the top centre, so the stored position is an offset
            // from the top centre of the screen and the panel grows downward as content is added.
            rt.anchorMin = new Vector2(0.5f, 1f);
            rt.anchorMax = new Vector2(0.5f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            rt.sizeDelta = new Vector2(Width, 0f);
            rt.anchoredPosition = CustomiserPlugin.ColorPanelPos.Value;

            _bg = _panel.GetComponent<Image>();
            if (NativeStyle.PanelSprite != null)
            {
                _bg.sprite = NativeStyle.PanelSprite;
                _bg.type = Image.Type.Sliced;
                _bg.color = NativeStyle.PanelColor;
            }
            else _bg.color = NativeStyle.PanelFallback;
            _bg.raycastTarget = true;

            PanelDragger drag = _panel.AddComponent<PanelDragger>();
            // Each drag writes the new position back to the config entry that Build reads on the
            // next start.
            drag.OnMoved = (pos) => CustomiserPlugin.ColorPanelPos.Value = pos;

            VerticalLayoutGroup vlg = _panel.AddComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(18, 18, 16, 16);
            vlg.spacing = 7f;
            vlg.childAlignment = TextAnchor.UpperCenter;
            vlg.childControlWidth = true;
            vlg.childControlHeight = true;
            // Children take the full inner width, 330 minus 36 padding, or 294 units, while their
            // heights stay at their preferred values.
            vlg.childForceExpandWidth = true;
            vlg.childForceExpandHeight = false;
            ContentSizeFitter fit = _panel.AddComponent<ContentSizeFitter>();
            fit.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Only the height follows the content; the width stays at the Width set above.
            fit.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            BuildContent(_panel);
            _collapse = new Collapsible(_panel, CustomiserPlugin.ColorMinimized, () => "Gear Colors");
            _collapse.Build();
            // Set last, so _built becomes true here only when every step above succeeded.
            _built = true;
        }

        // Shared editor UI (used by the standalone panel). Tints are stored through GearTintPatch.
        public static void BuildContent(GameObject parent)
        {
            // Called again because BuildContent is public and may run without Build having run
            // first.
            NativeStyle.Ensure();

            MakeLabel(parent, "Gear Color", 16f, NativeStyle.Gold, FontStyles.Bold, TextAlignmentOptions.Center);

            GameObject tRow = MakeRow(parent, 28f);
            // Steps to the previous part and wraps from the first part to the last.
            MakeMiniButton(tRow, "◀", 34f, () => Step(-1));
            _targetLabel = MakeLabel(tRow, "—", 16f, NativeStyle.Light, FontStyles.Bold, TextAlignmentOptions.Center);
            // Takes all the row width left between the two 34-unit arrow buttons.
            _targetLabel.gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            MakeMiniButton(tRow, "▶", 34f, () => Step(1));

            _partInfo = MakeLabel(parent, "Pick a part, then color it — watch which bit changes.",
                11f, NativeStyle.Dim, FontStyles.Italic, TextAlignmentOptions.Center);

            // Preview swatch.
            GameObject prevObj = new GameObject("preview", typeof(RectTransform), typeof(Image));
            prevObj.transform.SetParent(parent.transform, false);
            _preview = prevObj.GetComponent<Image>();
            _preview.color = Color.white;
            prevObj.AddComponent<LayoutElement>().preferredHeight = 26f;

            // Per-channel RGB sliders.
            _rLabel = MakeLabel(parent, "", 13f, NativeStyle.Light, FontStyles.Bold, TextAlignmentOptions.Left);
            _rSlider = MakeSlider(parent, new Color(.85f, .25f, .25f));
            _gLabel = MakeLabel(parent, "", 13f, NativeStyle.Light, FontStyles.Bold, TextAlignmentOptions.Left);
            _gSlider = MakeSlider(parent, new Color(.30f, .75f, .30f));
            _bLabel = MakeLabel(parent, "", 13f, NativeStyle.Light, FontStyles.Bold, TextAlignmentOptions.Left);
            _bSlider = MakeSlider(parent, new Color(.35f, .55f, .95f));
            // Listeners are attached after MakeSlider has already set each value to 1, so that
            // initial value does not trigger OnSlider.
            _rSlider.onValueChanged.AddListener((float _) => OnSlider());
            _gSlider.onValueChanged.AddListener((float _) => OnSlider());
            _bSlider.onValueChanged.AddListener((float _) => OnSlider());

            // Metal / material presets (replace the part's color and finish with the preset's).
            MakeLabel(parent, "Make it look like…", 12f, NativeStyle.Gold, FontStyles.Bold, TextAlignmentOptions.Left);
            GameObject mRow = MakeRow(parent, 26f);
            foreach (MaterialPreset mp in MatPresets)
                MakeMiniButton(mRow, mp.name, 0f, () => ApplyMaterial(mp));

            // Color swatches.
            MakeLabel(parent, "Colors", 12f, NativeStyle.Gold, FontStyles.Bold, TextAlignmentOptions.Left);
            MakeColorPresetGrid(parent);

            // Glow.
            MakeLabel(parent, "Glow", 12f, NativeStyle.Gold, FontStyles.Bold, TextAlignmentOptions.Left);
            GameObject gRow = MakeRow(parent, 22f);
            // Off stores a black glow colour with zero intensity.
            MakeMiniButton(gRow, "Off", 0f, () => SetGlow(Color.black, 0f));
            foreach (Color gc in GlowColors)
            {
                GameObject sw = new GameObject("gsw", typeof(RectTransform), typeof(Image), typeof(Button));
                sw.transform.SetParent(gRow.transform, false);
                sw.GetComponent<Image>().color = gc;
                // An intensity of -1 tells SetGlow to keep the current intensity, or use 1.5 if
                // the glow is currently off.
                sw.GetComponent<Button>().onClick.AddListener(() => SetGlow(gc, -1f));
                sw.AddComponent<LayoutElement>().flexibleWidth = 1f;
            }

            _glowLabel = MakeLabel(parent, "", 13f, NativeStyle.Light, FontStyles.Bold, TextAlignmentOptions.Left);
            _glowSlider = MakeSlider(parent, new Color(.9f, .85f, .4f));
            // Glow intensity runs from 0 to 3; the minimum stays at the slider default of 0.
            _glowSlider.maxValue = 3f;
            _glowSlider.onValueChanged.AddListener((float _) => OnGlowSlider());

            GameObject foot = MakeRow(parent, 28f);
            MakeMiniButton(foot, "Remove part", 0f, RemovePart);
            // Clears every stored tint, then reloads the selected part so the sliders and preview
            // show the cleared state.
            MakeMiniButton(foot, "Remove all", 0f, () => { GearTintPatch.ClearAll(); LoadSelected(); });

            // Runs last because LoadSelected writes to the labels and sliders created above.
            RefreshTargets();
        }

        // ---------------- Targets (equipped renderers) ----------------

        public static void RefreshTargets()
        {
            // Copies the targets into a new list; if it shrank, the selection falls back to the
            // first part, for example selection 4 of 5 parts becomes 0 when only 3 remain.
            _targets = new List<TintTarget>(GearTintPatch.RefreshTargets());
            if (_selected >= _targets.Count) _selected = 0;
            LoadSelected();
        }

        static void Step(int dir)
        {
            if (_targets.Count == 0) return;
            // Adding Count before the modulo keeps the index non-negative: with 3 parts at index
            // 0, Step(-1) gives (0 - 1 + 3) % 3 = 2.
            _selected = (_selected + dir + _targets.Count) % _targets.Count;
            LoadSelected();
        }

        /// <summary>
        /// True only when the list is non-empty and _selected is a valid index; every handler
        /// checks it before touching GearTintPatch.
        /// </summary>
        static bool HasSel { get { return _targets.Count > 0 && _selected >= 0 && _selected < _targets.Count; } }
        static string SelKey { get { return HasSel ? _targets[_selected].key : null; } }

        static void LoadSelected()
        {
            if (!HasSel)
            {
                // Labels are dereferenced without a null check, so this needs BuildContent to have
                // run.
                _targetLabel.text = "No gear equipped";
                _partInfo.text = "Equip something, then pick a part.";
                return;
            }
            _targetLabel.text = _targets[_selected].label;
            _partInfo.text = "Part " + (_selected + 1) + " of " + _targets.Count;

            TintData d = GearTintPatch.Get(SelKey);
            Color t = d.color;
            // SetValueWithoutNotify moves the sliders without firing OnSlider, so loading a part
            // does not write its tint straight back.
            _rSlider.SetValueWithoutNotify(t.r);
            _gSlider.SetValueWithoutNotify(t.g);
            _bSlider.SetValueWithoutNotify(t.b);
            if (_glowSlider != null) _glowSlider.SetValueWithoutNotify(d.glowIntensity);
            if (_preview != null) _preview.color = t;
            UpdateLabels();
            UpdateGlowLabel();
        }

        static void OnSlider()
        {
            if (!HasSel) return;
            // Alpha is fixed at 1. The get-modify-set keeps the stored metallic, smoothness and
            // glow values and replaces only the colour.
            Color c = new Color(_rSlider.value, _gSlider.value, _bSlider.value, 1f);
            TintData d = GearTintPatch.Get(SelKey);
            d.color = c;
            GearTintPatch.Set(SelKey, d);
            // Only the preview and labels are updated, since the sliders already hold the new
            // values.
            if (_preview != null) _preview.color = c;
            UpdateLabels();
        }

        /// <summary>
        /// Changes only the colour, leaving metallic, smoothness and glow as stored, then reloads
        /// so the sliders jump to the swatch's values.
        /// </summary>
        static void SetColorKeepMaterial(Color c)
        {
            if (!HasSel) return;
            TintData d = GearTintPatch.Get(SelKey);
            d.color = c;
            GearTintPatch.Set(SelKey, d);
            LoadSelected();
        }

        static void ApplyMaterial(MaterialPreset mp)
        {
            if (!HasSel) return;
            // Replaces the part's whole tint with the preset rather than editing the stored one.
            GearTintPatch.Set(SelKey, new TintData { color = mp.color, metallic = mp.metallic, smoothness = mp.smoothness });
            LoadSelected();
        }

        static void RemovePart()
        {
            if (!HasSel) return;
            // After clearing, LoadSelected shows whatever GearTintPatch.Get now returns for that
            // key.
            GearTintPatch.Clear(SelKey);
            LoadSelected();
        }

        // ---------------- Labels ----------------

        static void UpdateLabels()
        {
            if (_rLabel == null) return;
            // Slider values 0–1 are shown as 0–255, for example 0.2 × 255 = 51.
            _rLabel.text = $"<color=#E24A3A>Red</color>  {Mathf.RoundToInt(_rSlider.value * 255f)}";
            _gLabel.text = $"<color=#4FB04F>Green</color>  {Mathf.RoundToInt(_gSlider.value * 255f)}";
            _bLabel.text = $"<color=#5A8CF0>Blue</color>  {Mathf.RoundToInt(_bSlider.value * 255f)}";
        }

        static void OnGlowSlider()
        {
            if (!HasSel) return;
            TintData d = GearTintPatch.Get(SelKey);
            d.glowIntensity = _glowSlider.value;
            // Raising the intensity while the stored glow colour is black, with no channel above
            // 0.001, switches the colour to white so a non-zero intensity has a non-black colour
            // to use.
            if (d.glowIntensity > 0f && d.glow.maxColorComponent <= 0.001f) d.glow = Color.white;
            GearTintPatch.Set(SelKey, d);
            // Only the glow label is refreshed; the slider already shows the value that was
            // stored.
            UpdateGlowLabel();
        }

        static void SetGlow(Color c, float intensity)
        {
            if (!HasSel) return;
            TintData d = GearTintPatch.Get(SelKey);
            d.glow = c;
            // A non-negative intensity is used as given. A negative one keeps the current value
            // unless the glow is off: with intensity 0, picking a swatch gives 1.5; with intensity
            // 2.0 it stays 2.0.
            if (intensity >= 0f) d.glowIntensity = intensity;
            else if (d.glowIntensity <= 0f) d.glowIntensity = 1.5f;
            GearTintPatch.Set(SelKey, d);
            LoadSelected();
        }

        static void UpdateGlowLabel()
        {
            if (_glowLabel == null) return;
            float v = _glowSlider != null ? _glowSlider.value : 0f;
            // Values at or below 0.001 read as off; otherwise one decimal is shown, for example
            // 1.5 becomes "Glow  1.5x".
            _glowLabel.text = v <= 0.001f ? "Glow  off" : "Glow  " + v.ToString("0.0") + "x";
        }

        // ---------------- Widget helpers ----------------

        static GameObject MakeRow(GameObject parent, float height)
        {
            GameObject row = new GameObject("row", typeof(RectTransform));
            row.transform.SetParent(parent.transform, false);
            HorizontalLayoutGroup h = row.AddComponent<HorizontalLayoutGroup>();
            // Width is not force-expanded, so fixed-width buttons keep their width while flexible
            // children share what remains; heights fill the row.
            h.spacing = 4f; h.childAlignment = TextAnchor.MiddleCenter; h.childControlWidth = true;
            h.childControlHeight = true; h.childForceExpandWidth = false; h.childForceExpandHeight = true;
            LayoutElement le = row.AddComponent<LayoutElement>();
            // The row's min and preferred heights equal the given height, so the parent vertical
            // layout gives it exactly that height.
            le.minHeight = height; le.preferredHeight = height;
            return row;
        }

        static TextMeshProUGUI MakeLabel(GameObject parent, string text, float size, Color color, FontStyles style, TextAlignmentOptions align)
        {
            GameObject t = new GameObject("txt", typeof(RectTransform));
            t.transform.SetParent(parent.transform, false);
            TextMeshProUGUI tm = t.AddComponent<TextMeshProUGUI>();
            if (NativeStyle.Font != null) tm.font = NativeStyle.Font;
            tm.fontSize = size; tm.fontStyle = style; tm.color = color; tm.alignment = align;
            tm.text = text; tm.richText = true; tm.enableWordWrapping = false; tm.raycastTarget = false;
            return tm;
        }

        // Small styled button with a centered gold label; fixed width, or flexible when fixedWidth is 0.
        static GameObject MakeMiniButton(GameObject parent, string label, float fixedWidth, UnityEngine.Events.UnityAction onClick)
        {
            GameObject go = new GameObject("btn", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent.transform, false);
            Image img = go.GetComponent<Image>();
            if (NativeStyle.ButtonSprite != null)
            {
                img.sprite = NativeStyle.ButtonSprite;
                img.type = Image.Type.Sliced;
                img.color = Color.white;
            }
            else img.color = new Color(0.2f, 0.17f, 0.13f, 1f);

            LayoutElement le = go.AddComponent<LayoutElement>();
            le.minHeight = 24f; le.preferredHeight = 24f;
            // A fixedWidth of zero makes the button flexible, so the five material buttons or two
            // footer buttons share their row's width.
            if (fixedWidth > 0f) { le.minWidth = fixedWidth; le.preferredWidth = fixedWidth; }
            else le.flexibleWidth = 1f;

            go.GetComponent<Button>().onClick.AddListener(onClick);

            GameObject t = new GameObject("lbl", typeof(RectTransform));
            t.transform.SetParent(go.transform, false);
            RectTransform trt = (RectTransform)t.transform;
            // Stretches the label over the whole button rect.
            trt.anchorMin = Vector2.zero; trt.anchorMax = Vector2.one; trt.offsetMin = Vector2.zero; trt.offsetMax = Vector2.zero;
            TextMeshProUGUI tm = t.AddComponent<TextMeshProUGUI>();
            if (NativeStyle.Font != null) tm.font = NativeStyle.Font;
            tm.fontSize = 12f; tm.fontStyle = FontStyles.Bold; tm.color = NativeStyle.Gold;
            tm.alignment = TextAlignmentOptions.Center; tm.text = label; tm.raycastTarget = false;
            // Auto sizing shrinks the text from 12 down to 8 to fit the button width.
            tm.enableAutoSizing = true; tm.fontSizeMin = 8f; tm.fontSizeMax = 12f;
            return go;
        }

        static void MakeColorPresetGrid(GameObject parent)
        {
            GameObject grid = new GameObject("colors", typeof(RectTransform));
            grid.transform.SetParent(parent.transform, false);
            GridLayoutGroup g = grid.AddComponent<GridLayoutGroup>();
            // With the 294-unit inner width, four 66-unit cells plus three 4-unit gaps use 276
            // units, while five would need 346, so the 12 swatches form 4 columns and 3 rows, 3 ×
            // 22 + 2 × 4 = 74 units tall.
            g.cellSize = new Vector2(66f, 22f); g.spacing = new Vector2(4f, 4f);
            g.childAlignment = TextAnchor.MiddleCenter;
            grid.AddComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            foreach (Color px in ColorPresets)
            {
                GameObject s = new GameObject("swatch", typeof(RectTransform), typeof(Image), typeof(Button));
                s.transform.SetParent(grid.transform, false);
                s.GetComponent<Image>().color = px;
                // Each swatch replaces only the colour through SetColorKeepMaterial.
                s.GetComponent<Button>().onClick.AddListener(() => SetColorKeepMaterial(px));
            }
        }

        static Image NewImage(string name, Transform parent, Color color)
        {
            GameObject go = new GameObject(name, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(parent, false);
            Image img = go.GetComponent<Image>(); img.color = color;
            return img;
        }

        static RectTransform NewRect(string name, Transform parent)
        {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        static void SetStretch(RectTransform rt, Vector2 aMin, Vector2 aMax, Vector2 oMin, Vector2 oMax)
        {
            rt.anchorMin = aMin; rt.anchorMax = aMax; rt.offsetMin = oMin; rt.offsetMax = oMax;
        }

        // Simple custom slider with a dark track, a colored fill and a light handle.
        static Slider MakeSlider(GameObject parent, Color fillColor)
        {
            GameObject root = new GameObject("slider", typeof(RectTransform), typeof(Slider));
            root.transform.SetParent(parent.transform, false);
            LayoutElement le = root.AddComponent<LayoutElement>();
            le.minHeight = 18f; le.preferredHeight = 18f;
            Slider slider = root.GetComponent<Slider>();

            // The dark track covers the middle band of the slider, from 28% to 72% of its height.
            SetStretch(NewImage("Background", root.transform, new Color(0.08f, 0.07f, 0.06f, 0.95f)).rectTransform,
                new Vector2(0f, 0.28f), new Vector2(1f, 0.72f), Vector2.zero, Vector2.zero);

            RectTransform fillArea = NewRect("Fill Area", root.transform);
            // The fill area matches the track band, inset 2 units on each side, and the fill
            // stretches to fill it; the Slider then resizes the fill to match the value.
            SetStretch(fillArea, new Vector2(0f, 0.28f), new Vector2(1f, 0.72f), new Vector2(2f, 0f), new Vector2(-2f, 0f));
            Image fillImg = NewImage("Fill", fillArea, fillColor);
            SetStretch(fillImg.rectTransform, Vector2.zero, Vector2.one, Vector2.zero, Vector2.zero);

            RectTransform handleArea = NewRect("Handle Slide Area", root.transform);
            // The handle area is inset 8 units on each side, so the 14-unit handle, centred on the
            // value, stays within the slider at both ends.
            SetStretch(handleArea, Vector2.zero, Vector2.one, new Vector2(8f, 0f), new Vector2(-8f, 0f));
            Image handle = NewImage("Handle", handleArea, new Color(0.95f, 0.93f, 0.86f, 1f));
            handle.rectTransform.sizeDelta = new Vector2(14f, 0f);
            handle.rectTransform.anchorMin = new Vector2(0f, 0f);
            // The handle is anchored to a full-height vertical line; the Slider moves that line
            // along the x axis by the value, and sizeDelta gives the handle its 14-unit width.
            handle.rectTransform.anchorMax = new Vector2(0f, 1f);

            slider.fillRect = fillImg.rectTransform;
            slider.handleRect = handle.rectTransform;
            slider.targetGraphic = handle;
            slider.direction = Slider.Direction.LeftToRight;
            // The range is 0 to 1 with the handle starting at the right; callers such as the glow
            // slider widen maxValue afterwards.
            slider.minValue = 0f; slider.maxValue = 1f; slider.value = 1f;
            return slider;
        }
    }
}
