// Stand-in for the core plug-in's crafting-station tabs and UI kit, in namespace ValheimArmory:
// RpgTabs (registered tabs, one open at a time, built once, left when its condition fails on a
// tick), NativeStyle and KitStyle (the game's colours; no fonts, sprites or kit asset bundle are
// loaded here), TabUi, Collapsible, PanelDragger, PreviewInput and Loc.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace ValheimArmory
{
    public static class RpgTabs
    {
        public sealed class Tab
        {
            public string Name;
            public GameObject Page;
            internal Func<bool> Condition;
            internal Action<GameObject> Build;
            internal Action OnSelect, OnLeave, OnTick;
        }

        private static readonly List<Tab> _tabs = new List<Tab>();
        private static Tab _open;
        private static GameObject _root;

        public static IReadOnlyList<Tab> Tabs => _tabs;

        public static Tab Register(string name, Func<bool> condition, Action<GameObject> build, Action onSelect, Action onLeave, Action onTick)
        {
            var t = new Tab { Name = name, Condition = condition, Build = build, OnSelect = onSelect, OnLeave = onLeave, OnTick = onTick };
            _tabs.Add(t);
            return t;
        }

        public static bool IsActive(Tab tab) => tab != null && _open == tab;

        // The inventory is open at a crafting station.
        public static bool AtStation =>
            InventoryGui.IsVisible() && Player.m_localPlayer != null && Player.m_localPlayer.GetCurrentCraftingStation() != null;

        public static void Open(Tab tab)
        {
            if (tab == null || _open == tab || (tab.Condition != null && !tab.Condition())) return;
            Close();
            if (tab.Page == null)
            {
                if (_root == null) { _root = new GameObject("RpgTabs", typeof(RectTransform)); UnityEngine.Object.DontDestroyOnLoad(_root); }
                tab.Page = new GameObject(tab.Name, typeof(RectTransform));
                tab.Page.transform.SetParent(_root.transform, false);
                tab.Build?.Invoke(tab.Page);
            }
            tab.Page.SetActive(true);
            _open = tab;
            tab.OnSelect?.Invoke();
        }

        // Back to the game's own crafting list or upgrade list.
        public static void GoVanilla(bool craft)
        {
            Close();
            if (InventoryGui.instance == null) return;
            if (craft) InventoryGui.instance.OnTabCraftPressed(); else InventoryGui.instance.OnTabUpgradePressed();
        }

        // Once a frame: the open tab ticks, or is left when its condition no longer holds.
        public static void Tick()
        {
            if (_open == null) return;
            if (_open.Condition != null && !_open.Condition()) { Close(); return; }
            _open.OnTick?.Invoke();
        }

        private static void Close()
        {
            var t = _open;
            if (t == null) return;
            _open = null;
            if (t.Page != null) t.Page.SetActive(false);
            t.OnLeave?.Invoke();
        }
    }

    public static class NativeStyle
    {
        public static readonly Color Gold = new Color(1f, 0.82f, 0.45f, 1f);
        public static readonly Color Light = new Color(0.92f, 0.9f, 0.84f, 1f);
        public static readonly Color Dim = new Color(0.62f, 0.6f, 0.55f, 1f);
        public static readonly Color PanelColor = new Color(1f, 1f, 1f, 0.96f);
        public static readonly Color PanelFallback = new Color(0.1f, 0.09f, 0.07f, 0.94f);
        // Taken from the game's own UI when it is loaded; none here.
        public static TMP_FontAsset Font;
        public static Sprite ButtonSprite, PanelSprite;
        public static void Ensure() { }
    }

    public static class KitStyle
    {
        // The kit's button sprite, from its asset bundle; the bundle is not shipped here.
        public static Sprite Button;
        public static bool Ensure() => Button != null;
    }

    public static class TabUi
    {
        public static TextMeshProUGUI Button(GameObject parent, string label, float width, UnityAction onClick)
        {
            var go = new GameObject("kbtn", typeof(RectTransform), typeof(Image), typeof(Button));
            go.transform.SetParent(parent.transform, false);
            go.GetComponent<Image>().sprite = KitStyle.Button;
            var le = go.AddComponent<LayoutElement>();
            le.minWidth = le.preferredWidth = width;
            go.GetComponent<Button>().onClick.AddListener(onClick);
            var lbl = new GameObject("lbl", typeof(RectTransform));
            lbl.transform.SetParent(go.transform, false);
            var t = lbl.AddComponent<TextMeshProUGUI>();
            t.text = label;
            return t;
        }

        public static void WithIcon(TextMeshProUGUI label, string icon, bool iconOnly)
        {
            var go = new GameObject(icon, typeof(RectTransform), typeof(Image));
            go.transform.SetParent(label.transform.parent, false);
            if (iconOnly) label.gameObject.SetActive(false);
        }
    }

    // A title bar over a panel that folds the panel's other children away.
    public sealed class Collapsible
    {
        private readonly GameObject _panel;
        private readonly ConfigEntry<bool> _minimized;
        private readonly Func<string> _title;
        private GameObject _bar;

        public Collapsible(GameObject panel, ConfigEntry<bool> minimized, Func<string> title)
        {
            _panel = panel; _minimized = minimized; _title = title;
        }

        public void Build()
        {
            _bar = new GameObject("titleBar", typeof(RectTransform), typeof(Button));
            _bar.transform.SetParent(_panel.transform, false);
            var t = new GameObject("title", typeof(RectTransform)).AddComponent<TextMeshProUGUI>();
            t.transform.SetParent(_bar.transform, false);
            t.text = _title();
            _bar.GetComponent<Button>().onClick.AddListener(() => { _minimized.Value = !_minimized.Value; Apply(); });
            Apply();
        }

        private void Apply()
        {
            for (int i = 0; i < _panel.transform.childCount; i++)
            {
                var c = _panel.transform.GetChild(i).gameObject;
                if (c != _bar) c.SetActive(!_minimized.Value);
            }
        }
    }

    public sealed class PanelDragger : MonoBehaviour, IDragHandler
    {
        public Action<Vector2> OnMoved;
        public void OnDrag(PointerEventData e)
        {
            var rt = (RectTransform)transform;
            rt.anchoredPosition += e.delta;
            OnMoved?.Invoke(rt.anchoredPosition);
        }
    }

    // Hands drags on a preview image to its owner.
    public sealed class PreviewInput : MonoBehaviour, IDragHandler
    {
        public Action<PointerEventData> Drag;
        public void OnDrag(PointerEventData e) => Drag?.Invoke(e);
    }

    public static class Loc
    {
        // The game's translations of "$token" names; a token without one shows bare.
        public static readonly Dictionary<string, string> Words = new Dictionary<string, string>();
        public static string T(string s)
        {
            if (string.IsNullOrEmpty(s)) return s;
            string k = s.TrimStart('$');
            return Words.TryGetValue(k, out var w) ? w : k;
        }
    }
}
