/*
 * Builds and runs a crafting-station tab where the player picks a decoratable inventory item,
 * watches it on a live 3D preview, and sets how many of each crafting material decorate it.
 * Registration hands RpgTabs four callbacks: BuildPage creates the widgets once, OnSelect and
 * OnLeave bracket each visit, and OnTick renders the preview every frame and refreshes labels
 * every half second. The selected item, the character/object view flag and the preview RawImage
 * are static fields shared by all of these. Picking an item clamps its saved decorations, switches
 * the view to match its type and rebuilds the list and palette. The ± controls write counts
 * through DecorMaterials and float tuning values through config entries.
 */
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace ValheimArmory
{
    /// <summary>
    /// "Customize" tab -- the live armor dresser: preview panel beside gear lists,
    /// decoration material rows and placement tuning under the preview.
    /// The preview is kept live via OnTick. Materials only (no gems).
    /// </summary>
    internal static class CustomizeTab
    {
        /// <summary>
        /// Side length in UI units of the square preview frame; with the 4-unit inset in
        /// BuildViewFramed, the image itself is 192 × 192.
        /// </summary>
        private const float ViewSize = 200f;
        /// <summary>
        /// Handle returned by RpgTabs.Register; Active and SelectTab both go through it.
        /// </summary>
        private static RpgTabs.Tab _tab;

        /// <summary>
        /// Raw image showing whichever render texture the current view mode produces; null until
        /// BuildPage runs, so every use checks it first.
        /// </summary>
        private static RawImage _view;
        private static TextMeshProUGUI _itemName, _viewModeBtn;
        private static TextMeshProUGUI _budgetLbl;
        private static GameObject _listHost;       // Your Equipment
        private static GameObject _paletteHost;    // material +/- rows (under the preview)
        private static ItemDrop.ItemData _editItem; // null = whole paper doll
        /// <summary>
        /// Unscaled-time moment of the next label refresh in OnTick; zero forces a refresh on the
        /// first tick.
        /// </summary>
        private static float _nextRefresh;
        private static bool _objectMode; // true = weapon object view, false = character view
        /// <summary>
        /// True while the item preview is the one drawn: object view with an item selected. Zoom
        /// and drag go to the same preview that OnTick draws.
        /// </summary>
        private static bool ItemViewShown => _objectMode && _editItem != null;

        /// <summary>
        /// Asks RpgTabs whether this tab is the one shown; Refresh does nothing while it is not.
        /// </summary>
        public static bool Active { get { return RpgTabs.IsActive(_tab); } }

        public static void Init(Harmony h)
        {
            // The lambda is the condition passed to RpgTabs along with the builder and the select,
            // leave and tick callbacks; it needs both the plugin flag and the crafting-station
            // flag.
            _tab = RpgTabs.Register("Customize",
                () => CustomiserPlugin.Active && RpgTabs.AtStation,
                BuildPage, OnSelect, OnLeave, OnTick);
        }

        public static void SelectTab() { RpgTabs.Open(_tab); }

        private static void OnSelect()
        {
            // Zeroing the timer makes the first OnTick after selection refresh the labels at once,
            // without waiting half a second.
            _nextRefresh = 0f;
            // Hands a selection kept from an earlier visit back to ArmorDecor, so the preview
            // shows that item again, unless the Decorate key has just opened another item.
            if (_editItem != null && !ArmorDecor.HasEditItem) ArmorDecor.SetEditItem(_editItem);
            // The inventory or equipment may have changed while the tab was closed, so the color
            // panel, the list and the palette are all rebuilt on entry.
            NativeColorPanel.RefreshTargets();
            RefreshList();
            RefreshPalette();
            Refresh();
        }

        private static void OnLeave()
        {
            // Clears the image so the next visit does not briefly show the last frame; only the
            // character renderer is hidden here.
            if (_view != null) _view.texture = null;
            PreviewRenderer.Hide();
        }

        private static void OnTick()
        {
            Player p = Player.m_localPlayer;
            // Object view needs both the flag and a selected item; if either is missing, the
            // character preview is drawn.
            if (ItemViewShown)
            {
                // Syncs the item preview with the edited prefab and the decorations DecorPlacer
                // lays out for this item before rendering, so ± changes appear on the next frame.
                ItemPreview.Sync(ArmorDecor.EditItemPrefab, DecorPlacer.ItemViewDecor(_editItem));
                ItemPreview.Render();
                // The texture is assigned only when it differs, and only once the renderer has
                // one; after a mode switch cleared _view.texture, this is where the new view's
                // texture comes back.
                if (_view != null && ItemPreview.Texture != null && _view.texture != ItemPreview.Texture)
                    _view.texture = ItemPreview.Texture;
            }
            else
            {
                // The character renderer is given a square 600×600 aspect, matching the square
                // view box.
                PreviewRenderer.SetAspect(600, 600);
                // With no local player, nothing is rendered and the image keeps whatever texture
                // it had.
                if (p != null)
                {
                    PreviewRenderer.Show(p);
                    PreviewRenderer.Render();
                    if (_view != null && PreviewRenderer.Texture != null && _view.texture != PreviewRenderer.Texture)
                        _view.texture = PreviewRenderer.Texture;
                }
            }

            // wheel over the preview = zoom (character/weapon view)
            if (_view != null && RectTransformUtility.RectangleContainsScreenPoint(
                    _view.rectTransform, Input.mousePosition, null))
            {
                // Scroll is read only while the mouse is over the image; the null camera is what
                // RectangleContainsScreenPoint expects for a screen-space overlay canvas.
                float wheel = Input.GetAxis("Mouse ScrollWheel");
                // The small threshold skips frames with no wheel movement; a wheel step of 0.1
                // becomes a zoom of 0.13 on whichever preview is active.
                if (Mathf.Abs(wheel) > 0.0001f)
                {
                    if (ItemViewShown) ItemPreview.Zoom(wheel * 1.3f);
                    else PreviewRenderer.Zoom(wheel * 1.3f);
                }
            }

            // Unscaled time keeps the half-second label refresh running even when the game's time
            // scale is changed or zero.
            if (Time.unscaledTime >= _nextRefresh)
            {
                _nextRefresh = Time.unscaledTime + 0.5f;
                Refresh();
            }
        }

        /// <summary>Drag on the preview view: object view = rotate the item;
        /// character view: right = pan, otherwise rotate.</summary>
        public static void ViewDrag(PointerEventData e)
        {
            // Vertical drag is negated for rotation, so dragging up gives a negative y to the
            // rotate call; object view rotates on any button and has no pan.
            if (ItemViewShown) { ItemPreview.Rotate(e.delta.x, -e.delta.y); return; }
            if (e.button == PointerEventData.InputButton.Right)
                PreviewRenderer.Pan(e.delta.x, e.delta.y);
            else
                PreviewRenderer.Rotate(e.delta.x, -e.delta.y);
        }

        /// <summary>True for weapons (object decals on the mesh); armor = body model.</summary>
        private static bool IsWeaponItem(ItemDrop.ItemData it)
        {
            // A null item or missing shared data is treated as ItemType.None, which falls to the
            // default case and returns false.
            ItemDrop.ItemData.ItemType t = it != null && it.m_shared != null
                ? it.m_shared.m_itemType : ItemDrop.ItemData.ItemType.None;
            switch (t)
            {
                // Only one-handed, two-handed and bow types count as weapons; every other type,
                // armor included, uses the character view.
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow: return true;
                default: return false;
            }
        }

        // ---------------- UI ----------------

        private static void BuildPage(GameObject page)
        {
            // header: title + Craft + Upgrade
            GameObject header = HBand(page, 6f, 26f);
            // The flexible title takes the spare header width, which pushes the two fixed-width
            // buttons to the right edge.
            Text(header, "Customize", 18f, NativeStyle.Gold, TextAlignmentOptions.Left)
                .gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            Button(header, "Craft", 58f, delegate { RpgTabs.GoVanilla(true); });
            Button(header, "Upgrade", 72f, delegate { RpgTabs.GoVanilla(false); });

            // The two columns fill the page below the header: the top offset of 38 is the header's
            // 6 + 26 = 32 units plus a 6-unit gap.
            GameObject split = new GameObject("split", typeof(RectTransform), typeof(HorizontalLayoutGroup));
            split.transform.SetParent(page.transform, false);
            RectTransform sp = (RectTransform)split.transform;
            sp.anchorMin = Vector2.zero; sp.anchorMax = Vector2.one;
            sp.offsetMin = new Vector2(10f, 10f); sp.offsetMax = new Vector2(-10f, -38f);
            HorizontalLayoutGroup hg = split.GetComponent<HorizontalLayoutGroup>();
            hg.spacing = 8f; hg.childControlWidth = true; hg.childControlHeight = true;
            hg.childForceExpandWidth = true; hg.childForceExpandHeight = true;
            hg.childAlignment = TextAnchor.UpperLeft;

            // With width expansion forced, the 0.34/0.66 flexible weights give the equipment list
            // about a third of the width and the preview column the rest.
            _listHost = ScrollColumn(split, 0.34f); // your equipment
            GameObject preview = ScrollColumn(split, 0.66f);

            _itemName = Text(preview, "Pick an item from the list →", 13f, NativeStyle.Light, TextAlignmentOptions.Center);
            _itemName.gameObject.AddComponent<LayoutElement>().minHeight = 18f;
            BuildViewFramed(preview);

            // view buttons
            GameObject vb = Row(preview);
            // Flipping the mode clears the image so the old renderer's texture is not shown until
            // OnTick assigns the other one; Refresh relabels the button.
            _viewModeBtn = Button(vb, "View: Character", 130f,
                delegate { _objectMode = !_objectMode; if (_view != null) _view.texture = null; Refresh(); });
            // The Zoom buttons step by ±0.6 on whichever renderer the current mode uses; Reset
            // always recenters the character renderer.
            Button(vb, "Zoom −", 54f, delegate { if (ItemViewShown) ItemPreview.Zoom(-0.6f); else PreviewRenderer.Zoom(-0.6f); });
            Button(vb, "Zoom +", 54f, delegate { if (ItemViewShown) ItemPreview.Zoom(0.6f); else PreviewRenderer.Zoom(0.6f); });
            Button(vb, "Reset", 52f, PreviewRenderer.RecenterModel);

            Text(preview, "— DECORATIONS — toggle this item's own materials (± count); budget = quality", 12f, NativeStyle.Gold, TextAlignmentOptions.Center)
                .gameObject.AddComponent<LayoutElement>().minHeight = 22f;
            _budgetLbl = Text(preview, "", 12f, NativeStyle.Light, TextAlignmentOptions.Center);
            _budgetLbl.gameObject.AddComponent<LayoutElement>().minHeight = 16f;
            // Host for the material rows; RefreshPalette empties and refills it on every selection
            // or count change.
            _paletteHost = Column(preview);

            // placement tuning (persisted .cfg; see DecorPlacer)
            Text(preview, "— PLACEMENT (auto-layout tuning) —", 12f, NativeStyle.Gold, TextAlignmentOptions.Center)
                .gameObject.AddComponent<LayoutElement>().minHeight = 22f;
            // Each tuning row is bound to a DecorPlacer config entry and uses the step given here;
            // a null entry is skipped silently by TuneRow.
            TuneRow(preview, "Size target", DecorPlacer.SizeTarget, 0.1f);
            TuneRow(preview, "Global size ×", DecorPlacer.SizeMult, 0.05f);
            TuneRow(preview, "Max upscale", DecorPlacer.ScaleMax, 0.25f);
            TuneRow(preview, "Min scale", DecorPlacer.ScaleMin, 0.02f);
            TuneRow(preview, "Surface offset", DecorPlacer.SurfaceOffset, 0.05f);
            TuneRow(preview, "Span start (handle)", DecorPlacer.SpanStart, 0.05f);
            TuneRow(preview, "Span end (tip)", DecorPlacer.SpanEnd, 0.05f);

            // native color sliders under the preview
            if (CustomiserPlugin.Active)
            {
                Text(preview, "— GEAR COLORS —", 14f, NativeStyle.Gold, TextAlignmentOptions.Center)
                    .gameObject.AddComponent<LayoutElement>().minHeight = 24f;
                NativeColorPanel.BuildContent(preview);
            }

            // Filling the list, palette and labels here means the page has content even before the
            // first OnSelect.
            RefreshList();
            RefreshPalette();
            Refresh();
        }

        private static void RefreshList()
        {
            // Nothing to fill before BuildPage has created the host.
            if (_listHost == null) return;
            // The host is emptied first so the heading and rows are rebuilt from scratch on every
            // call.
            Clear(_listHost);
            Text(_listHost, "Your Equipment", 14f, NativeStyle.Gold, TextAlignmentOptions.Center)
                .gameObject.AddComponent<LayoutElement>().minHeight = 22f;

            Inventory inv = Player.m_localPlayer != null ? Player.m_localPlayer.GetInventory() : null;
            // Without a player or inventory, only a placeholder is shown and the count check below
            // is not reached.
            if (inv == null) { Text(_listHost, "(no inventory)", 12f, NativeStyle.Dim, TextAlignmentOptions.Center); return; }

            // Every inventory item that can be decorated.
            int count = 0;
            foreach (ItemDrop.ItemData it in inv.GetAllItems())
            {
                // ArmorDecor.CanDecorate decides which items get a row; the count decides whether
                // the empty-list message appears.
                if (!ArmorDecor.CanDecorate(it)) continue;
                EquipRow(_listHost, it);
                count++;
            }
            if (count == 0)
                Text(_listHost, "No weapons/armor to customize.", 12f, NativeStyle.Dim, TextAlignmentOptions.Center);
        }

        /// <summary>One pickable gear row (icon + name); click selects it for customizing.</summary>
        private static void EquipRow(GameObject parent, ItemDrop.ItemData item)
        {
            GameObject row = new GameObject("erow", typeof(RectTransform), typeof(Image), typeof(Button));
            row.transform.SetParent(parent.transform, false);
            row.AddComponent<LayoutElement>().minHeight = 40f;
            // Selection is a reference comparison with the stored item, so the row that is
            // highlighted is the exact inventory instance that was picked.
            bool sel = _editItem == item;
            row.GetComponent<Image>().color = sel
                ? new Color(0.32f, 0.40f, 0.24f, 0.95f) : new Color(0.12f, 0.11f, 0.09f, 0.92f);
            // The lambda captures this row's item, so each row selects its own entry.
            row.GetComponent<Button>().onClick.AddListener(() => SelectEquip(item));

            // The first icon is used only when the shared data and a non-empty icon array exist;
            // otherwise the row shows just the label.
            Sprite icon = item.m_shared != null && item.m_shared.m_icons != null && item.m_shared.m_icons.Length > 0
                ? item.m_shared.m_icons[0] : null;
            if (icon != null)
            {
                GameObject go = new GameObject("ico", typeof(RectTransform), typeof(Image));
                go.transform.SetParent(row.transform, false);
                RectTransform rt = (RectTransform)go.transform;
                // The icon is pinned to the left edge at 34 units wide and 80% of the row height;
                // the label's 42-unit left offset leaves room for it.
                rt.anchorMin = new Vector2(0f, 0.1f); rt.anchorMax = new Vector2(0f, 0.9f);
                rt.pivot = new Vector2(0f, 0.5f);
                rt.sizeDelta = new Vector2(34f, 0f); rt.anchoredPosition = new Vector2(3f, 0f);
                Image img = go.GetComponent<Image>();
                // Disabling raycasts on the icon and label lets clicks reach the row's Button
                // underneath.
                img.sprite = icon; img.preserveAspect = true; img.raycastTarget = false;
            }
            GameObject lblGo = new GameObject("nm", typeof(RectTransform));
            lblGo.transform.SetParent(row.transform, false);
            RectTransform lr = (RectTransform)lblGo.transform;
            lr.anchorMin = Vector2.zero; lr.anchorMax = Vector2.one;
            lr.offsetMin = new Vector2(42f, 0f); lr.offsetMax = new Vector2(-4f, 0f);
            TextMeshProUGUI t = lblGo.AddComponent<TextMeshProUGUI>();
            if (NativeStyle.Font != null) t.font = NativeStyle.Font;
            t.fontSize = 12f; t.color = NativeStyle.Light;
            t.alignment = TextAlignmentOptions.MidlineLeft; t.raycastTarget = false;
            t.enableWordWrapping = false;
            // The label shows the drop-prefab name, or "item" when that is null, followed by the
            // quality, e.g. "Q3" for quality 3.
            t.text = (item.m_dropPrefab != null ? item.m_dropPrefab.name : "item") + "  Q" + item.m_quality;
        }

        private static void SelectEquip(ItemDrop.ItemData item)
        {
            _editItem = item;
            // Clamping comes before handing the item to ArmorDecor, so the preview never receives
            // saved counts above the item's materials or budget.
            DecorMaterials.ClampDeco(item); // clamp saved decorations to materials+budget
            ArmorDecor.SetEditItem(item);
            // The view mode follows the item type: weapons open in object view, everything else in
            // character view.
            _objectMode = IsWeaponItem(item);
            // Clearing the image removes the previous view's texture until OnTick supplies the one
            // for the new mode.
            if (_view != null) _view.texture = null;
            // The list is rebuilt so the highlight moves to the new selection.
            RefreshList();
            RefreshPalette();
            Refresh();
        }

        /// <summary>The selected item's decoration palette: ONLY its own materials
        /// with their craft counts, a ± control each (one count per item).
        /// Placed total can never exceed quality.</summary>
        private static void RefreshPalette()
        {
            if (_paletteHost == null) return;
            Clear(_paletteHost);
            // With no selection, the palette shows a prompt and the budget label is blanked.
            if (_editItem == null)
            {
                Text(_paletteHost, "(select an item)", 12f, NativeStyle.Dim, TextAlignmentOptions.Center);
                UpdateBudget();
                return;
            }
            List<KeyValuePair<string, int>> pal = DecorMaterials.Palette(_editItem);
            // An empty palette means the item has no decoratable crafting materials, so no rows
            // are built.
            if (pal.Count == 0)
            {
                Text(_paletteHost, "No decoratable materials were used to craft this.",
                    12f, NativeStyle.Dim, TextAlignmentOptions.Center);
                UpdateBudget();
                return;
            }

            // A material with no saved count gets 0 from TryGetValue, so it shows as ×0.
            Dictionary<string, int> counts = DecorMaterials.GetDeco(_editItem);
            foreach (KeyValuePair<string, int> kv in pal)
            {
                int cur; counts.TryGetValue(kv.Key, out cur);
                PaletteRow(_paletteHost, kv.Key, cur, kv.Value);
            }
            UpdateBudget();
        }

        /// <summary>One compact material row: "Name   ×cur / max" + [−][+] (cur of
        /// this item's craft max; total placed across all materials ≤ quality).</summary>
        private static void PaletteRow(GameObject parent, string mat, int cur, int max)
        {
            GameObject row = Row(parent);
            // The rich-text color tag highlights the current count, e.g. "Iron   ×2 / 4" with the
            // 2 in gold.
            Text(row, mat + "   <color=#ffd96b>×" + cur + "</color> / " + max,
                12f, NativeStyle.Light, TextAlignmentOptions.Left)
                .gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            // These minus labels are the U+2212 sign, which Button matches to pick the stepper
            // icon.
            Button(row, "−", 30f, delegate { AdjustDeco(mat, -1); });
            Button(row, "+", 30f, delegate { AdjustDeco(mat, 1); });
        }

        /// <summary>Step this material's count on the selected item (0..craft-max),
        /// gated by the shared budget (sum across all materials ≤ quality).</summary>
        private static void AdjustDeco(string mat, int delta)
        {
            if (_editItem == null) return;
            Dictionary<string, int> counts = DecorMaterials.GetDeco(_editItem);
            // A missing entry leaves c at 0; a material not found in the palette leaves mx at 0,
            // so it can never be raised.
            int c; counts.TryGetValue(mat, out c);
            int mx = 0;
            foreach (KeyValuePair<string, int> kv in DecorMaterials.Palette(_editItem))
                if (kv.Key == mat) { mx = kv.Value; break; }
            // Only increases are gated. Example: with mx 3 and c 3, "+" shows "Max 3" and stops;
            // with 2 placed against a budget of 2, it shows the budget message instead.
            if (delta > 0)
            {
                if (c >= mx) { ToastMsg("Max " + mx + " " + mat + " on this item."); return; }
                if (DecorMaterials.DecoTotal(_editItem) >= DecorMaterials.Budget(_editItem))
                { ToastMsg("Decoration budget full (" + DecorMaterials.Budget(_editItem) + " = quality)."); return; }
            }
            // Decreases are not gated, but the result is floored at 0, so "−" on a zero count
            // writes 0 again.
            DecorMaterials.SetDecoCount(_editItem, mat, Mathf.Max(0, c + delta));
            // The whole palette is rebuilt after each step so the row text and the budget label
            // match the stored counts.
            RefreshPalette();
        }

        private static void UpdateBudget()
        {
            if (_budgetLbl == null) return;
            // With an item selected, the label reads e.g. "Decorations placed: 2 / 3 (quality)";
            // with none it is blank.
            _budgetLbl.text = _editItem == null ? ""
                : "Decorations placed: " + DecorMaterials.DecoTotal(_editItem) + " / "
                  + DecorMaterials.Budget(_editItem) + " (quality)";
        }

        private static void ToastMsg(string s)
        {
            // Messages go to the center of the screen and are dropped when there is no local
            // player.
            if (Player.m_localPlayer != null)
                Player.m_localPlayer.Message(MessageHud.MessageType.Center, s);
        }

        private static void Refresh()
        {
            // Skipped while the tab is hidden, so during BuildPage the labels keep their initial
            // text unless the tab is already active.
            if (!Active) return;
            if (_viewModeBtn != null)
                _viewModeBtn.text = "View: " + (_objectMode ? "Object (weapon)" : "Character");
            if (_itemName != null)
                _itemName.text = _editItem != null
                    ? "Customizing: " + (_editItem.m_dropPrefab != null ? _editItem.m_dropPrefab.name : "item")
                    : "Pick an item from the list →";
            UpdateBudget();
        }

        // ---------------------------------------------------------------- layout

        /// <summary>Header row anchored to the top of the page.</summary>
        private static GameObject HBand(GameObject page, float top, float height)
        {
            GameObject row = new GameObject("hrow", typeof(RectTransform));
            row.transform.SetParent(page.transform, false);
            RectTransform rt = (RectTransform)row.transform;
            rt.anchorMin = new Vector2(0f, 1f); rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 1f);
            // The band spans the page width minus 10 units each side; with top 6 and height 26,
            // its bottom sits 32 units below the page top and its top 6 units below.
            rt.offsetMin = new Vector2(10f, -(top + height)); rt.offsetMax = new Vector2(-10f, -top);
            HorizontalLayoutGroup hl = row.AddComponent<HorizontalLayoutGroup>();
            hl.spacing = 8f; hl.childAlignment = TextAnchor.MiddleCenter;
            hl.childControlWidth = true; hl.childControlHeight = true;
            // Children keep their preferred sizes instead of stretching, so buttons stay at the
            // widths Button gives them.
            hl.childForceExpandWidth = false; hl.childForceExpandHeight = false;
            return row;
        }

        /// <summary>Fixed-size square view box with a thin gold frame holding the
        /// live preview image (drag input routed to ViewDrag).</summary>
        private static void BuildViewFramed(GameObject parent)
        {
            GameObject frame = new GameObject("viewFrame", typeof(RectTransform), typeof(Image));
            frame.transform.SetParent(parent.transform, false);
            LayoutElement fle = frame.AddComponent<LayoutElement>();
            // Min and preferred sizes are both set, so the layout group keeps the frame at exactly
            // ViewSize in each direction.
            fle.minWidth = fle.preferredWidth = ViewSize;
            fle.minHeight = fle.preferredHeight = ViewSize;
            // The frame's own Image is the gold border; the inner image is inset 4 units to leave
            // it showing.
            frame.GetComponent<Image>().color = NativeStyle.Gold;

            GameObject v = new GameObject("Preview3D",
                typeof(RectTransform), typeof(RawImage), typeof(PreviewInput));
            // PreviewInput forwards drag events on the image to ViewDrag, so rotating and panning
            // work only on the preview itself.
            v.GetComponent<PreviewInput>().Drag = ViewDrag;
            v.transform.SetParent(frame.transform, false);
            RectTransform rt = (RectTransform)v.transform;
            rt.anchorMin = Vector2.zero; rt.anchorMax = Vector2.one;
            rt.offsetMin = new Vector2(4f, 4f); rt.offsetMax = new Vector2(-4f, -4f);
            _view = v.GetComponent<RawImage>();
            // The image must stay a raycast target to receive the drag events and the hover check
            // used for wheel zoom.
            _view.color = Color.white; _view.raycastTarget = true;
            // Shows the character preview's existing texture right away, if there is one, before
            // the first tick.
            if (PreviewRenderer.Texture != null) _view.texture = PreviewRenderer.Texture;
        }

        /// <summary>A vertically scrolling column (ScrollRect + RectMask2D +
        /// vertical content fitter). Returns the content host. `flex` is the
        /// relative width weight in the split row.</summary>
        private static GameObject ScrollColumn(GameObject parent, float flex)
        {
            GameObject scroll = new GameObject("scroll",
                typeof(RectTransform), typeof(Image), typeof(ScrollRect), typeof(LayoutElement));
            scroll.transform.SetParent(parent.transform, false);
            scroll.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.12f);
            scroll.GetComponent<LayoutElement>().flexibleWidth = flex;
            ScrollRect sr = scroll.GetComponent<ScrollRect>();
            sr.horizontal = false; sr.vertical = true;
            // Clamped movement stops scrolling at the content edges without elastic overshoot.
            sr.scrollSensitivity = 26f; sr.movementType = ScrollRect.MovementType.Clamped;

            GameObject vp = new GameObject("viewport",
                typeof(RectTransform), typeof(Image), typeof(RectMask2D));
            vp.transform.SetParent(scroll.transform, false);
            RectTransform vrt = (RectTransform)vp.transform;
            vrt.anchorMin = Vector2.zero; vrt.anchorMax = Vector2.one;
            vrt.offsetMin = Vector2.zero; vrt.offsetMax = Vector2.zero;
            // A top-left pivot keeps the viewport anchored to the top, matching content that grows
            // downward.
            vrt.pivot = new Vector2(0f, 1f);
            // The nearly transparent Image gives the viewport a raycastable graphic, so scroll and
            // drag input reaches the ScrollRect, while the RectMask2D clips the content.
            vp.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.0015f);
            sr.viewport = vrt;

            GameObject content = new GameObject("content",
                typeof(RectTransform), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            content.transform.SetParent(vp.transform, false);
            RectTransform crt = (RectTransform)content.transform;
            // Content is anchored to the top edge with a top pivot, so as the fitter raises its
            // height it grows downward and scrolling starts at the top.
            crt.anchorMin = new Vector2(0f, 1f); crt.anchorMax = new Vector2(1f, 1f);
            crt.pivot = new Vector2(0.5f, 1f);
            crt.offsetMin = crt.offsetMax = Vector2.zero;
            VerticalLayoutGroup vlg = content.GetComponent<VerticalLayoutGroup>();
            vlg.padding = new RectOffset(8, 8, 8, 8); vlg.spacing = 5f;
            vlg.childControlWidth = true; vlg.childControlHeight = true;
            // Children fill the width but keep their own heights; the fitter then sizes the
            // content to the sum of those heights for the ScrollRect.
            vlg.childForceExpandWidth = true; vlg.childForceExpandHeight = false;
            vlg.childAlignment = TextAnchor.UpperCenter;
            content.GetComponent<ContentSizeFitter>().verticalFit =
                ContentSizeFitter.FitMode.PreferredSize;
            sr.content = crt;
            return content;
        }

        private static GameObject Column(GameObject parent)
        {
            // A nested vertical stack whose fitter sizes it to its children, so the palette grows
            // or shrinks as rows are added or removed.
            GameObject col = new GameObject("col", typeof(RectTransform),
                typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            col.transform.SetParent(parent.transform, false);
            VerticalLayoutGroup vlg = col.GetComponent<VerticalLayoutGroup>();
            vlg.spacing = 4f; vlg.childControlWidth = true; vlg.childControlHeight = true;
            vlg.childForceExpandWidth = true; vlg.childForceExpandHeight = false;
            vlg.childAlignment = TextAnchor.UpperLeft;
            col.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            return col;
        }

        private static GameObject Row(GameObject parent)
        {
            GameObject row = new GameObject("row", typeof(RectTransform));
            row.transform.SetParent(parent.transform, false);
            HorizontalLayoutGroup hl = row.AddComponent<HorizontalLayoutGroup>();
            hl.spacing = 3f; hl.childAlignment = TextAnchor.MiddleLeft;
            hl.childControlWidth = true; hl.childControlHeight = true;
            hl.childForceExpandWidth = false; hl.childForceExpandHeight = true;
            // A minimum height of 26 keeps rows from collapsing; children expand vertically to
            // fill that height.
            row.AddComponent<LayoutElement>().minHeight = 26f;
            return row;
        }

        /// <summary>One fine-tune row bound to a .cfg entry: label | value | − | +
        /// (step applied per click, saved to the .cfg like the rest of the mod).</summary>
        private static void TuneRow(GameObject parent, string label, ConfigEntry<float> cfg, float step)
        {
            if (cfg == null) return;
            GameObject row = Row(parent);
            Text(row, label, 11f, NativeStyle.Light, TextAlignmentOptions.Left)
                .gameObject.AddComponent<LayoutElement>().flexibleWidth = 1f;
            // The value label is captured by the button delegates, so each click rewrites it with
            // two decimals, e.g. 0.35 after "+" on 0.30 with step 0.05.
            TextMeshProUGUI val = Text(row, cfg.Value.ToString("0.00"), 11f, NativeStyle.Gold, TextAlignmentOptions.Right);
            val.gameObject.AddComponent<LayoutElement>().preferredWidth = 42f;
            // The step is applied with no lower or upper bound here; any limits are left to the
            // config entry and DecorPlacer.
            Button(row, "−", 26f, delegate { cfg.Value -= step; val.text = cfg.Value.ToString("0.00"); });
            Button(row, "+", 26f, delegate { cfg.Value += step; val.text = cfg.Value.ToString("0.00"); });
        }

        private static void Clear(GameObject parent)
        {
            if (parent == null) return;
            // Children are destroyed from the last index down; Destroy takes effect at the end of
            // the frame, so the removed rows stay in the hierarchy until then.
            for (int i = parent.transform.childCount - 1; i >= 0; i--)
                UnityEngine.Object.Destroy(parent.transform.GetChild(i).gameObject);
        }

        // ---------------------------------------------------------------- widgets

        private static TextMeshProUGUI Text(GameObject parent, string text, float size,
            Color color, TextAlignmentOptions align)
        {
            GameObject go = new GameObject("txt", typeof(RectTransform));
            go.transform.SetParent(parent.transform, false);
            TextMeshProUGUI t = go.AddComponent<TextMeshProUGUI>();
            if (NativeStyle.Font != null) t.font = NativeStyle.Font;
            t.fontSize = size; t.color = color; t.alignment = align;
            // Labels ignore raycasts so they never block clicks on buttons or rows beneath them,
            // and word wrap is off so each stays on one line.
            t.text = text; t.raycastTarget = false; t.enableWordWrapping = false;
            return t;
        }

        /// <summary>Themed button: kit style with an icon when available, otherwise
        /// a plain sprite button with a bold gold label.</summary>
        private static TextMeshProUGUI Button(GameObject parent, string label, float width,
            UnityAction onClick)
        {
            // The themed kit button is used only when KitStyle initializes and provides a button
            // style; otherwise the plain fallback below is built.
            bool kit = KitStyle.Ensure() && KitStyle.Button != null;
            if (kit)
            {
                TextMeshProUGUI k = TabUi.Button(parent, label, width, onClick);
                // The icon is picked by matching the label text; the View icon is chosen from
                // _objectMode when the button is created, and unmatched labels such as the Zoom
                // buttons get no icon.
                string ik = label == "\u2212" ? "kit_stepper_minus"
                    : label == "+" ? "kit_stepper_plus"
                    : label.StartsWith("View") ? (_objectMode ? "icon_view_object" : "icon_view_character")
                    : label == "Reset" ? "icon_forge_rotate"
                    : label == "Craft" ? "icon_forge_hammer"
                    : label == "Upgrade" ? "icon_forge_reforge"
                    : null;
                // The third argument is true only for the two stepper labels.
                if (ik != null) TabUi.WithIcon(k, ik, label == "\u2212" || label == "+");
                return k;
            }

            GameObject go = new GameObject("btn", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent.transform, false);
            Image img = go.GetComponent<Image>();
            // Without a native button sprite, the fallback is a solid dark brown background.
            if (NativeStyle.ButtonSprite != null)
            {
                img.sprite = NativeStyle.ButtonSprite;
                img.type = Image.Type.Sliced;
                img.color = Color.white;
            }
            else
                img.color = new Color(0.2f, 0.17f, 0.13f, 1f);
            LayoutElement le = go.AddComponent<LayoutElement>();
            // Width is fixed at the value passed in, with a minimum height of 24.
            le.minWidth = le.preferredWidth = width; le.minHeight = 24f;
            go.GetComponent<Button>().onClick.AddListener(onClick);

            GameObject lblGo = new GameObject("lbl", typeof(RectTransform));
            lblGo.transform.SetParent(go.transform, false);
            RectTransform lrt = (RectTransform)lblGo.transform;
            lrt.anchorMin = Vector2.zero; lrt.anchorMax = Vector2.one;
            // The label fills the whole button, so its text is centered across the full button
            // area.
            lrt.offsetMin = Vector2.zero; lrt.offsetMax = Vector2.zero;
            TextMeshProUGUI t = lblGo.AddComponent<TextMeshProUGUI>();
            if (NativeStyle.Font != null) t.font = NativeStyle.Font;
            t.fontSize = 12f; t.fontStyle = FontStyles.Bold;
            t.color = NativeStyle.Gold; t.alignment = TextAlignmentOptions.Center;
            t.text = label; t.raycastTarget = false; t.enableWordWrapping = false;
            return t;
        }

    }
}
